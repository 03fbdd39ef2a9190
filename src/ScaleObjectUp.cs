/*
 * Each time the object is enabled, it grows from scaleFrom to scaleTo over timeToScale seconds
 * along the ScaleRate curve, then collapses to zero scale.
 */
using Unity.Mathematics;
using UnityEngine;

public class ScaleObjectUp : MonoBehaviour
{
	public float scaleFrom;
	public float scaleTo;
	public float timeToScale;

	public AnimationCurve ScaleRate;

	float t;

	// Use this for initialization
	void OnEnable ()
	{
		t = 0f;
		transform.localScale = Vector3.one * scaleFrom;
	}
	
	// Update is called once per frame
	void Update ()
	{
		var mult = ScaleRate.Evaluate (t / timeToScale);
		transform.localScale = Vector3.one * math.lerp (scaleFrom, scaleTo, mult);

		t += Time.deltaTime;

		if (t > timeToScale) {
			// Zero scale holds on every later frame until OnEnable resets t.
			transform.localScale = Vector3.zero;
		}
	} 
}
