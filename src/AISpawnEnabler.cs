/*
 * Keeps a pool of hidden AI player objects and reconfigures them whenever the number of open AI
 * slots changes. OnEnable builds the pool once; Update counts human players each frame and
 * recolours and activates the pool only when that slot count differs from the last one.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Unity.Entities;

public class AISpawnEnabler : MonoBehaviour
{
	public List<GameObject> spawners;
	public List<AIDisposition> AIDispsitions;
	int count;
	int prevCount;
	public int maxAI;
	void OnEnable()
	{
		for (var i = 0; i < maxAI; i++) {
			var go = new GameObject ();
			var player = go.AddComponent<LocalPlayerDataComponent> ();
			// Clamping to at most -1 keeps every pooled controller id negative, so Update never
			// counts these objects as humans.
			player.ControllerId = Mathf.Min ((int)AIDispsitions.ElementAtOrDefault (i), -1);
			spawners.Add(go);
			go.AddComponent<GameObjectEntity> ();
			go.SetActive (false);
		}
	}

	// Update is called once per frame
	void Update()
	{
		if (CRBootstrap.Settings == null || CRBootstrap.Settings.gameOver) {
			return;
		}
		var players = FindObjectsOfType<LocalPlayerDataComponent> ();
		int playerCount = 0;
		foreach (var player in players) {
			if (player.ControllerId >= 0 && player.isPlaying) {
				playerCount++;
			}
		}
		// Example: AIPlayerCount 4 with 1 human gives 3; spawners 0 to 3 are activated and spawner
		// 0 is then flagged ShouldRemove.
		count = Mathf.Min (spawners.Count, CRBootstrap.Settings.AIPlayerCount - playerCount);
		if (count != prevCount) {
			prevCount = count;
			for (var i = 0; i < spawners.Count; i++) {
				var player = spawners [i].GetComponent<LocalPlayerDataComponent> ();
				spawners [i].SetActive (i < CRBootstrap.Settings.AIPlayerCount);
				player.Color = CRBootstrap.Settings.PlayerColors.ElementAtOrDefault (i % 16);

				var outlineColor = i > 4 ? CRBootstrap.Settings.PlayerColors.ElementAtOrDefault ((i + 3) % 16) * 0.5f : Color.black;
				outlineColor.a = 1.0f;
				player.OutlineColor = outlineColor;

				if (i < playerCount) {
					player.ShouldRemove = true;
				}
			}
		}
	}
} 
