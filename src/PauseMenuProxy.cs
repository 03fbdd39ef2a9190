/*
 * Bridges UI callbacks to the shared CRBootstrap.Settings object and converts slider values where
 * needed. Update polls each frame until Settings exists, then subscribes StartGame to OnStartGame
 * exactly once. StartGame loads the stored level and unsubscribes again. The setters return early
 * while Settings is null. GetVolume, GetScreenShake and the pause, reset and main-menu actions
 * have no such check and need Settings to exist.
 */
using UnityEngine;
using UnityEngine.UI;

using Unity.Entities;
using Unity.Mathematics;

// Script intended to act as a proxy between the editor onclick functions,
// the gameSettings object, and whatever GUI there is.
public class PauseMenuProxy : MonoBehaviour {
	[SerializeField] private int currentSelectedLevel = 1;
	private bool attachedEvent = false;

	private void Update() {
		if (attachedEvent) { return; }

		if (CRBootstrap.Settings != null) {
			CRBootstrap.Settings.OnStartGame += StartGame;
			attachedEvent = true;
		}
	}

	public float GetVolume() {
		float result;
		CRBootstrap.Settings.masterMixer.GetFloat("MasterVol", out result);
		return result;
	}

	public float GetScreenShake() {
		return CRBootstrap.Settings.ScreenShakeAmount;
	}

	public float GetAICount() {
		if (CRBootstrap.Settings == null) { return 0; }
		return CRBootstrap.Settings.AIPlayerCount;
	}

	public void TogglePause() {
		CRBootstrap.Settings.PauseGame();
	}

	public void ResetLevel() {
		CRBootstrap.Settings.ResetLevel();
	}

	public void SetScreenShake(float amount) {
		if (CRBootstrap.Settings==null) { return; }
		CRBootstrap.Settings.SetScreenShake(amount);

		// Besides storing the amount, creates a HitLocked entity with a 0.1 s TTL and scale 2.5,
		// then plays a bonk sound.
		var em = World.Active.GetOrCreateManager<EntityManager>();
		Entity hitboxEntity = em.CreateEntity(typeof(HitLocked));
		em.SetComponentData<HitLocked>(hitboxEntity, new HitLocked() { TTL = .1f, Scale = 2.5f });

		CRBootstrap.Settings.PlayBonkSound(200f);
	}

	public void SetVolume(float vol) {
		if (CRBootstrap.Settings == null) { return; }

		// Converts a linear slider value to decibels: 1 gives 0 dB, 0.1 gives -20 dB, and 0 gives
		// negative infinity.
		float decibels = 20.0f * math.log10(vol);
		CRBootstrap.Settings.SetVolume(decibels);
		CRBootstrap.Settings.PlayHitSound(decibels);
	}

	public void SetAIDifficluty(float difficulty) {
		if (CRBootstrap.Settings == null) { return; }
		CRBootstrap.Settings.SetAIDifficulty(difficulty);
	}

	public void SetPlayerMaxStock(float maxStock) {
		if (CRBootstrap.Settings == null) { return; }
		// Stored one lower than the slider value, so a slider at 3 stores 2.
		CRBootstrap.Settings.SetPlayerMaxStock(maxStock-1);
	}

	public void SetAICount(float count) {
		if (CRBootstrap.Settings==null) { return; }
		CRBootstrap.Settings.SetAIPlayerCount((int)count);
	}

	public void BackToMain() {
		CRBootstrap.Settings.MainMenu();
	}

	public void StartGame() {
		CRBootstrap.Settings.LoadLevel(currentSelectedLevel);
		if(CRBootstrap.Settings!=null) {
			CRBootstrap.Settings.OnStartGame -= StartGame;
		}
	}

	public void ChangeLevel(int newLevel) {
		// Stored one-based: index 0 selects level 1, index 2 selects level 3.
		currentSelectedLevel = newLevel + 1;
	}

	public void ChangeLevel(float newLevel) {
		// The float is truncated toward zero before the +1 offset, so 1.9 selects level 2.
		ChangeLevel((int)newLevel);
	}

	public void QuitGame() {
		Application.Quit();
	}
}
