using UnityEngine;

/// <summary>
/// SetTempTarget makes the camera ease toward a target for a moment, then back to where it
/// started; its z never changes.
/// </summary>
public class CameraOperator : MonoBehaviour
{
	public float tempTargetTime = 1.5f;
	public float easeSpeed = 5f;

	Vector3 home;
	Transform tempTarget;
	float tempTTL;

	void Start()
	{
		home = transform.position;
	}

	public void SetTempTarget(Transform target)
	{
		tempTarget = target;
		tempTTL = tempTargetTime;
	}

	void LateUpdate()
	{
		var goal = home;
		if (tempTTL > 0f && tempTarget != null)
		{
			tempTTL -= Time.deltaTime;
			goal = tempTarget.position;
			goal.z = home.z;
		}
		transform.position = Vector3.Lerp(transform.position, goal, Mathf.Min(1f, Time.deltaTime * easeSpeed));
	}
}
