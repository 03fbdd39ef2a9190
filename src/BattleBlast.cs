/*
 * Stores blast direction, position and speed, and starts both particle systems with colours from a
 * two-key gradient.
 */
using UnityEngine;

public class BattleBlast : MonoBehaviour
{
	public float direction;
	public float position;
	public float speed;

	[SerializeField]
	private ParticleSystem psCenter;
	[SerializeField]
	private ParticleSystem psBack;

	public void SetColors(Color colorA, Color colorB)
	{
		var gradient = new Gradient();
		// Fixed mode does no blending: start colours up to 0.5 use colorA and later ones colorB,
		// all opaque.
		gradient.mode = GradientMode.Fixed;
		gradient.SetKeys (new GradientColorKey[2] {
			new GradientColorKey(colorA, 0.5f),
			new GradientColorKey(colorB, 1f)
		}, new GradientAlphaKey[2] {
			new GradientAlphaKey(1f, 0f),
			new GradientAlphaKey(1f, 1f)
		});
		var main = psCenter.main;
		main.startColor = new ParticleSystem.MinMaxGradient (gradient);

		var main2 = psBack.main;
		main2.startColor = new ParticleSystem.MinMaxGradient (gradient);
	}
}
