using UnityEngine;

/// <summary>
/// An eye enemy's sight: each frame it looks along -EyeBall.forward and, when it is not stunned
/// and its cooldown since the last blast has passed, CanBlast tells whether a player is in that
/// line, with HitPoint where the line meets it.
/// </summary>
public class TargetTracker : MonoBehaviour
{
	public Transform EyeBall;
	public bool isStunned;
	public bool HasTarget;
	public bool CanBlast;
	public bool HasBlasted;
	public Vector3 HitPoint;
	public float cooldown = 2f;

	float sinceBlast = float.PositiveInfinity;

	void Update()
	{
		if (HasBlasted)
		{
			HasBlasted = false;
			sinceBlast = 0f;
		}
		sinceBlast += Time.deltaTime;

		CanBlast = false;
		if (isStunned || sinceBlast < cooldown)
		{
			return;
		}

		var playerMask = (int)CRBootstrap.Settings.playerMask;
		var hit = Physics2D.Raycast(EyeBall.position, -EyeBall.forward, 30f, playerMask | (int)CRBootstrap.Settings.groundMask);
		// Ground in the way blocks the sight line.
		if (hit.collider != null && (playerMask & (1 << hit.collider.gameObject.layer)) != 0)
		{
			CanBlast = true;
			HitPoint = hit.point;
		}
	}
}
