/*
 * Carries a single stamina change Amount for an entity.
 */
using Unity.Entities;
using UnityEngine;

public struct ModifyStamina : IComponentData
{
	public float Amount;
}
