using Destructible2D;
using UnityEngine;

/// <summary>
/// On Start, cuts a hole holeSize wide into the destructible terrain under this object.
/// </summary>
public class MakeHoleInTerrain : MonoBehaviour
{
	public float holeSize;

	void Start()
	{
		foreach (var col in Physics2D.OverlapCircleAll(transform.position, holeSize))
		{
			var destructible = col.GetComponent<D2dDestructible>();
			if (destructible != null)
			{
				destructible.Stamp(transform.position, holeSize);
				return;
			}
		}
	}
}
