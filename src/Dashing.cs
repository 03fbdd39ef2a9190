/*
 * Dash state: start time, time held, time-to-live and dash direction.
 */
using Unity.Entities;
using UnityEngine;

public struct Dashing : IComponentData
{
	public float DashedAt;
	public float HeldTime;
	public float TTL;
	public Vector2 dashDirection;
}
