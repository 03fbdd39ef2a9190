/*
 * Applies each player's colours to its sprite, particle systems, blocking sphere, outline and
 * combo counter. It then tags the entity PlayerColored, which the filter excludes from then on, so
 * each entity is coloured once. The file also defines a YUV struct and conversion extensions
 * between Color and YUV.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Transforms;
using Unity.Mathematics;

public struct YUV {
	public float Y;
	public float U;
	public float V;

	public YUV(float y,float u, float v) {
		this.Y = y;
		this.U = u;
		this.V = v;
	}

	public YUV(Vector3 vec) {
		this.Y = vec.x;
		this.U = vec.y;
		this.V = vec.z;
	}
}

public static class ColorExtensions {
	public static YUV RGBToYUV(this Color rgb) {
		// The coefficients are the inverse of YUVToRGB's, e.g. white gives Y=1 and U=V=0.
		float Y = (rgb.r * 0.299f + rgb.g * 0.587f + rgb.b * 0.114f) + 0;
		float U = (rgb.r * (-0.14713f) + rgb.g * (-0.28886f) + rgb.b * 0.436f) + 0;
		float V = (rgb.r * 0.615f + rgb.g * (-0.51499f) + rgb.b * (-0.10001f)) + 0;
		return new YUV(Y, U, V);
	}

	/// <summary>
	/// Uses the BT.601 weights. YUV values outside the RGB gamut give components outside 0..1,
	/// which Color keeps unclamped.
	/// </summary>
	public static Color YUVToRGB(this YUV yuv) {
		float R = yuv.Y + 1.1398374f * yuv.V;
		float G = yuv.Y - 0.3946517f * yuv.U - 0.5805986f * yuv.V;
		float B = yuv.Y + 2.03211f * yuv.U;
		Color rgb = new Color(R, G, B);
		return rgb;
	}
}

public class ColorPlayerSystem : ComponentSystem
{
    struct Filter
    {
        public readonly int Length;
		public EntityArray Entities;
        public ComponentDataArray<PlayerColor> Colors;
        public ComponentArray<AnimatorComponent> Animators;
		public ComponentArray<ChargeParticleComponent> Charges;
		public ComponentArray<BlastChargeParticleComponent> BlastCharges;
		public ComponentArray<StaggerBustParticleComponent> BustParticles;
		public ComponentArray<PlayerOutlineComponent> Outlines;
		public ComponentArray<ComboCounterComponent> Counters;
		public ComponentArray<BlockingSphereComponent> BlockingSpheres;

		public SubtractiveComponent<PlayerColored> _done;
    }

    [Inject] Filter _data;

    protected override void OnUpdate()
    {
        for (int index = 0; index < _data.Length; ++index)
        {
            var c = _data.Colors[index].Value;
			var c2 = _data.Colors[index].OutlineValue;
			_data.Animators[index].anim.Sprite.color = c;

			// The blast-charge and stagger-bust particles get a gradient from the player colour to
			// opaque white.
			var grad = new Gradient();
			grad.SetKeys(
				new GradientColorKey[] {
					new GradientColorKey(c, 0),
					new GradientColorKey(Color.white, 1)
				},
				new GradientAlphaKey[] {
					new GradientAlphaKey(1.0f, 0),
					new GradientAlphaKey(1.0f, 1)
				}
			);

			var main = _data.BlastCharges[index].ps.main;
			main.startColor = grad;

			float H, S, V;
			Color.RGBToHSV(c, out H, out S, out V);
			// Charge particles get a pale, full-brightness tint, with saturation cut to 30% and
			// value set to 1. Pure red becomes (1, 0.7, 0.7).
			Color chargeColor = Color.HSVToRGB(H, S*0.3f, 1.0f);

			main = _data.Charges[index].ps.main;
			main.startColor = chargeColor; 

			main = _data.BustParticles[index].ps.main;
			main.startColor = grad;

			_data.BlockingSpheres[index].sprite.color = c;
			_data.Outlines[index].color = c2;
			_data.Counters[index].SetColor(c, chargeColor);

			// Queued rather than added directly because the injected arrays are still being
			// iterated. The tag takes effect after this update.
			PostUpdateCommands.AddComponent<PlayerColored>(_data.Entities[index], new PlayerColored());
		}
    }
}
