/*
 * Keeps every AlwaysStaggered entity permanently staggered. Entities without a Staggered component
 * get one queued. Entities already staggered have their timeout made infinite and their strength
 * raised to the baseline minimum. Runs after PlayerDeathSystem.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Transforms;
using Unity.Mathematics;

[UpdateAfter(typeof(PlayerDeathSystem))]
public class KeepStaggeredSystem : ComponentSystem
{
	struct NonStaggered {
		public readonly int Length;
		public EntityArray Entities;
		public ComponentDataArray<AlwaysStaggered> Baselines;
		public SubtractiveComponent<Staggered> _non;
	}

	struct KeepStaggered {
		public readonly int Length;
		public ComponentDataArray<AlwaysStaggered> Baselines;
        public ComponentDataArray<Staggered> Staggers;
	}

    [Inject] NonStaggered _nonStaggered;
    [Inject] KeepStaggered _keepStaggered;

    protected override void OnUpdate()
    {
		float now = Time.time;
		for (int i = 0; i < _nonStaggered.Length; ++i) {
			// Queued through PostUpdateCommands because adding a component directly would change
			// the injected arrays mid-loop. The new stagger points up, starts now and never
			// expires.
			PostUpdateCommands.AddComponent<Staggered>(_nonStaggered.Entities[i], new Staggered() { staggerDir = Vector2.up, StaggerStrength = _nonStaggered.Baselines[i].minStrength, LastHit = now, StartedAt = now, TTL = float.PositiveInfinity});
		}

		for(int i = 0; i < _keepStaggered.Length; ++i) {
			var stagger = _keepStaggered.Staggers[i];
			stagger.TTL = float.PositiveInfinity;
			// Strength only ever rises: a current 4 with minStrength 9 becomes 9, while 12 stays
			// 12.
			stagger.StaggerStrength = math.max(stagger.StaggerStrength, _keepStaggered.Baselines[i].minStrength);
			_keepStaggered.Staggers[i] = stagger;
		}
    }
}
