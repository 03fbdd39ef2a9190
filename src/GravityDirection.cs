using Unity.Entities;
using Unity.Mathematics;

/// <summary>
/// The way "down" points for this entity.
/// </summary>
[System.Serializable]
public struct GravityDirection : IComponentData
{
	public float2 Value;
}
