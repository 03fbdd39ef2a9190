/*
 * Caches the trail particle system's emission module at Start as the public psEm.
 */
using UnityEngine;

public class PlayerTrail : MonoBehaviour {
	[SerializeField]
	private ParticleSystem ps;
	public ParticleSystem.EmissionModule psEm;

	protected void Start () {
		psEm = ps.emission;
	}
}
