/*
 * Each frame, sets the outline alpha to 0 for every entity with a PlayerColor that is not
 * staggered, teching or invincible, the states in which StaggeredEnemyBlinkingSystem blinks the
 * outline.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

using UnityStandardAssets.CrossPlatformInput;

public class NonStaggeredEnemyUnBlinkingSystem : ComponentSystem
{
	struct Filter
	{
		public readonly int Length;

        public ComponentArray<PlayerOutlineComponent> Outlines;
		public SubtractiveComponent<Staggered> Staggereds;
		public SubtractiveComponent<Teching> _techers;

		public SubtractiveComponent<Invincible> Invincibles;

		public ComponentDataArray<PlayerColor> Colors;
	}

	[Inject] private Filter _data;

	protected override void OnUpdate ()
	{
		for (int i = 0; i < _data.Length; i++) {
			_data.Outlines [i].alpha = 0;
		}
	}
}
