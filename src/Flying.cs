/*
 * Tags an entity as flying, with a desiredLocation target point.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;

[System.Serializable]
public struct Flying : IComponentData
{
	public Vector2 desiredLocation; }
