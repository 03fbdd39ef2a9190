using UnityEngine;

/// <summary>
/// Keeps this transform upright, turned by mix (0 to 1) toward its parent's rotation.
/// </summary>
public class KeepRotation : MonoBehaviour
{
	public float mix;

	void LateUpdate()
	{
		var parentRotation = transform.parent != null ? transform.parent.rotation : Quaternion.identity;
		transform.rotation = Quaternion.Slerp(Quaternion.identity, parentRotation, mix);
	}
}
