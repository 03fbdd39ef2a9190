// Stand-in for Unity's rendering and screen input (renderers, materials, particle systems, Camera, Screen, Input): they record what is set on them, nothing is drawn; a particle system plays, stops and applies its stop action on time.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Sprite : Object { }

	public class Material : Object
	{
		readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
		public Vector2 GetTextureOffset(string name) => offsets.TryGetValue(name, out var v) ? v : Vector2.zero;
	}

	public class Renderer : Component
	{
		Material material;
		public Material sharedMaterial { get => material ?? (material = new Material { name = "Default-Material" }); set => material = value; }
	}

	public class SpriteRenderer : Renderer
	{
		public Color color = Color.white;
		public Sprite sprite;
	}

	public class LineRenderer : Renderer
	{
		Vector3[] positions = new Vector3[2];
		public Color startColor = Color.white, endColor = Color.white;
		public AnimationCurve widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);

		public int positionCount
		{
			get => positions.Length;
			set { var p = new Vector3[value]; System.Array.Copy(positions, p, Mathf.Min(value, positions.Length)); positions = p; }
		}
		// As in Unity, only the first positionCount points are taken.
		public void SetPositions(Vector3[] points) => System.Array.Copy(points, positions, Mathf.Min(points.Length, positions.Length));
		public Vector3 GetPosition(int index) => positions[index];
	}

	public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }

	public enum ParticleSystemStopAction { None, Disable, Destroy }

	public class ParticleSystem : Component
	{
		MinMaxGradient _startColor = new MinMaxGradient(Color.white);
		MinMaxCurve _rateOverTime = 10f;
		Vector3 _shapeScale = Vector3.one;
		float _duration = 5f, stopsAt;
		bool _loop = true;
		ParticleSystemStopAction _stopAction;
		public bool isPlaying { get; private set; }
		public bool playOnAwake { get; set; } = true;

		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);
		public ShapeModule shape => new ShapeModule(this);

		// The obsolete shortcut onto main.startColor.
		public Color startColor { get => _startColor.color; set => _startColor = new MinMaxGradient(value); }

		public void Play(bool withChildren = true)
		{
			foreach (var ps in Systems(withChildren)) {
				ps.isPlaying = true;
				ps.stopsAt = Time.time + ps._duration;
			}
		}
		public void Stop(bool withChildren = true) { foreach (var ps in Systems(withChildren)) ps.isPlaying = false; }
		ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

		// Plays when its GameObject is activated; one that does not loop stops main.duration later and then
		// applies main.stopAction.
		void OnEnable()
		{
			if (playOnAwake) Play(false);
		}

		void Update()
		{
			if (!isPlaying || _loop || Time.time < stopsAt) return;
			Stop(false);
			if (_stopAction == ParticleSystemStopAction.Disable) gameObject.SetActive(false);
			else if (_stopAction == ParticleSystemStopAction.Destroy) Destroy(gameObject);
		}

		// Modules are handles: writing through a copy changes the system it came from.
		public struct MainModule
		{
			readonly ParticleSystem ps;
			internal MainModule(ParticleSystem ps) { this.ps = ps; }
			public MinMaxGradient startColor { get => ps._startColor; set => ps._startColor = value; }
			public float duration { get => ps._duration; set => ps._duration = value; }
			public bool loop { get => ps._loop; set => ps._loop = value; }
			public ParticleSystemStopAction stopAction { get => ps._stopAction; set => ps._stopAction = value; }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem ps;
			internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
			public MinMaxCurve rateOverTime { get => ps._rateOverTime; set => ps._rateOverTime = value; }
		}

		public struct ShapeModule
		{
			readonly ParticleSystem ps;
			internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
			public Vector3 scale { get => ps._shapeScale; set => ps._shapeScale = value; }
		}

		public struct MinMaxCurve
		{
			public float constant;
			public MinMaxCurve(float constant) { this.constant = constant; }
			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}

		public struct MinMaxGradient
		{
			public ParticleSystemGradientMode mode;
			public Color colorMin, colorMax;
			public Gradient gradientMin, gradientMax;

			public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; colorMin = colorMax = color; }
			public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
			public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; gradientMin = gradientMax = gradient; }

			public Color color { get => colorMax; set => colorMax = value; }
			public Gradient gradient { get => gradientMax; set => gradientMax = value; }

			public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
			public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
		}
	}

	public static class Screen
	{
		/// <summary>
		/// A fixed 1920 by 1080 in this stub, unlike Unity, which reports the actual screen or
		/// window size.
		/// </summary>
		public static int width => 1920;
		public static int height => 1080;
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float orthographicSize = 5f;
		public float aspect => (float)Screen.width / Screen.height;

		// The first active, enabled camera in the scene.
		public static Camera main
		{
			get
			{
				// Unlike Unity, which returns the first enabled camera tagged MainCamera, this
				// stub ignores tags and returns any active, enabled camera it finds first.
				foreach (var c in FindObjectsOfType<Camera>()) if (c.isActiveAndEnabled) return c;
				return null;
			}
		}

		// An orthographic camera: the screen spans 2 * orthographicSize high and aspect times that wide around the camera.
		public Ray ScreenPointToRay(Vector3 pos)
		{
			// This stub always projects orthographically and never reads fieldOfView, whereas
			// Unity casts rays through the perspective view of a perspective camera.
			float x = (pos.x / Screen.width - 0.5f) * 2f * orthographicSize * aspect;
			float y = (pos.y / Screen.height - 0.5f) * 2f * orthographicSize;
			return new Ray(transform.position + transform.right * x + transform.up * y, transform.forward);
		}
	}

	public static class Input
	{
		static readonly HashSet<int> held = new HashSet<int>(), heldBefore = new HashSet<int>();
		public static Vector3 mousePosition { get; set; }

		static Input()
		{
			Engine.FrameEnded += () => { heldBefore.Clear(); heldBefore.UnionWith(held); };
			Engine.Resetting += () => { held.Clear(); heldBefore.Clear(); mousePosition = Vector3.zero; };
		}

		// Host side: press or release a mouse button; it counts as "down" on the first frame it is held.
		public static void SetMouseButton(int button, bool down) { if (down) held.Add(button); else held.Remove(button); }
		public static bool GetMouseButtonDown(int button) => held.Contains(button) && !heldBefore.Contains(button);
	}
}
