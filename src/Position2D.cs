/*
 * ECS component holding an entity's 2D position as a float2.
 */
using System;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

[Serializable]
public struct Position2D : IComponentData
{
	public float2 Value;
}
