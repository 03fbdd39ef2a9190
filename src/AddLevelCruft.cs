/*
 * Populates a level with shared objects exactly once: misc prefabs, a settings prefab when none
 * exists, player and AI spawners, optional audio, then maxPlayers player objects spread along x.
 * Awake and OnEnable both call Initialize, and the initialized flag turns the second call into a
 * no-op.
 */
using UnityEngine;
using Unity.Entities;

/**
 * 
 * Adds some misc objects to just about any level
 * 
 */
public class AddLevelCruft : MonoBehaviour
{
	public GameObject uiPrefab;
	public GameObject gameSettingsPrefab;
	public GameObject playerSpawnerPrefab;
	public GameObject aiSpawnerPrefab;
	public GameObject audioPrefab;

	public GameObject[] misc;
	public int maxPlayers;

	bool initialized = false;
	void Awake()
	{
		Initialize();
	}

	void OnEnable()
	{
		Initialize();
	}

	void Initialize() {
		if (initialized)
		{
			return;
		}
		initialized = true;

		foreach (var go in misc) {
			Instantiate (go);
		}

		if (CRBootstrap.Settings == null) {
			Instantiate (gameSettingsPrefab);
		}
		Instantiate (playerSpawnerPrefab);
		Instantiate (aiSpawnerPrefab);
		if (audioPrefab != null) {
			Instantiate (audioPrefab);
		}

		for (var i = 0; i < maxPlayers; i++) {

			var go = new GameObject ();
			var player = go.AddComponent<LocalPlayerDataComponent> ();
			var t = go.transform;
			var pos = t.position;
			// Offset runs from -0.5 to just under 0.5; with maxPlayers 4, x comes out as -3.5,
			// -1.75, 0 and 1.75.
			var offset = i / ((float)maxPlayers) - 0.5f;
			pos.x = offset * 7.0f;
			t.position = pos;
			go.GetComponent<Position2DComponent> ().Value = new Position2D { Value = (Vector2)pos };
			player.ControllerId = i;
			go.AddComponent<GameObjectEntity> ();
		}
	}

	void Update()
	{
	}
		
}
