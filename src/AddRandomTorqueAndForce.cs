/*
 * Gives a Rigidbody2D a random launch velocity up to maxForce long on enable, then applies
 * constant torque every frame.
 */
using UnityEngine;
using Unity.Entities;

public class AddRandomTorqueAndForce : MonoBehaviour {

	public float maxForce;
	public float maxTorque;

	Rigidbody2D rb;

	void OnEnable() {
		rb = GetComponent<Rigidbody2D> ();
		rb.velocity = Random.onUnitSphere * maxForce;
	}

	void Update() {
		rb.AddTorque (maxTorque);
	}
}
