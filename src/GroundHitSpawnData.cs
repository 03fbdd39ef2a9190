/*
 * Plain parameters for spawning a ground hit, with damage, originating entity and a skipAttack
 * flag.
 */
using UnityEngine;
using Unity.Entities;


public struct GroundHitSpawnData
{
	public Vector3 position;
	public Vector3 normal;
	public float strength;
	public float Damage;
    public Entity Originator;
    	public bool skipAttack;
}
