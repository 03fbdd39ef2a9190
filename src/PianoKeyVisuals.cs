/*
 * Draws a wavy beam with a LineRenderer along the object's right axis, eased toward MaxDistance
 * and cut short where a circle cast hits. On a hit, the end particle system moves to the hit point
 * and emits; otherwise it emits nothing. Each frame the points form a sine wave tapered at both
 * ends, and the texture scrolls.
 */
using UnityEngine;

public class PianoKeyVisuals : MonoBehaviour {
	Vector3[] points;
	Material mat;

	public int Resolution;
	public float Octaves;
	public float Extents;
	public float Distance;
	public float MaxDistance;
	public Transform endPs;
	public ParticleSystem.EmissionModule psEm;

	public float psEmissionRate = 10.0f;
	LineRenderer lr;

	public float ScrollSpeed;
	public float OscillateSpeed;

	// Use this for initialization
	void Start () {
		psEm = endPs.GetComponent<ParticleSystem>().emission;
	}

	void OnEnable() {
		points = new Vector3[Resolution];
		lr = GetComponent<LineRenderer>();
		mat = GetComponent<Renderer>().sharedMaterial;
		lr.positionCount = Resolution;
		for(int i = 0; i < Resolution; ++i) {
			points[i] = new Vector3(Distance * i / (Resolution), 0.0f, 0.0f);
		}
		Distance = 0;
	}

	// Update is called once per frame
	void Update () {
		// Sets the phase step so the span from the first to the last point covers one full cycle
		// per octave.
		float freq = (Mathf.PI * 2.0f) / (Resolution - 1);

		Distance = Mathf.Lerp(Distance, MaxDistance, Time.deltaTime * 10.0f);
		RaycastHit2D cast = Physics2D.CircleCast(transform.position, 0.2f, transform.right, Distance);
		if (cast.collider != null)
		{
			Distance = Vector2.Distance(transform.position, cast.point) + 0.5f;
			psEm.rateOverTime = psEmissionRate;
			endPs.position = cast.point;
		}
		else
		{
			psEm.rateOverTime = 0;
		}

		for (int i = 0; i < points.Length; ++i) {
			float pos = ((float)i / (Resolution - 1) - 0.5f);
			// Tent weight that pins both ends to the axis: with Resolution 5 the weights are 0,
			// 0.5, 1, 0.5, 0.
			float f = Mathf.Clamp01(1.0f - Mathf.Abs(pos * 2));
			Vector3 point = points[i];
			point.x = (pos + 0.5f) * Distance;
			point.y = Mathf.Sin(Time.time * OscillateSpeed + freq * Octaves * i) * f * Extents;
			points[i] = point;
		}

		lr.SetPositions(points);
		mat.SetTextureOffset("_MainTex", new Vector2(ScrollSpeed * Time.time, 0));
	}
}
