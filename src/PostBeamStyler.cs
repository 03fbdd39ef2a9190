/*
 * Styles a beam effect. Style stretches the particle emitter shape to the beam length, colours the
 * particles between the given colour and white, and lays a core line centred on the object. Update
 * shrinks the core's end width toward zero and then fades the line to clear.
 */
using UnityEngine;

public class PostBeamStyler : MonoBehaviour {
	public LineRenderer fakeCore;
	public Vector3[] positions;
	private float endWidth;

	public void OnEnable() {
		fakeCore = GetComponentInChildren<LineRenderer>();
		fakeCore.positionCount = 2;
		endWidth = 1.0f;
		positions = new Vector3[2];
	}

	public void Style(float length) {
		// With white, both particle start colours are white.
		Style(length, Color.white);
	}

	public void Style(float length, Color c) {
		var localPS = GetComponent<ParticleSystem>();
		var shapeModule = localPS.shape;
		shapeModule.scale = new Vector3(length, 1.0f, 1.0f);
		var mainModule = localPS.main;
		ParticleSystem.MinMaxGradient grad = new ParticleSystem.MinMaxGradient(c, Color.white);
		grad.mode = ParticleSystemGradientMode.TwoColors;
		positions = new Vector3[4];
		// The core spans from -length/2 to +length/2 along local x, so length 6 runs from -3 to 3.
		positions[0] = Vector3.right * length / -2.0f;
		positions[1] = Vector3.right * length / 2.0f;

		fakeCore.SetPositions(positions);
		fakeCore.startColor = Color.white;
		mainModule.startColor = grad;
	}

	public void Update() {
		endWidth = Mathf.Lerp(endWidth, 0.0f, Time.deltaTime * 20.0f);
		fakeCore.widthCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, endWidth);
		// The colour fade starts only once the eased width is negligible.
		if(endWidth<=Mathf.Epsilon) {
			fakeCore.startColor = Color.Lerp(fakeCore.startColor, Color.clear,Time.deltaTime * 3.0f);
			fakeCore.endColor = Color.Lerp(fakeCore.endColor, Color.clear, Time.deltaTime * 3.0f);
		}
	}
}
