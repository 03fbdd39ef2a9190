/*
 * Counts down each PlayerDeath timer by frame time and writes it back. Once the timer drops below
 * zero, the entity is queued for destruction.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Transforms;
using Unity.Mathematics;

public class PlayerDeathCleanupSystem : ComponentSystem
{
	struct DeathFilter {
		public readonly int Length;
		public EntityArray Entities;
		public GameObjectArray GameObjects;
        public ComponentDataArray<PlayerDeath> Deaths;
    }

    [Inject] DeathFilter _deaths;

    protected override void OnUpdate()
    {
		for (int i = 0; i < _deaths.Length; ++i) {
			var death = _deaths.Deaths[i];
			death.TTL -= Time.deltaTime;
			_deaths.Deaths[i] = death;

			if(death.TTL< 0) {
				PostUpdateCommands.DestroyEntity(_deaths.Entities[i]);
			}
		}
    }
}
