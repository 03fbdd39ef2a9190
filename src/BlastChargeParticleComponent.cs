using UnityEngine;
using Unity.Entities;

[System.Serializable]
public class BlastChargeParticleComponent : MonoBehaviour
{
	public ParticleSystem.EmissionModule psEm;
	public ParticleSystem ps;
	public Vector3 pos;
	Transform psTransform;
	// Use this for initialization
	protected void OnEnable () {
		// The emission module is a handle to ps, so ps must be set before the component is
		// enabled.
		psEm = ps.emission;
		psTransform = ps.transform;
	}

	// Update is called once per frame
	void Update () {
		// Set every frame so a pos written by other code moves the particles right away.
		psTransform.localPosition = pos;
	}
}
