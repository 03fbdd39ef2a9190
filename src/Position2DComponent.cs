/*
 * Editor wrapper for authoring the Position2D ECS component.
 */
using System;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

[Serializable]
public class Position2DComponent : ComponentDataWrapper<Position2D> { } 
