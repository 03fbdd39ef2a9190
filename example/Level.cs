/*
 * Builds one level's objects in code: a GameSettings prefab that holds the fighter and effect
 * prefabs, a level prefab that carries those settings and the spawner prefabs, a banner prefab,
 * and Build, which lays out the scene from them. The three layer constants are shared state: they
 * tag objects (Ground) and, shifted into bit masks, feed the settings' masks and the fighter's
 * ground check. Set lets the builders fill private serialized fields through reflection.
 * SettingsPrefab runs only when LevelPrefab gets no settings, and Build creates the ground and
 * banner before it instantiates the level.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Destructible2D;
using TMPro;
using Unity.Entities;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// The host's part of one level: what its scene and prefabs would hold, built in code with blank
/// placeholder art. Prefabs are assets (no messages until instantiated); scene objects are
/// instantiated from them, as a scene load does.
/// </summary>
public static class Level
{
	/// <summary>
	/// Used both as layer indices and as mask bits: GroundLayer 8 becomes the mask 1 &lt;&lt; 8 =
	/// 256.
	/// </summary>
	public const int GroundLayer = 8;
	public const int EnemyLayer = 9;
	public const int ShieldLayer = 10;

	// The project's user layers, as its Tags and Layers settings name them.
	static Level()
	{
		LayerMask.layerNames[GroundLayer] = "Ground";
		LayerMask.layerNames[EnemyLayer] = "Enemy";
		LayerMask.layerNames[ShieldLayer] = "Shield";
	}

	/// <summary>
	/// Each name becomes one clip of the avatar's animation library, built by Library.
	/// </summary>
	public static readonly string[] Clips = {
		"GroundIdle", "Run", "Turn", "Land", "Blocking", "GroundExhausted", "HitStunned", "Throwing",
		"GroundStagger", "Staggered", "Charge", "Teching", "PreBlastCharge", "BlastCharge", "PreJump",
		"Blast", "BlastDeflecting", "Fireball"
	};

	/// <summary>A private serialized field, set as the editor would.</summary>
	public static T Set<T>(T target, string field, object value)
	{
		// Looks the field up on the runtime type of target, so a private field declared only on a
		// base class is not found; a wrong name makes GetField return null and SetValue then
		// throws. Returning target lets callers wrap AddComponent directly.
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
		return target;
	}

	/// <summary>
	/// Every prefab object here comes from Engine.Prefab; a parent makes it a child of that
	/// transform.
	/// </summary>
	static GameObject Asset(string name, Transform parent = null) => Engine.Prefab(name, parent);

	/// <summary>
	/// Returns the stored value, not the wrapper component.
	/// </summary>
	static T Wrapper<T>(GameObject go, T value) where T : struct, IComponentData
	{
		go.AddComponent<ComponentDataWrapper<T>>().Value = value;
		return value;
	}

	/// <summary>
	/// Returns the system, so callers can store it straight into a component field.
	/// </summary>
	static ParticleSystem Particles(Transform parent, string name) => Asset(name, parent).AddComponent<ParticleSystem>();

	/// <summary>The 16 player colours: the first 16 names of the names resource.</summary>
	public static Color[] PlayerColors()
	{
		// Read as a plain file under the application's base directory, not through Unity's
		// Resources; a missing file makes ReadAllLines throw.
		var lines = File.ReadAllLines(Path.Combine(System.AppContext.BaseDirectory, "Resources", "names.txt"));
		// Each line's first six characters are parsed as a hex RGB colour. With fewer than 16
		// lines the array is shorter, and a line under six characters makes Substring throw. The
		// parse result is ignored, so a line that fails to parse still adds an entry.
		return lines.Take(16).Select(l => { ColorUtility.TryParseHtmlString("#" + l.Substring(0, 6), out var c); return c; }).ToArray();
	}

	public static tk2dSpriteAnimation Library(GameObject go, params string[] clips)
	{
		var library = go.AddComponent<tk2dSpriteAnimation>();
		// Every clip gets two empty frames at 16 fps, so one pass through a clip spans 2 / 16 =
		// 0.125 s.
		library.clips = clips.Select(n => new tk2dSpriteAnimationClip { name = n, fps = 16, frames = new[] { new tk2dSpriteAnimationFrame(), new tk2dSpriteAnimationFrame() } }).ToArray();
		return library;
	}

	/// <summary>The fighter: body, collider, avatar with its animator, the wrappers and components the systems filter on.</summary>
	public static GameObject FighterPrefab()
	{
		// The root holds the body, collider and data wrappers; the visuals hang on child objects,
		// and root components keep references to them.
		var go = Asset("Fighter");
		go.AddComponent<Rigidbody2D>();
		go.AddComponent<CapsuleCollider2D>().size = new Vector2(0.5f, 1f);
		Wrapper(go, new Position2D());
		Wrapper(go, new Velocity());
		Wrapper(go, new Stamina { currentStamina = 100, maxStamina = 100 });
		// Down along -y.
		Wrapper(go, new GravityDirection { Value = new Unity.Mathematics.float2(0, -1) });
		// Ground checks use only the ground layer's bit: 1 << 8 = 256.
		go.AddComponent<GroundDistance>().Value = new GroundDistanceData { groundableHeight = 0.6f, distance = -1, groundLayer = 1 << GroundLayer };
		go.AddComponent<PlayerInputComponent>();
		go.AddComponent<InputBuffer>();
		go.AddComponent<ContactGatherer>();

		var avatar = Asset("Avatar", go.transform);
		avatar.AddComponent<tk2dSprite>();
		var animator = avatar.AddComponent<tk2dSpriteAnimator>();
		// The library sits on the avatar itself, beside its sprite and animator.
		animator.Library = Library(avatar, Clips);
		// These root components point at the avatar's animator and transform, so systems that work
		// on the root entity can reach the child.
		go.AddComponent<AnimatorComponent>().anim = animator;
		go.AddComponent<AvatarPositionComponent>().child = avatar.transform;

		go.AddComponent<ChargeParticleComponent>().ps = Particles(go.transform, "Charge");
		go.AddComponent<BlastChargeParticleComponent>().ps = Particles(go.transform, "BlastCharge");
		go.AddComponent<StaggerBustParticleComponent>().ps = Particles(go.transform, "StaggerBust");
		var outline = Asset("Outline", go.transform);
		outline.AddComponent<SpriteRenderer>();
		go.AddComponent<PlayerOutlineComponent>().outliner = outline.AddComponent<SpriteOutliner>();
		go.AddComponent<PlayerOutlineColorComponent>().Value = new PlayerOutlineColor { alpha = 1 };
		var sphere = Asset("BlockingSphere", go.transform);
		go.AddComponent<BlockingSphereComponent>().sprite = sphere.AddComponent<SpriteRenderer>();

		var combo = Asset("ComboText", go.transform);
		var splash = Asset("Splash", combo.transform);
		splash.AddComponent<SpriteRenderer>();
		splash.AddComponent<ParticleSystem>();
		// ComboCounterComponent's and PlayerSignifier's textMesh fields are private and are filled
		// by reflection. Splash is nested under ComboText, so it moves with the counter.
		Set(go.AddComponent<ComboCounterComponent>(), "textMesh", combo.AddComponent<TextMeshPro>());
		var label = Asset("Name", go.transform);
		Set(go.AddComponent<PlayerSignifier>(), "textMesh", label.AddComponent<TextMeshPro>());

		// GameObjectEntity gives each instantiated fighter an entity through which the systems see
		// its wrappers and components.
		go.AddComponent<GameObjectEntity>();
		return go;
	}

	static GameObject Effect(string name, System.Type visuals = null)
	{
		var go = Asset(name);
		go.AddComponent<SpriteRenderer>();
		// A null type adds nothing; for example, typeof(ColorSprite) adds the tint script beside
		// the sprite.
		if (visuals != null) go.AddComponent(visuals);
		return go;
	}

	/// <summary>A pooled hit effect: its particle system turns it off when it stops, which frees it for the pool.</summary>
	static GameObject Pooled(string name, System.Type visuals = null)
	{
		var go = Effect(name, visuals);
		// The main module is a struct handle whose setters write through to the particle system,
		// so it needs no reassigning.
		var main = go.AddComponent<ParticleSystem>().main;
		main.duration = 0.5f;
		main.loop = false;
		// After one non-looping 0.5 s run, the Disable stop action deactivates the whole
		// GameObject.
		main.stopAction = ParticleSystemStopAction.Disable;
		return go;
	}

	/// <summary>The level's GameSettings with its prefabs, colours, layers, sounds and mixer.</summary>
	public static GameObject SettingsPrefab()
	{
		var go = Asset("GameSettings");
		var s = go.AddComponent<GameSettings>();
		s.audioSource = go.AddComponent<AudioSource>();
		s.masterMixer = new AudioMixer { name = "Master" };
		s.hitSound = new AudioClip { name = "hit" };
		s.fireballSound = new AudioClip { name = "fireball" };
		s.bonkSound = new AudioClip { name = "bonk" };
		s.punchSound = new AudioClip { name = "punch" };
		s.dashSound = new AudioClip { name = "dash" };
		s.launchSound = new AudioClip { name = "launch" };
		s.PlayerColors = PlayerColors();
		// Masks: players are on layer 0 (1), ground 256, enemies 1 << 9 = 512.
		s.playerMask = 1 << 0;
		s.groundMask = 1 << GroundLayer;
		s.enemyMask = 1 << EnemyLayer;
		// LocalPlayerDataComponent.Awake copies this into remainingLives, so each slot starts with
		// one life instead of the field's default of 3.
		s.playerMaxStock = 1;

		// Each SettingsPrefab call builds its own fighter prefab.
		s.PlayerPrefab = FighterPrefab();
		s.BigLandingPrefab = Effect("BigLanding");
		// The hit, burning and death effects are pooled; BigLanding, FireballHit and EyeGuyDeath
		// are plain effects without the disabling particle system.
		s.GroundHitPrefab = Pooled("GroundHit");
		s.PlayerHitPrefab = Pooled("PlayerHit", typeof(ColorSprite));
		s.PlayerBurningPrefab = Pooled("PlayerBurning");
		s.PlayerOtherHitPrefab = Pooled("PlayerOtherHit");
		s.PlayerDeathPrefab = Pooled("PlayerDeath");
		s.FireballHitPrefab = Effect("FireballHit", typeof(FireballHitVisuals));
		s.EyeGuyDeath = Effect("EyeGuyDeath");

		var small = Effect("SmallBlast", typeof(SmallBlastVisuals));
		// Gravity scale 0 keeps the small blast's body from falling.
		small.AddComponent<Rigidbody2D>().gravityScale = 0;
		small.AddComponent<GameObjectEntity>();
		s.SmallBlastPrefab = small;

		var blast = Effect("Blast", typeof(BlastVisuals));
		blast.AddComponent<GameObjectEntity>();
		s.BlastPrefab = blast;

		var post = Asset("PostBeam");
		post.AddComponent<ParticleSystem>();
		post.AddComponent<PostBeamStyler>();
		Asset("Core", post.transform).AddComponent<LineRenderer>();
		s.postBeam = post;

		var battle = Asset("BlastBattle");
		// psCenter and psBack are private fields of BattleBlast, filled by reflection from two
		// named particle children.
		Set(battle.AddComponent<BattleBlast>(), "psCenter", Particles(battle.transform, "Center"));
		Set(battle.GetComponent<BattleBlast>(), "psBack", Particles(battle.transform, "Back"));
		battle.AddComponent<GameObjectEntity>();
		s.BlastBattlePrefab = battle;

		var boom = Asset("SpawnBoom");
		boom.AddComponent<ParticleSystem>();
		boom.AddComponent<ColorParticleSystem>();
		s.spawnBoom = boom;
		return go;
	}

	/// <summary>The level object: AddLevelCruft with its settings, spawner and CPU slots.</summary>
	public static GameObject LevelPrefab(int maxPlayers, GameObject settings = null, int maxAI = 0)
	{
		// A null settings argument builds a fresh SettingsPrefab. The spawner prefabs are made
		// here: misc and the AI lists start empty rather than null, and maxAI defaults to 0.
		var go = Asset("Level");
		var cruft = go.AddComponent<AddLevelCruft>();
		cruft.maxPlayers = maxPlayers;
		cruft.misc = new GameObject[0];
		cruft.gameSettingsPrefab = settings ?? SettingsPrefab();
		cruft.playerSpawnerPrefab = Asset("PlayerSpawner");
		cruft.playerSpawnerPrefab.AddComponent<PlayerSpawnerComponent>();
		cruft.playerSpawnerPrefab.AddComponent<GameObjectEntity>();
		cruft.aiSpawnerPrefab = Asset("AISpawner");
		var ai = cruft.aiSpawnerPrefab.AddComponent<AISpawnEnabler>();
		ai.spawners = new System.Collections.Generic.List<GameObject>();
		ai.AIDispsitions = new System.Collections.Generic.List<AIDisposition>();
		ai.maxAI = maxAI;
		return go;
	}

	/// <summary>The win and join banner: two texts and a burst.</summary>
	public static GameObject WinnerIndicatorPrefab()
	{
		var go = Asset("WinnerIndicator");
		var name = Asset("Name", go.transform);
		var wins = Asset("Wins", go.transform);
		var indicator = go.AddComponent<WinnerIndicator>();
		// The banner's private text and transform fields are filled by reflection from its two
		// children.
		Set(indicator, "name_g", name.AddComponent<TextMeshProUGUI>());
		Set(indicator, "win_g", wins.AddComponent<TextMeshProUGUI>());
		Set(indicator, "t_name", name.transform);
		Set(indicator, "t_wins", wins.transform);
		// Turned off so the burst does not fire as soon as the banner is instantiated.
		Particles(go.transform, "Burst").playOnAwake = false;
		return go;
	}

	/// <summary>A wide ground box on the ground layer, its top at y = 0, from x = -12 to 12.</summary>
	public static GameObject Ground()
	{
		// A scene object made with new GameObject rather than Asset. Its 24 × 1 box is centred at
		// y = -0.5, and D2dDestructible lets MakeHoleInTerrain stamp holes into it.
		var go = new GameObject("Ground") { layer = GroundLayer };
		go.transform.position = new Vector3(0, -0.5f, 0);
		go.AddComponent<BoxCollider2D>().size = new Vector2(24, 1);
		go.AddComponent<D2dDestructible>();
		return go;
	}

	/// <summary>Builds the scene: camera, ground, colour namer, banner and the level object.</summary>
	public static void Build(int maxPlayers, GameObject settings = null)
	{
		var camera = new GameObject("Main Camera");
		// CameraOperator records this position as home in its Start, and eases back to it after
		// each temporary target.
		camera.transform.position = new Vector3(0, 0, -10);
		camera.AddComponent<Camera>();
		camera.AddComponent<CameraOperator>();
		Ground();
		new GameObject("ColorNamer").AddComponent<ColorNamer>();
		// The banner is instantiated before the level, so it is already in the scene when the
		// level's objects arrive.
		Object.Instantiate(WinnerIndicatorPrefab());
		Object.Instantiate(LevelPrefab(maxPlayers, settings));
	}
}
