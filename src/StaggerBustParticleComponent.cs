using UnityEngine;

/// <summary>
/// The particles that burst when a stagger breaks, tinted by ColorPlayerSystem.
/// </summary>
public class StaggerBustParticleComponent : MonoBehaviour
{
	public ParticleSystem ps;
}
