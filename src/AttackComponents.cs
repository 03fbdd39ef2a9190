/*
 * Components that record a landed hit: hit time, previous hit time, strength, contact point,
 * attacker entity and direction. ThrowLanded carries the same fields except the projectile flag.
 */
using Unity.Entities;
using UnityEngine;

public struct AttackLanded : IComponentData
{
	public float HitAt;
	public float LastHit;
	public float AttackStrength;
	public Unity.Mathematics.float2 point;
	public Entity attacker;
    public byte isProjectile;
    public Vector2 direction;
}

//janky af without entity dealing damage only for now
public struct ThrowLanded : IComponentData
{
	public float HitAt;
	public float LastHit;
	public float AttackStrength;
	public Unity.Mathematics.float2 point;
	public Entity attacker;
    public Vector2 direction;
}
