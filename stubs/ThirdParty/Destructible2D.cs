// Stand-in for the Destructible2D package: the components as plain switches; a stamp (a hole cut into the sprite) is recorded.
using System.Collections.Generic;
using UnityEngine;

namespace Destructible2D
{
	public class D2dDestructible : MonoBehaviour
	{
		// Every hole cut into this destructible: where (world position) and how wide.
		public List<(Vector2 position, float size)> stamps = new List<(Vector2 position, float size)>();

		public void Stamp(Vector2 position, float size) => stamps.Add((position, size));
	}

	public class D2dDestroyer : MonoBehaviour { }
	public class D2dCollider : MonoBehaviour { }
}
