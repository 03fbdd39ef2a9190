/*
 * Turns each ShouldBlast request on an entity that is not already Blasting into spawn data. Each
 * request yields a beam starting 0.3 units along the aim. When a one-unit raycast along the aim
 * meets a collider, it also yields a 1.5-second hit effect at the contact point. Requests are
 * removed by deferred commands, and both lists are spawned only after every request has been read.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

using UnityStandardAssets.CrossPlatformInput;
using System.Collections.Generic;

public class BlastingSystem : ComponentSystem
{
	struct Filter
	{
		public readonly int Length;

		public EntityArray Entities;

		public ComponentDataArray<Position2D> Positions;

		public ComponentDataArray<ShouldBlast> Blasters;
         
		public ComponentDataArray<PlayerColor> Colors;

		public ComponentDataArray<PlayerInput> Inputs;

		public SubtractiveComponent<Blasting> _b;
	}

	[Inject] private Filter _data;

	protected override void OnUpdate ()
	{
		var blasts = new List<BlastSpawnData> ();
		var hitSpawns = new List<BlastSpawnData> ();

		for (int i = 0; i < _data.Length; i++) {
			
			Vector2 origin = _data.Positions [i].Value;
			// With a length of 1.0, only colliders within one unit give a hit effect; the beam
			// below is added whether or not anything was hit.
			var hit = Physics2D.Raycast (origin, _data.Blasters [i].Direction, 1.0f);

			if (hit.collider != null) //we hit something
			{
				hitSpawns.Add (new BlastSpawnData {
					color = _data.Colors [i].Value,
					duration = 1.5f,
					position = hit.point,
					direction = _data.Blasters[i].Direction,
					parent = _data.Entities [i]
				});
			}

			blasts.Add (new BlastSpawnData {
				color = _data.Colors[i].Value,
				position = origin + _data.Blasters [i].Direction * 0.3f,
				direction =  _data.Blasters [i].Direction,
				duration = _data.Blasters [i].HeldTime,
					parent = _data.Entities [i]
			});

			// The removal is deferred, so each request is handled once and the entity leaves this
			// filter on the next update.
			PostUpdateCommands.RemoveComponent<ShouldBlast> (_data.Entities [i]);

		}


		foreach (var blast in blasts) {
			BlastSpawnSystem.Blast (blast);
		}

		foreach (var hitSpawn in hitSpawns) {
			GroundHitSpawnSystem.SpawnFireballHit (hitSpawn);
		}




	}
}
