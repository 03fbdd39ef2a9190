/*
 * Drives enemy animation from tag components each frame. A staggered enemy gets the death clip, a
 * random horizontal flip, a rotation toward its velocity and a stagger strength of at least 1. A
 * grounded enemy that is not staggered plays idle and stands upright.
 */
using Unity.Entities;
using UnityEngine;

public class BasicEnemyAnimationSystem : ComponentSystem
{
	struct Filter
	{
		public readonly int Length;
		public EntityArray Entities;
		public ComponentArray<AnimatorComponent> Animators;
		public ComponentArray<EnemyAI> Enemies;
		public ComponentDataArray<Velocity> Velocities;
		public ComponentArray<Transform> Transforms;
	}

	[Inject] private Filter _data;

	protected override void OnUpdate ()
	{
		var entityManager = World.Active.GetOrCreateManager<EntityManager> ();

		for (int i = 0; i < _data.Length; i++) {
			bool grounded = entityManager.HasComponent (_data.Entities [i], typeof(Grounded));
			bool stunned = entityManager.HasComponent (_data.Entities [i], typeof(Staggered));

			if (stunned) {
				var stg = entityManager.GetComponentData<Staggered> (_data.Entities [i]);
				// The clip-name check runs the death setup only on the first frame of a stagger,
				// so the flip and facing are not re-rolled every frame afterward.
				if (_data.Animators [i].anim.CurrentClip.name != "BasicBadGuy_Dead") {
					_data.Animators [i].anim.Play ("BasicBadGuy_Dead");
					_data.Animators [i].anim.Sprite.FlipX = Random.value >= 0.5f;
					
					_data.Transforms[i].rotation = Quaternion.LookRotation(Vector3.forward, _data.Velocities[i].asVector2().normalized);
					
					stg.StaggerStrength = Mathf.Max(stg.StaggerStrength, 1.0f);
					// This goes through PostUpdateCommands, so the raised strength lands after
					// this update rather than during the loop.
					PostUpdateCommands.SetComponent (_data.Entities [i], stg);
				}
			} else if (grounded) {
				_data.Animators [i].anim.Play ("BasicBadGuy_Idle");
				_data.Transforms[i].rotation = Quaternion.identity;
			}
		}

	}
}
