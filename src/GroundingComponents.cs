using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;

[System.Serializable]
public struct GroundDistanceData : IComponentData
{
	/// <summary>
	///  How tall an object needs to be to be considered "groundable" 
	///  by this player
	/// </summary>
	public float groundableHeight;
	/// <summary>
	///  Distance from this player to the ground
	/// </summary>
	public float distance;
	/// <summary>
	///  Height of this requested ground object
	/// </summary>
	public float groundHeight;
	
	/// <summary>
	/// This is the surface normal of the ground below, in 2D.
	/// </summary>
	public Vector2 normal;
	/// <summary>
	/// The layer to search for ground on
	/// </summary>
	public LayerMask groundLayer;
}

/// <remarks>
/// If present on an entity, this entity will be forced to remain put on the ground.
/// if not present, this entity will be able to jump.
/// </remarks>
public struct Grounded : IComponentData
{
    /// <summary>
    /// LandedAt and impactSpeed record when the landing happened and how fast it was.
    /// </summary>
    public float LandedAt;
	public float impactSpeed;
	public Vector2 normal;
}
