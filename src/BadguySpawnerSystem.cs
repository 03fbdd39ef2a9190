/*
 * Each update, takes one spawn from every BadguySpawner with amount left, at a random point within
 * one unit of its center. Spawns are collected first and instantiated after the loop, with their
 * prefabs looked up by hash.
 */
using UnityEngine;
using System.Collections.Generic;
using Unity.Entities;

public class BadguySpawnerSystem : ComponentSystem {

	struct Filter {
		public readonly int Length;
		public readonly EntityArray Entities;

		public ComponentArray<BadguySpawner> Spawners;
	}

	struct SpawnData {
		public Vector2 position;
		public int hash;
	}

	[InjectAttribute]
	Filter _data;

	protected override void OnUpdate() {
		List<SpawnData> newSpawns = new List<SpawnData> ();
		Dictionary<int, GameObject> prefabHashes = new Dictionary<int, GameObject>();
		for (var i = 0; i < _data.Length; i++) {
			var spawner = _data.Spawners [i];
			if (spawner.amount <= 0) {
				continue;
			}
			spawner.amount--;
			var hash = spawner.prefab.GetHashCode ();
			newSpawns.Add (new SpawnData (){ 
				position = spawner.center + Random.insideUnitCircle,
				hash = hash
			});
			// Spawners sharing a prefab share one entry; the first prefab stored for a hash is the
			// one used.
			if(!prefabHashes.ContainsKey(hash))
			{
				prefabHashes.Add (hash, spawner.prefab);
			}
		}
	
		foreach (var spawn in newSpawns) {
			BadguySpawnSystem.SpawnAt (spawn.position, prefabHashes [spawn.hash]);
		}
	}
}
