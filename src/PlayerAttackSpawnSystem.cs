/*
 * Creates bare entities that describe a hit attempt. Attack makes a PlayerAttack entity and Grab a
 * PlayerGrab entity, each filled from PlayerAttackSpawnData with the creation time. A maskLayers
 * of 0 is taken as unset and replaced by the player, ground and enemy masks combined with OR. Grab
 * returns without creating anything when the originator no longer exists, while Attack creates its
 * entity regardless.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Transforms;

using Unity.Collections;
using Unity.Mathematics;
using Rewired;

/// <summary>
/// Small domain for spawning player attack structs.
/// </summary>
public static class PlayerAttackSpawnSystem
{
	public static void Attack(PlayerAttackSpawnData data)
	{
		EntityManager entityManager = World.Active.GetOrCreateManager<EntityManager>();

		Entity attackEntity = entityManager.CreateEntity(typeof(PlayerAttack));

		if (data.maskLayers == 0)
		{
			data.maskLayers = (int)CRBootstrap.Settings.playerMask
				| (int)CRBootstrap.Settings.groundMask
				| (int)CRBootstrap.Settings.enemyMask;
		}

		// Add components based on data and position
		entityManager.SetComponentData(attackEntity, new PlayerAttack()
		{
			CreatedAt = Time.time,
			direction = data.direction,
			Position = data.position,
			Damage = data.Damage,
			Radius = data.Radius,
			owner = data.originator,
			isProjectile = data.isProjectile,
			MaskLayers = data.maskLayers
		});
	}

	public static void Grab(PlayerAttackSpawnData data)
	{
		EntityManager entityManager = World.Active.GetOrCreateManager<EntityManager>();

		// Checked before creating the entity, so a grab from a destroyed originator leaves no
		// entity behind.
		if (!entityManager.Exists(data.originator))
		{
			return;
		}

		Entity attackEntity = entityManager.CreateEntity(typeof(PlayerGrab));
		if (data.maskLayers == 0)
		{
			data.maskLayers = (int)CRBootstrap.Settings.playerMask
				| (int)CRBootstrap.Settings.groundMask
				| (int)CRBootstrap.Settings.enemyMask;
		}

		// Add components based on data and position
		entityManager.SetComponentData(attackEntity, new PlayerGrab()
		{
			CreatedAt = Time.time,
			direction = data.direction,
			Position = data.position,
			Damage = data.Damage,
			Radius = data.Radius,
			owner = data.originator,
			MaskLayers = data.maskLayers
		});
	}
}
