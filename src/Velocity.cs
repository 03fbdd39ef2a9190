using Unity.Entities;
using UnityEngine;

/// <summary>
/// A 2D velocity in units per second, kept as x and y so systems can change one axis.
/// </summary>
[System.Serializable]
public struct Velocity : IComponentData
{
	public float x;
	public float y;

	public Velocity(Vector2 value)
	{
		x = value.x;
		y = value.y;
	}

	public Vector2 Value
	{
		get { return new Vector2(x, y); }
		set
		{
			x = value.x;
			y = value.y;
		}
	}

	public Vector2 asVector2()
	{
		return new Vector2(x, y);
	}
}
