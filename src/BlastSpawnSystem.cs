/*
 * Creates attack effects from spawn data. Each method instantiates a prefab, taken from
 * CRBootstrap.Settings or, for FireballAlt, passed in, and styles its visuals component with the
 * data's color and duration. Every method except PostBeam then takes the entity behind the
 * object's GameObjectEntity and attaches the ECS components that other systems act on. Blast also
 * tags the parent entity with Blasting, which links back to the new blast entity. BlastBattle
 * reads the two clashing PlayerBlast components and their parents' Transforms, so both blast
 * entities and both parents must still exist when it runs.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Transforms;

using Unity.Collections;
using Unity.Mathematics;
using Rewired;

/// <summary>
/// Spawns fireballs, blasts, post beams and blast battles.
/// </summary>
public static class BlastSpawnSystem
{
	/// <summary>
	/// The projectile starts 0.3 units ahead of data.position along data.direction, so from (2,0)
	/// with direction (1,0) it appears at (2.3,0). The direction is not normalized, so its length
	/// scales both that offset and the Velocity built from it.
	/// </summary>
	public static void Fireball(BlastSpawnData data)
	{
		GameSettings settings = CRBootstrap.Settings;

		// Instantiate a new one, and internally instantiate entity
		GameObject prefab = settings.SmallBlastPrefab;
		var fireballObject = GameObject.Instantiate(prefab, data.position + data.direction * 0.3f, Quaternion.identity);
		EntityManager entityManager = World.Active.GetOrCreateManager<EntityManager>();

		// Setting visuals
		SmallBlastVisuals visuals = fireballObject.GetComponent<SmallBlastVisuals>();
		visuals.SetColor(data.color);
		// Visual size is half the duration, so a duration of 1 gives size 0.5.
		visuals.SetSize(data.duration * 0.5f);

		// Take reference
		Entity fireball = fireballObject.GetComponent<GameObjectEntity>().Entity;

		Vector2 direction = data.direction;

		// Add components based on data and position
		entityManager.AddComponentData(fireball, new Velocity(direction));
		entityManager.AddComponentData(fireball, new PlayerSmallBlast()
		{
			parent = data.parent,
			direction = direction,
			startedAt = Time.time
		});
	}

	/// <summary>
	/// Runs the same steps as Fireball, but the caller supplies the prefab. That prefab needs
	/// SmallBlastVisuals and GameObjectEntity, because both GetComponent results are used without a
	/// null check.
	/// </summary>
	public static void FireballAlt(BlastSpawnData data, GameObject prefab)
	{// Instantiate a new one, and internally instantiate entity
		var fireballObject = GameObject.Instantiate(prefab, data.position + data.direction * 0.3f, Quaternion.identity);
		EntityManager entityManager = World.Active.GetOrCreateManager<EntityManager>();

		// Setting visuals
		SmallBlastVisuals visuals = fireballObject.GetComponent<SmallBlastVisuals>();
		visuals.SetColor(data.color);
		visuals.SetSize(data.duration * 0.5f);

		// Take reference
		Entity fireball = fireballObject.GetComponent<GameObjectEntity>().Entity;

		Vector2 direction = data.direction;

		// Add components based on data and position
		entityManager.AddComponentData(fireball, new Velocity(direction));
		entityManager.AddComponentData(fireball, new PlayerSmallBlast()
		{
			parent = data.parent,
			direction = direction,
			startedAt = Time.time
		});
	}

	public static void Blast(BlastSpawnData data)
	{
		GameSettings settings = CRBootstrap.Settings;

		// Instantiate a new one, and internally instantiate entity
		GameObject prefab = settings.BlastPrefab;

		// LookRotation with Vector3.forward as the forward axis turns the object's up axis toward
		// data.direction within the 2D plane.
		var blastObject = GameObject.Instantiate(prefab, data.position, Quaternion.LookRotation(Vector3.forward, data.direction));
		EntityManager entityManager = World.Active.GetOrCreateManager<EntityManager>();

		// Setting visuals
		BlastVisuals blastVisuals = blastObject.GetComponent<BlastVisuals>();

		blastVisuals.SetColor(data.color);

		// Take reference
		Entity blast = blastObject.GetComponent<GameObjectEntity>().Entity;

		Vector2 direction = data.direction;
		// PlayerBlast stores the color as a float4 in r, g, b, a order.
		float4 colorF = new float4(data.color.r, data.color.g, data.color.b, data.color.a);

		// Add components based on data and position
		entityManager.AddComponentData(blast, new PlayerBlast() {
			parent = data.parent,
			ttl = data.duration,
			direction = direction,
			color = colorF
		});

		// The parent gets Blasting with HeldTime and TTL both starting at the duration and a link
		// to the blast entity. InputBufferSystem stops draining buffered input for entities with
		// Blasting and only re-aims their movement.
		entityManager.AddComponentData(data.parent, new Blasting()
		{
			HeldTime = data.duration,
			TTL = data.duration,
			blast = blast,
			direction = data.direction
		});
	}

	/// <summary>
	/// Purely visual: no entity components are added, and PostBeamStyler receives the duration and
	/// color.
	/// </summary>
	public static void PostBeam(BlastSpawnData data)
	{
		GameSettings settings = CRBootstrap.Settings;

		// Instantiate a new one, and internally instantiate entity
		GameObject prefab = settings.postBeam;

		GameObject postBeamObject = GameObject.Instantiate(prefab, data.position, Quaternion.LookRotation(Vector3.forward, data.direction));

		PostBeamStyler beamStyler = postBeamObject.GetComponent<PostBeamStyler>();
		beamStyler.Style(data.duration, data.color);
	}

	public static void BlastBattle(BattleBlastSpawnData data, BlastBattling battle)
	{
		GameSettings settings = CRBootstrap.Settings;

		GameObject prefab = settings.BlastBattlePrefab;

		var battleBlastObject = GameObject.Instantiate(prefab, data.position, Quaternion.LookRotation(Vector3.forward, data.direction));
		EntityManager entityManager = World.Active.GetOrCreateManager<EntityManager>();

		BattleBlast battleBlastStyler = battleBlastObject.GetComponent<BattleBlast>();
		battleBlastStyler.SetColors(data.colorA, data.colorB);
		// Starting values for the clash object's own motion fields.
		battleBlastStyler.position = 0.5f;
		battleBlastStyler.direction = 1;
		battleBlastStyler.speed = 0.5f;

		Entity battleBlast = battleBlastObject.GetComponent<GameObjectEntity>().Entity;

		// Add components based on data and position
		Transform parentTransformA;
		Transform parentTransformB;

		// Each blast's PlayerBlast names its parent, and the parent's Transform gives the world
		// position. BattleGeometry keeps those two positions as they are at spawn time.
		PlayerBlast blastA = entityManager.GetComponentData<PlayerBlast>(battle.blastA);
		PlayerBlast blastB = entityManager.GetComponentData<PlayerBlast>(battle.blastB);

		parentTransformA = entityManager.GetComponentObject<Transform>(blastA.parent);
		parentTransformB = entityManager.GetComponentObject<Transform>(blastB.parent);

		BattleGeometry geo = new BattleGeometry()
		{
			positionA = parentTransformA.position,
			positionB = parentTransformB.position
		};


		entityManager.AddComponentData(battleBlast, geo);
		// BlastBattling is copied by value on each AddComponentData. The battle entity's copy is
		// added before Locus is assigned. blastA's copy carries Locus. blastB's copy also has
		// normal negated, so the two blasts hold opposite normals.
		entityManager.AddComponentData(battleBlast, battle);
		battle.Locus = battleBlast;

		entityManager.AddComponentData(battle.blastA, battle);
		battle.normal *= -1;
		entityManager.AddComponentData(battle.blastB, battle);
	}
}
