/*
 * Holds one level's prefabs, masks, tuning and sounds, and exposes them by storing itself in
 * CRBootstrap.Settings during Awake, which also passes 8 to GroundHitSpawnSystem.InitPool; code
 * that reads CRBootstrap.Settings before that Awake sees whatever was stored earlier. Every sound
 * goes through Play, which sets the one shared AudioSource's pitch and then fires a one-shot clip.
 * The setters store menu choices into the tuning fields, and the pause and level methods change
 * Time.timeScale and the active scene. GameWon and PlayerJoined pass a colour and name to the
 * scene's WinnerIndicator, if one exists.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

/// <summary>
/// One per level: the prefabs, colours, layers and tuning the game reads through
/// CRBootstrap.Settings, plus its sounds, volume, pause and level changes.
/// </summary>
public class GameSettings : MonoBehaviour
{
	[Header("Prefabs")]
	public GameObject BigLandingPrefab;
	public GameObject SmallBlastPrefab;
	public GameObject BlastPrefab;
	public GameObject postBeam;
	public GameObject BlastBattlePrefab;
	public GameObject GroundHitPrefab;
	public GameObject PlayerHitPrefab;
	public GameObject PlayerBurningPrefab;
	public GameObject PlayerOtherHitPrefab;
	public GameObject PlayerDeathPrefab;
	public GameObject FireballHitPrefab;
	public GameObject EyeGuyDeath;
	public GameObject PlayerPrefab;
	public GameObject spawnBoom;

	[Header("Players")]
	public Color[] PlayerColors = new Color[16];
	public LayerMask playerMask;
	public LayerMask groundMask;
	public LayerMask enemyMask;

	[Header("Tuning")]
	public float AbilityStaminaUsageRate = 1f;
	public int InputBufferAmount = 4;
	public int AIPlayerCount;
	public float AIDifficulty = 0.5f;
	/// <summary>
	/// Read by LocalPlayerDataComponent.Awake, so a change affects only slots created afterwards.
	/// </summary>
	public int playerMaxStock = 3;
	public bool NonRandomStartPosition;
	public float ScreenShakeAmount = 1f;
	public bool gameOver;

	[Header("Sound")]
	public AudioMixer masterMixer;
	public AudioSource audioSource;
	public AudioClip hitSound;
	public AudioClip fireballSound;
	public AudioClip bonkSound;
	public AudioClip punchSound;
	public AudioClip dashSound;
	public AudioClip launchSound;

	[Header("Scene")]
	public VectorGrid fxGrid;
	public CanvasGroupController pauseMenu;

	public event System.Action OnStartGame;

	void Awake()
	{
		// A second GameSettings replaces the first in this static field.
		CRBootstrap.Settings = this;
		GroundHitSpawnSystem.InitPool(8);
	}

	/// <summary>
	/// A sound's value raises its pitch: 0 plays at 1, 200 and up at 2, -100 and below at 0.5.
	/// </summary>
	static float PitchFor(float value)
	{
		// For example, a value of 50 gives 1 + 50 / 200 = 1.25.
		return Mathf.Clamp(1f + value / 200f, 0.5f, 2f);
	}

	void Play(AudioClip clip, float pitch)
	{
		// One source plays every sound, so this pitch is set on the source, not on the clip.
		audioSource.pitch = pitch;
		audioSource.PlayOneShot(clip);
	}

	public void PlayHitSound(float value) { Play(hitSound, PitchFor(value)); }
	public void PlayFireballSound(float value) { Play(fireballSound, PitchFor(value)); }
	public void PlayBonkSound() { Play(bonkSound, 1f); }
	public void PlayBonkSound(float value) { Play(bonkSound, PitchFor(value)); }
	public void PlayPunchSound() { Play(punchSound, 1f); }
	public void PlayDashSound(float value) { Play(dashSound, PitchFor(value)); }
	public void PlayLaunchSound(float value) { Play(launchSound, PitchFor(value)); }
	public void PlayAudioClip(AudioClip clip) { Play(clip, 1f); }

	public void SetVolume(float decibels)
	{
		// Writes the mixer's exposed "MasterVol" parameter, in decibels.
		masterMixer.SetFloat("MasterVol", decibels);
	}

	public void SetScreenShake(float amount)
	{
		ScreenShakeAmount = amount;
	}

	public void SetAIDifficulty(float difficulty)
	{
		AIDifficulty = difficulty;
	}

	public void SetAIPlayerCount(int count)
	{
		AIPlayerCount = count;
	}

	public void SetPlayerMaxStock(float stock)
	{
		// Mathf.RoundToInt sends a halfway value to the even integer: 2.5 gives 2, and 3.5 gives
		// 4.
		playerMaxStock = Mathf.RoundToInt(stock);
	}

	public void PauseGame()
	{
		// Holds the new state: a running game (timeScale above 0) pauses and shows the menu, and a
		// paused one resumes at 1 and hides it.
		bool paused = Time.timeScale > 0f;
		Time.timeScale = paused ? 0f : 1f;
		pauseMenu.SetIsActive(paused);
	}

	public void LoadLevel(int index)
	{
		// Restored first, so a level loaded from the pause menu does not start frozen.
		Time.timeScale = 1f;
		SceneManager.LoadScene(index);
	}

	public void ResetLevel()
	{
		// Reloads the active scene by its build index.
		LoadLevel(SceneManager.GetActiveScene().buildIndex);
	}

	public void MainMenu()
	{
		LoadLevel(0);
	}

	public void GameWon(Color color, string name)
	{
		// Set even when the scene has no WinnerIndicator.
		gameOver = true;
		var winnerIndicator = FindObjectOfType<WinnerIndicator>();
		if (winnerIndicator != null)
		{
			winnerIndicator.SetTextAndDisplay(color, name);
		}
	}

	/// <summary>
	/// The banner is reset first and shown with "JOINS", so no win burst plays.
	/// </summary>
	public void PlayerJoined(Color color, string name)
	{
		var winnerIndicator = FindObjectOfType<WinnerIndicator>();
		if (winnerIndicator != null)
		{
			winnerIndicator.Reset();
			winnerIndicator.SetTextAndDisplay(color, name, "JOINS");
		}
	}
}
