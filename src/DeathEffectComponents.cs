/*
 * Timed state components around death and recovery, each carrying a TTL. Dissapated also keeps a
 * MaxTTL, and EyeGuyDeathSpawnData is plain spawn parameters.
 */
using Unity.Entities;
using UnityEngine;

[System.Serializable]
public struct PlayerDeath : IComponentData
{
	public float TTL;
	public int ControllerId;
}
public struct Invincible : IComponentData
{
	public float TTL;
}
public struct CanRecover : IComponentData
{
	public float TTL;
}
public struct Dissapated : IComponentData
{
	public float TTL;
	public float MaxTTL;
}
public struct EyeGuyDeathSpawnData
{
	public Vector3 position;
	public Vector3 normal;
	public float strength;
}
