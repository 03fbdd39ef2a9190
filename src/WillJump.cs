/*
 * Pending-jump state with its start time and time-to-live.
 */
using Unity.Entities;
using UnityEngine;

public struct WillJump : IComponentData
{
	public float StartedAt;
	public float TTL;
}
