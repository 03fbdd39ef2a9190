/*
 * Declares blast state: the blast entities themselves and the ShouldBlast, Blasting and
 * PlayerStaticAttack states an entity carries while firing. It also declares plain spawn
 * parameters and two non-component helper structs, one for cached color names and one for grouped
 * battle members.
 */
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;

	
[System.Serializable]
public struct PlayerBlast : IComponentData
{
	//prevent spawning again?
	public Entity parent;
	//stored initial direction held
	public Unity.Mathematics.float2 direction;
	public Unity.Mathematics.float4 color;
	public float ttl;
}
	
public struct PlayerSmallBlast : IComponentData
{
	//prevent spawning again?
	public Entity parent;
	//stored initial direction held
	public Unity.Mathematics.float2 direction;
	public float startedAt;
}

public struct ShouldBlast : IComponentData
{
	public Vector2 Direction;
	public float HeldTime;
}

public struct BlastSpawnData
{
	public Vector3 direction;
	public Vector3 position;
	public Entity  parent;
	public Color color;
	public bool isMelee;
	public float Damage;
	public float duration;
	public int maskLayers;
	
}

/// <summary>
/// A plain struct with string fields; it is not an ECS component.
/// </summary>
public struct CachedColorName
{
	public string name;
	public string hexstring;
	public Vector3 rgb;
	public Vector3 hsl;
}

public struct Blasting : IComponentData
{
	public Vector2 direction;
	public float StartedAt;
	public Entity blast;
	public float HeldTime;
	public float TTL;
}
public struct AwaitingInput : IComponentData
{
	public float TTL;
	public Unity.Mathematics.float2 endPosition;
}
public struct PlayerStaticAttack : IComponentData
{
	public float StartedAt;
	public float TTL;
	public Vector2 Direction;
	public int hasSpawned;
}
/// <summary>
/// Flags sit in bits 24 to 26, above the low 24 bits, and combine by OR: FlipX | Rot90 is
/// 0x05000000.
/// </summary>
[System.Flags]
public enum tk2dTileFlags
{
	None = 0,
	FlipX = 0x01000000,
	FlipY = 0x02000000,
	Rot90 = 0x04000000
}
/// <summary>
/// Not an IComponentData, so it can hold a managed List reference; members is null until assigned.
/// </summary>
public struct BlastBattle
{
	public System.Collections.Generic.List<Unity.Entities.Entity> members;
	public UnityEngine.Vector3 position;
}
