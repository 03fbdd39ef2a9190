/*
 * Hit-reaction states: Staggered records start, last hit, strength, TTL and direction. Teching
 * carries a TTL, and AlwaysStaggered sets a minimum strength.
 */
using Unity.Entities;
using UnityEngine;

[System.Serializable]
public struct Staggered : IComponentData
{
	public float StartedAt;
	public float LastHit;
	public float StaggerStrength;
	public float TTL;
	public Vector2 staggerDir;
	
}

public struct Teching : IComponentData
{
	public float TTL;
}

public struct AlwaysStaggered : IComponentData
{
	public float minStrength;
}
