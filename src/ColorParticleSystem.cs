using UnityEngine;

/// <summary>
/// Tints this object's particle system.
/// </summary>
public class ColorParticleSystem : MonoBehaviour
{
	public void SetColor(Color c)
	{
		var main = GetComponent<ParticleSystem>().main;
		main.startColor = c;
	}
}
