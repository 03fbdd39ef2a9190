using UnityEngine;

/// <summary>
/// A charging beam: keeps its colour, and each frame measures how far the beam reaches along its
/// up axis, as a share of 30 units (1 when nothing is in the way).
/// </summary>
public class BlastVisuals : MonoBehaviour
{
	public Color color;
	public float dist = 1f;

	public void SetColor(Color c)
	{
		color = c;
	}

	void Update()
	{
		var hit = Physics2D.Raycast(transform.position, transform.up, 30f);
		dist = hit.collider != null ? hit.distance / 30f : 1f;
	}
}
