/*
 * ShouldFireball holds a requested fireball's direction and hold time; Fireballing adds a TTL.
 */
using Unity.Mathematics;
using Unity.Entities;
using UnityEngine;
public struct Fireballing : IComponentData
{
	public Vector2 direction;
	public float HeldTime;
	public float TTL;
}

public struct ShouldFireball : IComponentData
{
	public Vector2 Direction;
	public float HeldTime;
}
