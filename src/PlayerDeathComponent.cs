/*
 * Editor wrapper for authoring the PlayerDeath ECS component.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

public class PlayerDeathComponent : ComponentDataWrapper<PlayerDeath> { } 
