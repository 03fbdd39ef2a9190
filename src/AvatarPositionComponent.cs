/*
 * AvatarPositionComponent copies offset onto its child's local position after all Update calls.
 * StaggeredAvatarJiggleSystem sets that offset each update, shaking avatars that are both
 * staggered and hit-locked and zeroing staggered ones that are not locked.
 */
using UnityEngine;
using Unity.Entities;

public class AvatarPositionComponent : MonoBehaviour
{
	public Vector3 offset;
	public Transform child;

	void LateUpdate()
	{
		child.localPosition = offset;
	}
}

public class StaggeredAvatarJiggleSystem : ComponentSystem
{
	struct StaggeredFilter
	{
		public readonly int Length;
		public ComponentArray<AvatarPositionComponent> Positions;
		public ComponentDataArray<HitLocked> _locks;
		public ComponentDataArray<Staggered> _staggers;
	}

	struct NonStaggeredFilter
	{
		public readonly int Length;
		public ComponentArray<AvatarPositionComponent> Positions;
		public ComponentDataArray<Staggered> _staggers;
		public SubtractiveComponent<HitLocked> _locked;
	}

	[InjectAttribute]
	StaggeredFilter _staggered;
	[InjectAttribute]
	NonStaggeredFilter _nonStaggered;

	protected override void OnUpdate()
	{
		for (var i = 0; i < _staggered.Length; i++) {
			// Stagger strength 100 or more gives the full 0.2 jiggle radius; 30 is clamped up to
			// half, giving 0.1.
			var strength = Unity.Mathematics.math.clamp (_staggered._staggers [i].StaggerStrength / 100.0f, 0.5f, 1.0f);
			_staggered.Positions [i].offset = Random.insideUnitCircle * 0.2f * strength;
		}

		for (var i = 0; i < _nonStaggered.Length; i++) {
			_nonStaggered.Positions [i].offset = Vector3.zero;
		}
	}
}
