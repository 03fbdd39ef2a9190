using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

/// <summary>
/// A hit freeze whose span is bounded by StartedAt and TTL.
/// </summary>
public struct HitLocked : IComponentData
{
	public float  TTL;
  	public float2 point; // Spritehit is scaled to world units
  	public float Scale;
  	public float StartedAt;
}
