using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;

/// <summary>
/// Knocks out fighters that fly more than 30 units from the middle of the level: a death effect
/// there, PlayerDeath on the entity, and the GameObject gone once its TTL has passed.
/// </summary>
public class PlayerDeathSystem : ComponentSystem
{
	struct Data
	{
		public readonly int Length;
		public EntityArray Entities;
		public GameObjectArray GameObjects;
		public ComponentDataArray<PlayerInput> Inputs;
		public ComponentDataArray<Position2D> Positions;
		public SubtractiveComponent<PlayerDeath> _dead;
	}

	[Inject] Data _data;

	protected override void OnUpdate()
	{
		var em = World.Active.GetOrCreateManager<EntityManager>();
		var deathSpots = new List<Vector2>();
		for (int i = 0; i < _data.Length; i++)
		{
			Vector2 pos = _data.Positions[i].Value;
			if (pos.magnitude <= 30f)
			{
				continue;
			}

			deathSpots.Add(pos);
			var entity = _data.Entities[i];
			var death = new PlayerDeath
			{
				TTL = 3f,
				ControllerId = em.HasComponent<LocalPlayerInput>(entity) ? em.GetComponentData<LocalPlayerInput>(entity).controllerId : -1
			};
			PostUpdateCommands.AddComponent(entity, death);
			Object.Destroy(_data.GameObjects[i], death.TTL);
		}

		// Spawned after the loop; each effect points back toward the middle.
		foreach (var pos in deathSpots)
		{
			GroundHitSpawnSystem.SpawnPlayerDeath(pos, Quaternion.LookRotation(Vector3.forward, -pos));
		}
	}
}
