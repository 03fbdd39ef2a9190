using Unity.Entities;
using UnityEngine;

//note as of feb 18th, this is literally just a copy of Attack Charging
public struct SpecialCharging : IComponentData
{
	/// <summary>
	/// This has the same layout as AttackCharging: just one start time.
	/// </summary>
	public float StartedAt;
}
