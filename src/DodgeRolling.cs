/*
 * Tags an entity as dodge rolling, with a time-to-live value.
 */
using Unity.Entities;
using UnityEngine;

public struct DodgeRolling : IComponentData
{
	public float TTL;
}
