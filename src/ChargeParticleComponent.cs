using UnityEngine;

/// <summary>
/// The attack-charge particles, tinted by ColorPlayerSystem.
/// </summary>
public class ChargeParticleComponent : MonoBehaviour
{
	public ParticleSystem ps;
}
