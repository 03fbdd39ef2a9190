/*
 * Player fill and outline colors, plus a separate outline alpha value.
 */
using Unity.Entities;
using UnityEngine;

[System.Serializable]
public struct PlayerColor : IComponentData
{
	public Color Value;
	public Color OutlineValue;
}

public struct PlayerOutlineColor : IComponentData
{
	public float alpha;
}
