using Unity.Entities;

/// <summary>
/// Tags a player that ColorPlayerSystem has already coloured.
/// </summary>
public struct PlayerColored : IComponentData
{
}
