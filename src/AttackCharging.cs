using Unity.Entities;
using UnityEngine;

//note as of feb 18th, this is literally just a copy of Special Charging
public struct AttackCharging : IComponentData
{
	/// <summary>
	/// This has the same layout as SpecialCharging: just one start time.
	/// </summary>
	public float StartedAt;
}
