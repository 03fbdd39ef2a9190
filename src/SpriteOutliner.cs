using UnityEngine;

/// <summary>
/// Shows the outline colour, alpha included, on this object's SpriteRenderer.
/// </summary>
public class SpriteOutliner : MonoBehaviour
{
	public Color color;
	SpriteRenderer sr;

	void LateUpdate()
	{
		if (sr == null)
		{
			sr = GetComponent<SpriteRenderer>();
		}
		if (sr != null)
		{
			sr.color = color;
		}
	}
}
