/*
 * Jump state: a time-to-live, how long the jump was held, and the force.
 */
using Unity.Entities;
using UnityEngine;

public struct Jumping : IComponentData
{
	public float TTL;
	public float HeldTime;
	public Vector2 force;
}
