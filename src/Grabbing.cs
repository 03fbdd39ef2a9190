/*
 * Grab state with a time-to-live value and the grab direction.
 */
using Unity.Entities;
using UnityEngine;

public struct Grabbing : IComponentData
{
	public float TTL;
    public Vector2 direction;
}
