/*
 * Each frame, also in edit mode, sets this camera's field of view to match the main camera's
 * orthographic size at depth zDepth.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AdjustFOV : MonoBehaviour {

	Camera c;
	Camera c_m;
	public float zDepth;
	// Use this for initialization
	void Start () {
		c = GetComponent<Camera>();
		c_m = Camera.main;
	}

	// Update is called once per frame
	void Update () {
		c.fieldOfView = GetFieldOfView (c_m.orthographicSize, zDepth);
	}

	public float GetFieldOfView(float orthoSize, float distanceFromOrigin)
	{
		var width = orthoSize;
		var a = Mathf.Abs(distanceFromOrigin);
		// Twice atan(orthoSize / depth): size 5 at depth 5 gives 90 degrees.
		var r = Mathf.Atan(width / a ) * Mathf.Rad2Deg * 2.0f;
		return r;
	}
}
