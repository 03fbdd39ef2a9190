/*
 * Attack hitboxes: PlayerAttack and PlayerGrab are components with damage, radius, position,
 * direction, creation time, layer mask and owner. PlayerAttackSpawnData is a plain struct with
 * matching parameters that names the entity as originator.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
public struct PlayerAttack : IComponentData
{
    public float Damage;
    public float Radius;
    public Vector3 Position;
    public float2 direction;
    public float CreatedAt;
    /// <summary>
    /// A byte stands in for a bool here. AttackLanded and PlayerAttackSpawnData use the same byte
    /// type for isProjectile, so the value copies across directly.
    /// </summary>
    public byte isProjectile;//bool :(
    public int MaskLayers;
    public Entity owner;   
}

public struct PlayerAttackSpawnData
{
    public Vector3 position;
    public float2 direction;
    public float Damage;
    public float Radius;
    public byte isProjectile;
    public int maskLayers;
    public Entity originator;
}

public struct PlayerGrab : IComponentData
{
    public float Damage;
    public float Radius;
    public Vector3 Position;
    public float2 direction;
    public float  CreatedAt;
    public int MaskLayers;
    public Entity owner;
}
