using UnityEngine;

/// <summary>
/// The shield sprite shown while blocking, tinted by ColorPlayerSystem.
/// </summary>
public class BlockingSphereComponent : MonoBehaviour
{
	public SpriteRenderer sprite;
}
