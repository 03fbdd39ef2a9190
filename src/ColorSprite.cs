using UnityEngine;

/// <summary>
/// Tints this object's sprite.
/// </summary>
public class ColorSprite : MonoBehaviour
{
	public void SetColor(Color c)
	{
		GetComponent<SpriteRenderer>().color = c;
	}
}
