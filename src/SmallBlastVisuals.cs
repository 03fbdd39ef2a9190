using UnityEngine;

/// <summary>
/// The fireball's look: tinted like an impact burst, and scaled by size.
/// </summary>
public class SmallBlastVisuals : FireballHitVisuals
{
	public void SetSize(float size)
	{
		transform.localScale = Vector3.one * size;
	}
}
