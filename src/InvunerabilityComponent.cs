/*
 * Two timed components, LaunchSoundDelay and InputDisabled, each holding only a time-to-live.
 */
using Unity.Entities;
using UnityEngine;

public struct LaunchSoundDelay : IComponentData
{
	public float TTL;
}
public struct InputDisabled : IComponentData
{
	public float TTL;
}
