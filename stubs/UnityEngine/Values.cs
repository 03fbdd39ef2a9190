// Stand-in for Unity's value types and helpers (Color, ColorUtility, Mathf, Random, AnimationCurve, Gradient, LayerMask).
using System;
using System.Globalization;

namespace UnityEngine
{
	public struct Color : IEquatable<Color>
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) : this(r, g, b, 1f) { }

		public static Color black => new Color(0f, 0f, 0f, 1f);
		public static Color clear => new Color(0f, 0f, 0f, 0f);
		public static Color white => new Color(1f, 1f, 1f, 1f);
		public static Color red => new Color(1f, 0f, 0f, 1f);
		public static Color green => new Color(0f, 1f, 0f, 1f);
		public static Color magenta => new Color(1f, 0f, 1f, 1f);

		public static Color Lerp(Color a, Color b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}

		public static void RGBToHSV(Color rgb, out float H, out float S, out float V)
		{
			if (rgb.b > rgb.g && rgb.b > rgb.r) HSVHelper(4f, rgb.b, rgb.r, rgb.g, out H, out S, out V);
			else if (rgb.g > rgb.r) HSVHelper(2f, rgb.g, rgb.b, rgb.r, out H, out S, out V);
			else HSVHelper(0f, rgb.r, rgb.g, rgb.b, out H, out S, out V);
		}

		static void HSVHelper(float offset, float dominant, float one, float two, out float H, out float S, out float V)
		{
			V = dominant;
			if (V == 0f) { S = 0f; H = 0f; return; }
			float diff = V - (one > two ? two : one);
			if (diff != 0f) { S = diff / V; H = offset + (one - two) / diff; }
			else { S = 0f; H = offset + (one - two); }
			H /= 6f;
			if (H < 0f) H += 1f;
		}

		public static Color HSVToRGB(float H, float S, float V) => HSVToRGB(H, S, V, true);
		public static Color HSVToRGB(float H, float S, float V, bool hdr)
		{
			Color c = white;
			if (S == 0f) { c.r = c.g = c.b = V; return c; }
			if (V == 0f) { c.r = c.g = c.b = 0f; return c; }
			float h6 = H * 6f;
			int i = (int)Math.Floor(h6);
			float t = h6 - i, p = V * (1f - S), q = V * (1f - S * t), u = V * (1f - S * (1f - t));
			switch (i)
			{
				case 0: case 6: c.r = V; c.g = u; c.b = p; break;
				case 1: c.r = q; c.g = V; c.b = p; break;
				case 2: c.r = p; c.g = V; c.b = u; break;
				case 3: c.r = p; c.g = q; c.b = V; break;
				case 4: c.r = u; c.g = p; c.b = V; break;
				case 5: case -1: c.r = V; c.g = p; c.b = q; break;
				default: c.r = c.g = c.b = 0f; break;
			}
			if (!hdr) { c.r = Mathf.Clamp01(c.r); c.g = Mathf.Clamp01(c.g); c.b = Mathf.Clamp01(c.b); }
			return c;
		}

		public static Color operator *(Color c, float d) => new Color(c.r * d, c.g * d, c.b * d, c.a * d);
		public static bool operator ==(Color l, Color r)
		{
			float dr = l.r - r.r, dg = l.g - r.g, db = l.b - r.b, da = l.a - r.a;
			return dr * dr + dg * dg + db * db + da * da < 9.99999944E-11f;
		}
		public static bool operator !=(Color l, Color r) => !(l == r);

		public bool Equals(Color o) => r.Equals(o.r) && g.Equals(o.g) && b.Equals(o.b) && a.Equals(o.a);
		public override bool Equals(object o) => o is Color c && Equals(c);
		public override int GetHashCode() => HashCode.Combine(r, g, b, a);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
	}

	public static class ColorUtility
	{
		// "#RRGGBB" or "#RRGGBBAA", as Unity reads them.
		public static bool TryParseHtmlString(string htmlString, out Color color)
		{
			color = new Color(0f, 0f, 0f, 1f);
			// Only "#" followed by six or eight hex digits parses in this stub. Unity also reads
			// the three- and four-digit short forms and named colors such as "red".
			if (string.IsNullOrEmpty(htmlString) || htmlString[0] != '#') return false;
			string hex = htmlString.Substring(1);
			if (hex.Length == 6) hex += "FF";
			if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint rgba)) return false;
			color = new Color((rgba >> 24) / 255f, (rgba >> 16 & 0xFF) / 255f, (rgba >> 8 & 0xFF) / 255f, (rgba & 0xFF) / 255f);
			return true;
		}

		public static string ToHtmlStringRGB(Color color) =>
			Byte(color.r).ToString("X2") + Byte(color.g).ToString("X2") + Byte(color.b).ToString("X2");

		static int Byte(float f) => (int)Math.Round(Mathf.Clamp01(f) * 255f);
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Infinity = float.PositiveInfinity;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;
		public static readonly float Epsilon = float.Epsilon;

		public static float Abs(float f) => Math.Abs(f);
		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Cos(float f) => (float)Math.Cos(f);
		public static float Sqrt(float f) => (float)Math.Sqrt(f);
		public static float Atan(float f) => (float)Math.Atan(f);
		public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
		public static float Pow(float f, float p) => (float)Math.Pow(f, p);
		public static float Sign(float f) => f >= 0f ? 1f : -1f;
		public static float Min(float a, float b) => a < b ? a : b;
		public static int Min(int a, int b) => a < b ? a : b;
		public static float Max(float a, float b) => a > b ? a : b;
		public static int Max(int a, int b) => a > b ? a : b;
		public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
		public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static int RoundToInt(float f) => (int)Math.Round(f);
	}

	// Unity's generator is xorshift128; InitState seeds it the same way.
	public static class Random
	{
		static uint s0, s1, s2, s3;

		static Random() { InitState(Environment.TickCount); }

		public static void InitState(int seed)
		{
			s0 = (uint)seed;
			s1 = s0 * 1812433253u + 1u;
			s2 = s1 * 1812433253u + 1u;
			s3 = s2 * 1812433253u + 1u;
		}

		static uint Next()
		{
			uint t = s0 ^ (s0 << 11);
			s0 = s1; s1 = s2; s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
			return s3;
		}

		// In [0, 1], both ends included, as Unity's.
		public static float value => (Next() & 0x7FFFFFu) / 8388607f;

		public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive == maxExclusive) return minInclusive;
			if (maxExclusive > minInclusive) return (int)(minInclusive + Next() % (uint)(maxExclusive - minInclusive));
			return (int)(minInclusive - Next() % (uint)(minInclusive - maxExclusive));
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				float angle = value * 2f * Mathf.PI, radius = (float)Math.Sqrt(value);
				return new Vector2((float)Math.Cos(angle) * radius, (float)Math.Sin(angle) * radius);
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f), angle = value * 2f * Mathf.PI, r = (float)Math.Sqrt(1f - z * z);
				return new Vector3((float)Math.Cos(angle) * r, (float)Math.Sin(angle) * r, z);
			}
		}
	}

	public struct Keyframe
	{
		public float time, value;
		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}

	// Keys are joined by straight lines; outside them the end values hold.
	public class AnimationCurve
	{
		readonly Keyframe[] keyList;

		/// <summary>
		/// Unity interpolates between keys with their tangents, and Keyframe(time, value) has zero
		/// tangents there, so such curves ease in and out. This stub joins every curve with
		/// straight lines, which matches Unity only for curves made by Linear.
		/// </summary>
		public AnimationCurve(params Keyframe[] keys)
		{
			keyList = (Keyframe[])(keys ?? new Keyframe[0]).Clone();
			Array.Sort(keyList, (p, q) => p.time.CompareTo(q.time));
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
			new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

		public float Evaluate(float time)
		{
			if (keyList.Length == 0) return 0f;
			if (time <= keyList[0].time) return keyList[0].value;
			for (int i = 1; i < keyList.Length; i++)
			{
				Keyframe p = keyList[i - 1], q = keyList[i];
				if (time <= q.time)
					return q.time > p.time ? p.value + (q.value - p.value) * (time - p.time) / (q.time - p.time) : q.value;
			}
			return keyList[keyList.Length - 1].value;
		}
	}

	public enum GradientMode { Blend, Fixed }

	public struct GradientColorKey
	{
		public Color color;
		public float time;
		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;
		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	public class Gradient
	{
		GradientColorKey[] colors = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		GradientAlphaKey[] alphas = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public GradientMode mode = GradientMode.Blend;

		public GradientColorKey[] colorKeys
		{
			get => (GradientColorKey[])colors.Clone();
			set { colors = (GradientColorKey[])value.Clone(); Array.Sort(colors, (p, q) => p.time.CompareTo(q.time)); }
		}

		public GradientAlphaKey[] alphaKeys
		{
			get => (GradientAlphaKey[])alphas.Clone();
			set { alphas = (GradientAlphaKey[])value.Clone(); Array.Sort(alphas, (p, q) => p.time.CompareTo(q.time)); }
		}

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			this.colorKeys = colorKeys;
			this.alphaKeys = alphaKeys;
		}
	}

	public struct LayerMask
	{
		int mask;

		public static implicit operator int(LayerMask m) => m.mask;
		public static implicit operator LayerMask(int i) => new LayerMask { mask = i };

		// The project's 32 layer names, as its Tags and Layers settings hold them: the built-in ones, and the
		// user layers (8 and up) that the host names.
		public static readonly string[] layerNames = new string[32];
		static LayerMask() => new[] { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" }.CopyTo(layerNames, 0);

		public static int NameToLayer(string layerName) => layerName == null ? -1 : Array.IndexOf(layerNames, layerName);
	}
}
