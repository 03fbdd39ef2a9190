/*
 * Handles each ShouldFireball request on an entity that is not Blasting. A one-unit raycast along
 * the aim either gives a one-second hit effect at the contact point or, when nothing is hit, a
 * ranged fireball dealing 10 damage. Every request costs stamina and plays the fireball sound. It
 * also sets a short-lived Fireballing component that BlastAnimationSystem animates and
 * StopBlastingSystem counts down. Spawns happen after the loop from the collected lists.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

using UnityStandardAssets.CrossPlatformInput;
using System.Collections.Generic;

public class FireballSystem : ComponentSystem
{
	struct Filter
	{
		public readonly int Length;

		public EntityArray Entities;

		public ComponentDataArray<Position2D> Positions;
		public ComponentDataArray<ShouldFireball> Fireballs;

		public ComponentDataArray<PlayerColor> Colors;
		public ComponentDataArray<Stamina> Staminas;
		public ComponentDataArray<PlayerInput> Inputs;

		public SubtractiveComponent<Blasting> _b;
	}


	[Inject] private Filter _data;

	protected override void OnUpdate ()
	{
		var fireballs = new List<BlastSpawnData>();
		var hitSpawns = new List<BlastSpawnData> ();
		var entityManager = World.Active.GetOrCreateManager<EntityManager> ();

		for (int i = 0; i < _data.Length; i++) {

			Vector2 origin = _data.Positions [i].Value;
			var hit = Physics2D.Raycast (origin, _data.Fireballs [i].Direction, 1.0f);

			// Unlike the blast path, a hit replaces the projectile: no fireball is spawned when
			// the raycast meets something.
			if (hit.collider != null) //we hit something
			{
				hitSpawns.Add (new BlastSpawnData {
					color = _data.Colors [i].Value,
					duration = 1,
					position = hit.point,
					direction = _data.Fireballs[i].Direction,
					parent = _data.Entities [i]
				});
			} else {
				fireballs.Add (new BlastSpawnData {
					color = _data.Colors [i].Value,
					Damage = 10,
					isMelee = false,
					duration = _data.Fireballs [i].HeldTime,
					position = origin + _data.Fireballs [i].Direction * 0.1f,
					direction = _data.Fireballs [i].Direction,
					parent = _data.Entities [i]
				});
			}

			var stamina = _data.Staminas [i];
			// Each fireball costs 15 scaled by the settings rate, so a rate of 0 makes fireballs
			// free.
			stamina.currentStamina -=  15 * CRBootstrap.Settings.AbilityStaminaUsageRate;
            			
			// Reaching zero pushes stamina down to at least -25; for example 10 - 15 = -5, then
			// Min(-5, -25) = -25. With a rate of 0 this step is skipped.
			if (CRBootstrap.Settings.AbilityStaminaUsageRate > 0 &&
				stamina.currentStamina <= 0) {

                stamina.currentStamina = Mathf.Min(stamina.currentStamina, -25f);

            }

			_data.Staminas [i] = stamina;

			PostUpdateCommands.RemoveComponent<ShouldFireball> (_data.Entities [i]);

            // The sound receives the stamina value after this fireball's cost.
            CRBootstrap.Settings.PlayFireballSound(stamina.currentStamina);

            // Presence is checked immediately to pick SetComponent for an entity that already has
            // Fireballing and AddComponent otherwise; either way TTL is reset to 0.05, so repeated
            // requests keep the component alive.
            if (entityManager.HasComponent<Fireballing> (_data.Entities [i])) {
				PostUpdateCommands.SetComponent (_data.Entities [i], new Fireballing {
					TTL = 0.05f,
					direction = _data.Fireballs [i].Direction,
                    HeldTime = _data.Fireballs [i].HeldTime
				});
			} else {
				PostUpdateCommands.AddComponent (_data.Entities [i], new Fireballing {
                    TTL = 0.05f,
                    direction = _data.Fireballs [i].Direction,
                    HeldTime = _data.Fireballs[i].HeldTime
			});

			}
		}


		foreach (var fireball in fireballs)
		{
			BlastSpawnSystem.Fireball (fireball);
		}

		foreach (var hitSpawn in hitSpawns)
        {
			GroundHitSpawnSystem.SpawnFireballHit (hitSpawn);
		}

	}

}
