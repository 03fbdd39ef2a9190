using Unity.Entities;
using UnityEngine;

[System.Serializable]
public struct Stamina : IComponentData
{
	public float currentStamina;
	public float maxStamina;

	/// <summary>
	/// How far a hit pushes: 0.1 when fresh, 0.2 at zero stamina, 0.3 at -maxStamina.
	/// </summary>
	public float staggerCoefficient()
	{
		return 0.1f + 0.1f * (1f - currentStamina / maxStamina);
	}
}
