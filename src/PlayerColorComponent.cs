/*
 * Editor wrapper for authoring the PlayerColor ECS component.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

public class PlayerColorComponent : ComponentDataWrapper<PlayerColor> { } 
