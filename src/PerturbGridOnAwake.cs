/*
 * When enabled, applies a force along the object's up axis to the shared effects grid at its
 * z-flattened position. If ttl is positive, the object destroys itself after ttl seconds.
 */
using UnityEngine;

public class PerturbGridOnAwake : MonoBehaviour {
	VectorGrid g;
	Collider c;

	[SerializeField]
	public float radius;
	[SerializeField]
	public float force;

	public float ttl;

	void OnEnable () {
		g = CRBootstrap.Settings.fxGrid;
		if(g==null) {
			return;
		}
		Vector3 loc = transform.position;
		loc.z = 0.0f;
		g.AddGridForce(loc, transform.up * force, radius, Color.white, false);
		if(ttl > 0.0f) {
			Destroy(this.gameObject, ttl);
		}
	}

}
