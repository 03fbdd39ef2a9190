/*
 * Blinks outline alpha between 1 and 0 by writing PlayerOutlineColor for staggered, teching and
 * invincible entities. Any entity with a PlayerOutlineComponent but no PlayerOutlineColor gets one
 * with alpha 1, so it can match these filters on later updates. Blink phases come from Time.time,
 * so all entities in a group blink in step. An entity matching several filters is written by each
 * loop in turn, so the invincible pattern, written last, wins.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

using UnityStandardAssets.CrossPlatformInput;

public class StaggeredEnemyBlinkingSystem : ComponentSystem
{
	struct Filter
	{
		public readonly int Length;

		public ComponentDataArray<PlayerOutlineColor> Outlines;

		public ComponentDataArray<Staggered> Staggereds;

		public ComponentDataArray<PlayerColor> Colors;
	}
	
	struct InvincibleFilter
	{
		public readonly int Length;

		public ComponentDataArray<PlayerOutlineColor> Outlines;

		public ComponentDataArray<Invincible> Invincibles;

		public ComponentDataArray<PlayerColor> Colors;
	}

	struct MissingFilter
	{
		public readonly int Length;

		public EntityArray Entities;
        public ComponentArray<PlayerOutlineComponent> PlayerOutlines;

		public SubtractiveComponent<PlayerOutlineColor> Outlines;
	}

	struct TechFilter
	{
		public readonly int Length;

		public ComponentDataArray<PlayerOutlineColor> Outlines;

		public ComponentDataArray<Teching> Techers;

		public ComponentDataArray<PlayerColor> Colors;
	}


	[Inject] private Filter _data;

	[Inject] private TechFilter _techers;

	[Inject] private InvincibleFilter _invincible;

	[Inject] private MissingFilter _missing;

	protected override void OnUpdate ()
	{
		var time = Time.time;
		for (int i = 0; i < _data.Length; i++) {
			// Time * 8 rounds to a new integer every 1/8 s, so alpha toggles every 0.125 s, one
			// full on-off cycle per 0.25 s.
			var alpha = Mathf.RoundToInt (time * 8f) % 2 == 0 ? 1 : 0;
			_data.Outlines [i] = new PlayerOutlineColor {alpha = alpha};
		}

		for (int i = 0; i < _techers.Length; i++) {
			var alpha = Mathf.RoundToInt (time * 8f) % 2 == 0 ? 1 : 0;
			_techers.Outlines [i] = new PlayerOutlineColor {alpha = alpha};
		}

		for (int i = 0; i < _invincible.Length; i++) {
			// This is twice the rate with the parity inverted, so alpha toggles every 1/16 s and
			// is 0 where the other groups would show 1.
			var alpha = Mathf.RoundToInt (time * 16f) % 2 != 0 ? 1 : 0;
			_invincible.Outlines [i] = new PlayerOutlineColor {alpha = alpha};
		}


		for (int i = 0; i < _missing.Length; i++) {
			// Deferred through PostUpdateCommands, so the component exists only after this update
			// and the entity starts blinking from a later frame.
			PostUpdateCommands.AddComponent (_missing.Entities [i], new PlayerOutlineColor {alpha = 1});
		}
	}
}
