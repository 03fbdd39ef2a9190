using UnityEngine;

/// <summary>
/// The impact burst of a fireball or beam, tinted with the shooter's colour.
/// </summary>
public class FireballHitVisuals : MonoBehaviour
{
	public void SetColor(Color c)
	{
		foreach (var sprite in GetComponentsInChildren<SpriteRenderer>())
		{
			sprite.color = c;
		}
		foreach (var ps in GetComponentsInChildren<ParticleSystem>())
		{
			var main = ps.main;
			main.startColor = c;
		}
	}
}
