using Unity.Entities;

/// <summary>
/// Tags the level's player spawner.
/// </summary>
[System.Serializable]
public struct PlayerSpawner : IComponentData
{
}
