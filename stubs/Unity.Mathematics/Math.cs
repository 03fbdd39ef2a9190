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
		public static float2 operator *(float2 a, float2 b) => new float2(a.x * b.x, a.y * b.y);
		public static float2 operator /(float2 a, float2 b) => new float2(a.x / b.x, a.y / b.y);
		public static float2 operator +(float2 a, float b) => new float2(a.x + b, a.y + b);
		public static float2 operator -(float2 a, float b) => new float2(a.x - b, a.y - b);
		public static float2 operator *(float2 a, float b) => new float2(a.x * b, a.y * b);
		public static float2 operator /(float2 a, float b) => new float2(a.x / b, a.y / b);
		public static float2 operator +(float a, float2 b) => new float2(a + b.x, a + b.y);
		public static float2 operator -(float a, float2 b) => new float2(a - b.x, a - b.y);
		public static float2 operator *(float a, float2 b) => new float2(a * b.x, a * b.y);
		public static float2 operator /(float a, float2 b) => new float2(a / b.x, a / b.y);
		public static float2 operator -(float2 a) => new float2(-a.x, -a.y);

		public override string ToString() => $"float2({x}f, {y}f)";
	}

	public struct float3
	{
		public float x, y, z;

		public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static implicit operator float3(float v) => new float3(v, v, v);
		public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);
		public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);

		public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static float3 operator *(float3 a, float3 b) => new float3(a.x * b.x, a.y * b.y, a.z * b.z);
		public static float3 operator /(float3 a, float3 b) => new float3(a.x / b.x, a.y / b.y, a.z / b.z);
		public static float3 operator +(float3 a, float b) => new float3(a.x + b, a.y + b, a.z + b);
		public static float3 operator -(float3 a, float b) => new float3(a.x - b, a.y - b, a.z - b);
		public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
		public static float3 operator /(float3 a, float b) => new float3(a.x / b, a.y / b, a.z / b);
		public static float3 operator +(float a, float3 b) => new float3(a + b.x, a + b.y, a + b.z);
		public static float3 operator -(float a, float3 b) => new float3(a - b.x, a - b.y, a - b.z);
		public static float3 operator *(float a, float3 b) => new float3(a * b.x, a * b.y, a * b.z);
		public static float3 operator /(float a, float3 b) => new float3(a / b.x, a / b.y, a / b.z);
		public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);

		public override string ToString() => $"float3({x}f, {y}f, {z}f)";
	}

	public struct float4
	{
		public float x, y, z, w;

		public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static implicit operator float4(float v) => new float4(v, v, v, v);

		public static float4 operator +(float4 a, float4 b) => new float4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
		public static float4 operator -(float4 a, float4 b) => new float4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
		public static float4 operator *(float4 a, float4 b) => new float4(a.x * b.x, a.y * b.y, a.z * b.z, a.w * b.w);
		public static float4 operator /(float4 a, float4 b) => new float4(a.x / b.x, a.y / b.y, a.z / b.z, a.w / b.w);
		public static float4 operator *(float4 a, float b) => new float4(a.x * b, a.y * b, a.z * b, a.w * b);
		public static float4 operator *(float a, float4 b) => new float4(a * b.x, a * b.y, a * b.z, a * b.w);
		public static float4 operator /(float4 a, float b) => new float4(a.x / b, a.y / b, a.z / b, a.w / b);
		public static float4 operator -(float4 a) => new float4(-a.x, -a.y, -a.z, -a.w);

		public override string ToString() => $"float4({x}f, {y}f, {z}f, {w}f)";
	}

#pragma warning disable CS8981 // the package's own lower-case name
	public static class math
	{
		const float FLT_MIN_NORMAL = 1.175494351e-38f;

		public static int min(int x, int y) => x < y ? x : y;
		public static float min(float x, float y) => float.IsNaN(y) || x < y ? x : y;
		public static int max(int x, int y) => x > y ? x : y;
		public static float max(float x, float y) => float.IsNaN(y) || x > y ? x : y;
		public static float clamp(float x, float a, float b) => max(a, min(b, x));
		public static float lerp(float x, float y, float s) => x + s * (y - x);
		public static float floor(float x) => (float)Math.Floor(x);
		public static float log10(float x) => (float)Math.Log10(x);
		public static float sign(float x) => (x > 0f ? 1f : 0f) - (x < 0f ? 1f : 0f);
		public static int asint(float x) => BitConverter.SingleToInt32Bits(x);
		public static float dot(float2 x, float2 y) => x.x * y.x + x.y * y.y;
		public static float2 normalize(float2 x) => (1f / (float)Math.Sqrt(dot(x, x))) * x;
		public static float2 normalizesafe(float2 x, float2 defaultvalue = new float2())
		{
			float len = dot(x, x);
			return len > FLT_MIN_NORMAL ? x * (1f / (float)Math.Sqrt(len)) : defaultvalue;
		}
	}
}
