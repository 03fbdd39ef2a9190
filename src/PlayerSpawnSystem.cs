/*
 * Runs the player roster each frame. It removes avatars of players flagged for removal, counts
 * down respawns and spends lives to spawn avatars, and declares a winner when one player is left.
 * OnUpdate first gathers entities into lists and only spawns or destroys after its scan, because
 * those structural changes would disturb the injected arrays. SpawnPlayer instantiates the prefab,
 * picks a start column and adds the drop-in, invincibility, colour and input components. It then
 * stores the new avatar on the player's LocalPlayerDataComponent, the state that OnUpdate reads on
 * later frames.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Entities;
using Unity.Transforms;
using Unity.Mathematics;

using TMPro;
using Rewired;

public class PlayerSpawnSystem : ComponentSystem
{
	struct ActivePlayerList {
		public readonly int Length;
		public EntityArray Entities;
		public ComponentDataArray<Position2D> Positions;
		public ComponentArray<LocalPlayerDataComponent> Players;
	}

	struct SpawnerStruct {
		public readonly int Length;
		public ComponentDataArray<PlayerSpawner> Spawners;
	}

	struct PlayerColorFilter {
		public readonly int Length;
		public ComponentDataArray<PlayerColor> Colors;
	}

	[Inject] ActivePlayerList _players;
	[Inject] SpawnerStruct _spawner;
	[Inject] PlayerColorFilter _colors;
	protected override void OnStartRunning() {
		base.OnStartRunning();
	}

	protected override void OnCreateManager() {
	}

	TextMeshPro roundOverIndicator = null;
	int gameOverFrames = 0;

	protected override void OnUpdate() {
		List<Entity> toSpawn;
		List<Entity> toSpawnWithBoom;
		List<Entity> toDestroy;
		EntityManager em;

		toSpawn = new List<Entity>();
		toSpawnWithBoom = new List<Entity>();
		toDestroy = new List<Entity>();
		em = World.Active.GetOrCreateManager<EntityManager>();

        int playingPlayers = 0;
		int sleepingPlayers = 0;
		LocalPlayerDataComponent lastPlaying = null;

		bool anyGettingRemoved = false;
		for (int i = 0; i < _players.Length; ++i) {
			LocalPlayerDataComponent player = _players.Players[i];
			// A live avatar is destroyed below, and the flag suspends the win check while that
			// happens.
			if (player.ShouldRemove) {
				if(em.Exists(player.Avatar)) {
					anyGettingRemoved = true;
					toDestroy.Add(player.Avatar);
				} else {
					// With the avatar already gone the player is out for good and counts as
					// neither playing nor sleeping.
					player.isPlaying = false;
					player.remainingLives = 0;
					player.ShouldRemove = true;
				}
			} else {
				if (player.remainingLives > 0 || player.hasBegunRespawn) {
					if (!em.Exists(player.Avatar)) {
						// A negative ControllerId is a CPU. A human player only counts down while
						// its Rewired player reports isPlaying.
						if(_players.Players[i].ControllerId < 0 || ReInput.players.GetPlayer(_players.Players[i].ControllerId).isPlaying) {
							player.RespawnTTL -= Time.deltaTime;
							if (!player.hasBegunRespawn) {
								player.hasBegunRespawn = true;
							}
							if (player.RespawnTTL <= 0) {
								Debug.Log("spawning normally " + player.remainingLives);
								// A life is spent at spawn time, so 3 lives give three spawns: 3,
								// then 2, 1, 0.
								player.remainingLives -= 1;
								Debug.Log("spawned normally " + player.remainingLives);
								// isPlaying still holds last frame's value here, so a player who
								// was not yet in play spawns with the join announcement.
								if (player.isPlaying) {
									toSpawn.Add(_players.Entities[i]);
								} else {
									toSpawnWithBoom.Add(_players.Entities[i]);
								}
								player.hasBegunRespawn = false;
							}
							player.isPlaying = true;
							lastPlaying = player;
							playingPlayers += 1;
							// The continue skips the isPlaying recomputation and the count at the
							// end of the loop, which would count this player twice.
							continue;
						}
					}
				}
				player.isPlaying = (player.remainingLives > 0 || player.hasBegunRespawn || em.Exists(player.Avatar)) && (_players.Players[i].ControllerId < 0 || ReInput.players.GetPlayer(_players.Players[i].ControllerId).isPlaying);
				if (player.isPlaying) {
					lastPlaying = player;
				} else {
					// Out of lives and not playing counts as eliminated. A human with lives left
					// but an inactive controller counts as neither playing nor eliminated.
					if (player.remainingLives <= 0) {
						sleepingPlayers += 1;
					}
				}
			}
			if (player.isPlaying) {
				playingPlayers += 1;
			}
		}

		// Winning needs exactly one player in play, at least one eliminated and no removals
		// pending. For example, 1 playing with 2 eliminated wins, but a lone player with nobody
		// eliminated does not.
		if(!anyGettingRemoved && playingPlayers == 1 && sleepingPlayers > 0 && playingPlayers + sleepingPlayers > 1 && lastPlaying != null) {
			gameOverFrames += 1;
			// The condition must hold for two consecutive frames. After that, GameWon is called
			// again on every frame it keeps holding.
			if(gameOverFrames > 1) {
				string winnerName = ColorNamer.GetName(lastPlaying.Color);
				if (lastPlaying.OutlineColor != Color.black) {
					winnerName = winnerName + " and " + ColorNamer.GetName(lastPlaying.OutlineColor);
				}
				winnerName += lastPlaying.ControllerId >= 0 ? " Player" : " CPU";
				CRBootstrap.Settings.GameWon(lastPlaying.Color, winnerName);
			}
		} else {
			gameOverFrames = 0;
		}

		foreach (Entity e in toSpawn) {
			SpawnPlayer(e, false);
		}

		foreach (Entity e in toSpawnWithBoom) {
			SpawnPlayer(e, true);
		}

		foreach (Entity e in toDestroy) {
			// Each avatar is moved far off, its entity is queued for destruction and its
			// GameObject gets Cleanup. The GameObject is then destroyed one fixed timestep later.
			var avatarTransform = em.GetComponentObject<Transform>(e);
			avatarTransform.position = Vector3.one * 100000;
            PostUpdateCommands.DestroyEntity(e);
            avatarTransform.gameObject.SendMessage("Cleanup");
            GameObject.Destroy(avatarTransform.gameObject, Time.fixedDeltaTime);
		}

		// When someone joins after the first second of a level, everyone still in play or with
		// lives is raised to at least playerMaxStock-1 lives. With a max stock of 4, 1 life
		// becomes 3 and 5 stays 5.
		if (toSpawnWithBoom.Count > 0 && Time.timeSinceLevelLoad > 1.0f) {
			for (int i = 0; i < _players.Length; ++i) {
				LocalPlayerDataComponent player = _players.Players[i];
				if (player.isPlaying || player.remainingLives > 0) {
					player.remainingLives = Mathf.Max(player.remainingLives, CRBootstrap.Settings.playerMaxStock-1);
				}
			}
		}
	}

	private void SpawnPlayer(Entity e, bool spawnBoom) {

		GameSettings settings = CRBootstrap.Settings;

		// Get the player prefab
		var prefab = settings.PlayerPrefab;
		EntityManager em = World.Active.GetOrCreateManager<EntityManager>();
		var componentData = em.GetComponentData<Position2D>(e);

		Vector3 startPosition = new Vector3(componentData.Value.x, componentData.Value.y, 0);

		// Up to 30 random x positions in [-11, 11] are tried, looking for one whose spawn point 5
		// units up has no collider within radius 1. If every try fails, the last one is used.
		if (!CRBootstrap.Settings.NonRandomStartPosition) {
			int loopCount = 0;
			bool startSafe = false;
			while (loopCount < 30 && !startSafe) {
				loopCount += 1;
				startPosition.x = UnityEngine.Random.Range(-11.0f, 11.0f);
				var col = Physics2D.OverlapCircle(startPosition + Vector3.up * 5, 1.0f);
				startSafe = col == null;
			}
		}

		var player = GameObject.Instantiate(prefab, startPosition + Vector3.up * 5, Quaternion.identity);
		var data = em.GetComponentObject<LocalPlayerDataComponent>(e);
		var offset = UnityEngine.Random.onUnitSphere;
		var pColor = data.Color;
		var pColorSec = data.OutlineColor;

		var entity = player.GetComponent<GameObjectEntity>().Entity;

		// The spawn effect is parented and tinted on every spawn. Only the join message and the
		// camera focus depend on spawnBoom and on the level being older than one second.
		var boom = GameObject.Instantiate(CRBootstrap.Settings.spawnBoom, Vector3.zero, Quaternion.identity);
		boom.transform.parent = player.transform;
		boom.transform.localPosition = Vector3.forward * 30.0f;
		var cps = boom.GetComponent<ColorParticleSystem>();
		cps.SetColor(pColor);
		if (spawnBoom && Time.timeSinceLevelLoad > 1.0f) {
			var co = GameObject.FindObjectOfType<CameraOperator>();
			string name = ColorNamer.GetName(pColor);
			if (pColorSec != Color.black) {
				name = name + " and " + ColorNamer.GetName(pColorSec);
			}
			CRBootstrap.Settings.PlayerJoined(pColor, name + " Player");
			co.SetTempTarget(player.transform);
		}

		em.AddComponentData(entity, new Position2D() { Value = new float2(startPosition.x, startPosition.y + 5) });
		// The avatar appears 5 units above the chosen point, and endPosition keeps the lower
		// point.
		em.AddComponentData(entity, new AwaitingInput() { TTL = 5.0f, endPosition = new float2(startPosition.x, startPosition.y) });
		em.AddComponentData(entity, new Invincible() { TTL = float.PositiveInfinity });
		em.AddComponentData(entity, new InputDisabled() { TTL = 0.5f });
		em.AddComponentData(entity, new RecentlyJoined() { TTL = 0.5f });

		var nameRef = player.GetComponent<PlayerSignifier>();

		player.transform.up = Vector3.up;

		// Among CPUs, -2 gets AlwaysStaggered at strength 9, which KeepStaggeredSystem then
		// enforces. -3 gets no AIInput, and any other CPU starts with jump held.
		if (data.ControllerId < 0) {
			nameRef.SetName("CPU");
			em.AddComponentData(entity, new PlayerColor { Value = pColor, OutlineValue = pColorSec });
			em.AddComponentData(entity, new AIPlayerComponent());

			if(data.ControllerId == -2) {
				em.AddComponentData(entity, new AlwaysStaggered() { minStrength = 9.0f });
			}
			else if(data.ControllerId == -3) { // Do nothing
			}
			else {
				em.AddComponentData(entity, new AIInput() {
					Value = new PlayerInput() {
						jumpButtonState = new PlayerInput.ButtonState() { state = PlayerInput.ButtonState.State.Held }
					}
				});
			}
		} else {
			em.AddComponentData(entity, new PlayerColor { Value = data.Color, OutlineValue= pColorSec });
			// If the character's animation library fails to load from Resources, the prefab's own
			// library stays.
			var library = Resources.Load(LibraryNameFor(data.PlayerCharacter), typeof(tk2dSpriteAnimation)) as tk2dSpriteAnimation;
			if (library != null) {
				var animator = player.GetComponentInChildren<tk2dSpriteAnimator>();
				animator.Library = library;
			}
			nameRef.SetName("P" + (data.ControllerId + 1));
			em.AddComponentData(entity, new LocalPlayerInput() { controllerId = data.ControllerId });
		}
		// OnUpdate's Exists checks use this entity on later frames to know the avatar is alive.
		data.Avatar = entity;
		data.RespawnTTL = 0;
	}

	/// <summary>
	/// Returns CharacterAnimations for BasicGuy, FingerGunGirl and any value not listed.
	/// </summary>
	private string LibraryNameFor(PlayableCharacters character) {
		string name = "CharacterAnimations";
		switch(character) {
			case PlayableCharacters.BasicGuy:
				break;
			case PlayableCharacters.PianoMan:
				name = "StickAnimations";
				break;
			case PlayableCharacters.ArmDude:
                name = "Sanic";
                break;
			case PlayableCharacters.FingerGunGirl:
				break;
		}
		return name;
	}
}
