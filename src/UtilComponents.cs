/*
 * A combo count with a decay timer, and a timed RecentlyJoined tag.
 */
using Unity.Entities;
using UnityEngine;

public struct ComboCounter : IComponentData
{
	public int Value;
	public float DecayTimer;
}
#region "Creation Tracking"
public struct RecentlyJoined : IComponentData
{
	public float TTL;
}
#endregion
