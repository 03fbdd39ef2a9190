using UnityEngine;

/// <summary>
/// Shows the outline colour, alpha included, on this object's SpriteRenderer.
/// </summary>
public class SpriteOutliner : MonoBehaviour
{
	public Color color;
	SpriteRenderer sr;

	void Start()
	{
		sr = GetComponent<SpriteRenderer>();
	}

	void LateUpdate()
	{
		sr.color = color;
	}
}
