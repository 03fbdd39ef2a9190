/*
 * Tags an entity as exhausted, with a time-to-live value.
 */
using Unity.Entities;
using UnityEngine;

public struct Exhausted : IComponentData
{
	public float TTL;
}
