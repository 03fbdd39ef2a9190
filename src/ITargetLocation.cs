using UnityEngine;
using Unity.Entities;

public struct ITargetLocation : IComponentData
{
	public Vector3 position;
	public Vector3 offset;
	public Vector3 baseOffset;
}
