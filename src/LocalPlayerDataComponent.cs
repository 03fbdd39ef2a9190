using Unity.Entities;
using UnityEngine;

/// <summary>
/// One player slot, human (ControllerId 0 and up) or CPU (negative): its colours, stock and
/// current avatar. PlayerSpawnSystem spawns it at its Position2D.
/// </summary>
[RequireComponent(typeof(Position2DComponent))]
public class LocalPlayerDataComponent : MonoBehaviour
{
	public int ControllerId;
	public bool isPlaying;
	public bool ShouldRemove;
	public bool hasBegunRespawn;
	public Color Color = Color.white;
	public Color OutlineColor = Color.black;
	public Entity Avatar;
	public int remainingLives;
	public float RespawnTTL;
	public PlayableCharacters PlayerCharacter;

	void Awake()
	{
		remainingLives = CRBootstrap.Settings.playerMaxStock;
	}
}
