/*
 * Editor wrapper for authoring the PlayerSpawner ECS component.
 */
using UnityEngine;
using Unity.Entities;

public class PlayerSpawnerComponent : ComponentDataWrapper<PlayerSpawner> { }
