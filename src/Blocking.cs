/*
 * Marks an entity as blocking and records when the block began.
 */
using Unity.Entities;
using UnityEngine;


public struct Blocking : IComponentData
{
	public float StartedAt;
}
