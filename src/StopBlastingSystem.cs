/*
 * Ends attacks. Each blast on a non-staggered, non-hit-locked entity has its TTL ticked, its beam
 * steered toward movement input and stamina drained. Blasting is removed when the TTL expires or
 * stamina falls to -maxStamina. A staggered blaster loses Blasting immediately, and each
 * Fireballing is removed when its short TTL runs out. All removals go through PostUpdateCommands.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

using UnityStandardAssets.CrossPlatformInput;
using System.Collections.Generic;

public class StopBlastingSystem : ComponentSystem
{
	struct Filter
	{
		public readonly int Length;

		public EntityArray Entities;

		public ComponentDataArray<Blasting> Blasters;
		public ComponentDataArray<Stamina> Staminas;
		public ComponentDataArray<PlayerInput> Inputs;

		public SubtractiveComponent<Staggered> Staggers;
		public SubtractiveComponent<HitLocked> _locked;
	}

	struct FireballFilter
	{
		public readonly int Length;

		public EntityArray Entities;

		public ComponentDataArray<Fireballing> Fireballs;
		public ComponentDataArray<PlayerInput> Inputs;
	}

	struct StaggerBlasters
	{
		public readonly int Length;

		public EntityArray Entities;

		public ComponentDataArray<Blasting> Blasters;
		public ComponentDataArray<Staggered> Staggers;
	}


	[Inject] private Filter _data;
	[Inject] private FireballFilter _fireballers;
	[Inject] private StaggerBlasters _staggered;

	protected override void OnUpdate ()
	{
		// Blast TTL, steering and drain use the fixed timestep, so they advance by the same amount
		// per update regardless of frame rate.
		var deltaTime = Time.fixedDeltaTime;

		for (int i = 0; i < _data.Length; i++) {
			var ttl = _data.Blasters [i].TTL;

			var blaster = _data.Blasters [i];

			ttl -= deltaTime;

			// update the direction of the currently maintained beam
			var dir = _data.Blasters [i].direction;

			if (_data.Inputs[i].movement != Vector2.zero)
			{
				// MoveTowards turns the beam by at most deltaTime * 0.5 per update, for example
				// 0.01 with a 0.02 step, and normalizing keeps it unit length; zero input leaves
				// the direction unchanged.
				dir = Vector2.MoveTowards (dir, _data.Inputs [i].movement, deltaTime * 0.5f).normalized;
			}
			blaster.direction = dir;

			blaster.TTL = ttl;

			_data.Blasters [i] = blaster;

			var stamina = _data.Staminas [i];


			var clamped = math.clamp (stamina.currentStamina, -1, 0);
			// The drain rises as stamina goes below zero. At or above zero the clamp is 0, giving
			// 60 per second. At -1 or lower it is -1, giving 60 + 20 = 80 per second.
			var staminaRate = 60 * deltaTime + 
			                  clamped * -20 * deltaTime;

			stamina.currentStamina -= staminaRate
			                          * CRBootstrap.Settings.AbilityStaminaUsageRate;

			if (stamina.currentStamina <= -stamina.maxStamina) {
				// Forcing ttl below zero triggers the removal below this update even if time
				// remained; the stored TTL keeps the value already written.
				ttl = -1;
			}

			_data.Staminas [i] = stamina;

			// if negative, then just stop firing

			if (ttl <= 0) {
				PostUpdateCommands.RemoveComponent<Blasting> (_data.Entities [i]);
			}	

		}


		for (int i = 0; i < _staggered.Length; i++) {

			var blast = _staggered.Blasters [i];
			// The TTL is marked expired as well as the component being removed.
			blast.TTL = -1f;
			_staggered.Blasters [i] = blast;

			PostUpdateCommands.RemoveComponent<Blasting> (_staggered.Entities [i]);
		}
		



		for (int i = 0; i < _fireballers.Length; i++) {
			var fireball = _fireballers.Fireballs [i];

			// Fireballing uses frame time rather than the fixed step; with the 0.05 TTL from
			// FireballSystem it lasts about 0.05 s after the last request.
			fireball.TTL -= Time.deltaTime;

			_fireballers.Fireballs [i] = fireball;

			if (fireball.TTL <= 0) {
				PostUpdateCommands.RemoveComponent<Fireballing> (_fireballers.Entities [i]);
			}
		}
	}
}
