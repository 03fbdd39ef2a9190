/*
 * Runs after physics simulation and poses blasting and fireballing entities that are neither
 * staggered nor hit-locked. Each entity is turned toward its aim and held in place by zeroing its
 * velocity. It is also kept on its attack clip. Both loops use the same easing toward the target
 * rotation.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

using UnityStandardAssets.CrossPlatformInput;


[UpdateAfter (typeof(PhyisicsSumulationSystem))]
public class BlastAnimationSystem : ComponentSystem
{
	struct Filter
	{
		public readonly int Length;

		public ComponentArray<AnimatorComponent> Animators;
		public ComponentArray<Transform> Transforms;
		public ComponentDataArray<Velocity> Velocities;
		public ComponentDataArray<Blasting> Blasters;

		public SubtractiveComponent<Staggered> _staggered;

		public SubtractiveComponent<HitLocked> _locked;
	}

	struct FireballingFilter
	{
		public readonly int Length;

		public ComponentArray<AnimatorComponent> Animators;
		public ComponentArray<Transform> Transforms;
		public ComponentDataArray<Velocity> Velocities;
		public ComponentDataArray<Fireballing> Fireballs;

		public SubtractiveComponent<Staggered> _staggered;

		public SubtractiveComponent<HitLocked> _locked;
	}

	[Inject] private FireballingFilter _fireballers;

	[Inject] private Filter _data;


	protected override void OnUpdate ()
	{
		var time = Time.time;
		for (int i = 0; i < _data.Length; i++) {
			var dir = _data.Blasters [i].direction;

			var facing = _data.Animators [i].Facing;


			// Taking the absolute value of x keeps the angle within -90..90, so the sprite tilts
			// rather than turning around, and facing mirrors the tilt for a left-facing sprite;
			// for example facing 1 and dir (-1, 1) gives atan2(1, 1) = 45 degrees.
			var rot = Mathf.Atan2 (facing * dir.y, Mathf.Abs (dir.x)) * Mathf.Rad2Deg;
			// Slerp by deltaTime * 30 eases toward the target; at 60 fps that covers half of the
			// remaining angle each frame.
			_data.Transforms [i].localRotation = Quaternion.Slerp (
				_data.Transforms [i].rotation,
				Quaternion.Euler (0f, 0f, rot), Time.deltaTime * 30);


			_data.Velocities [i] = new Velocity { x = 0, y = 0 };

			if (!_data.Animators [i].anim.IsPlaying ("BlastDeflecting")) {
				var clip = _data.Animators [i].anim.GetClipByName ("Blast");

				// The clip starts at the time elapsed since StartedAt, so its frame matches how
				// long the blast has been running, unless the deflect clip is already playing.
				_data.Animators [i].anim.Play (clip, (time - _data.Blasters [i].StartedAt), 16);
			}
		}


		for (int i = 0; i < _fireballers.Length; i++) {
			var dir = _fireballers.Fireballs [i].direction;

			// Facing here comes from the sprite's flip rather than the Facing field used for
			// blasts.
			var facing = _fireballers.Animators [i].anim.Sprite.FlipX ? -1f : 1f;


			// Halving dir.y gives a shallower tilt than a blast: dir (1, 1) yields atan2(0.5, 1),
			// about 26.6 degrees, instead of 45.
			var rot = Mathf.Atan2 (facing * dir.y * 0.5f, Mathf.Abs (dir.x)) * Mathf.Rad2Deg;
			_fireballers.Transforms [i].localRotation = Quaternion.Slerp (
				_fireballers.Transforms [i].rotation,
				Quaternion.Euler (0f, 0f, rot), Time.deltaTime * 30);


			_fireballers.Velocities [i] = new Velocity { x = 0, y = 0 };

			if (_fireballers.Animators[i].anim.CurrentClip.name != "Fireball")
			{
				_fireballers.Animators [i].anim.Play ("Fireball");
			}
		}
	}
}
