// Stand-in for the Unity.Mathematics package (float2/3/4 and the math members the game calls).
using System;
using UnityEngine;

namespace Unity.Mathematics
{
	public struct float2
	{
		public float x, y;

		public float2(float x, float y) { this.x = x; this.y = y; }

		public static implicit operator float2(float v) => new float2(v, v);
		public static implicit operator Vector2(float2 v) => new Vector2(v.x, v.y);
		public static implicit operator float2(Vector2 v) => new float2(v.x, v.y);

		public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
		public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
		/// <summary>
		/// Only float2 * float is defined; the package also has float * float2 and component-wise
		/// float2 * float2.
		/// </summary>
		public static float2 operator *(float2 a, float b) => new float2(a.x * b, a.y * b);

		public override string ToString() => $"float2({x}f, {y}f)";
	}

	public struct float3
	{
		public float x, y, z;

		public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		/// <summary>
		/// Only this direction is defined; the package also converts float3 back to Vector3
		/// implicitly.
		/// </summary>
		public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);

		public override string ToString() => $"float3({x}f, {y}f, {z}f)";
	}

	public struct float4
	{
		public float x, y, z, w;

		public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public override string ToString() => $"float4({x}f, {y}f, {z}f, {w}f)";
	}

#pragma warning disable CS8981 // the package's own lower-case name
	public static class math
	{
		const float FLT_MIN_NORMAL = 1.175494351e-38f;

		public static float min(float x, float y) => float.IsNaN(y) || x < y ? x : y;
		public static float max(float x, float y) => float.IsNaN(y) || x > y ? x : y;
		public static float clamp(float x, float a, float b) => max(a, min(b, x));
		public static float lerp(float x, float y, float s) => x + s * (y - x);
		public static float floor(float x) => (float)Math.Floor(x);
		public static float log10(float x) => (float)Math.Log10(x);
		public static float sign(float x) => (x > 0f ? 1f : 0f) - (x < 0f ? 1f : 0f);
		public static float dot(float2 x, float2 y) => x.x * y.x + x.y * y.y;
		public static float2 normalize(float2 x) => x * (1f / (float)Math.Sqrt(dot(x, x)));
		public static float2 normalizesafe(float2 x, float2 defaultvalue = new float2())
		{
			float len = dot(x, x);
			return len > FLT_MIN_NORMAL ? x * (1f / (float)Math.Sqrt(len)) : defaultvalue;
		}
	}
}
