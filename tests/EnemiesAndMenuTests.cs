/*
 * Exercises the trumpet and eye enemies, the badguy spawner, the pause menu, saved sliders, the
 * asteroid respawner and several visual and physics helpers. Each test builds its objects from
 * prefabs in code, spawns them into the fresh scene and world that GameTest prepares, runs engine
 * frames, and then checks states, ECS component data, recorded sounds and transforms. The builder
 * helpers add the components the game's prefabs would carry before instantiating. Most tests call
 * Settings first, because Trumpet and Fighter read prefabs and sounds from CRBootstrap.Settings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Destructible2D;
using TMPro;
using Unity.Entities;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.SceneUtils;
using Xunit;
using static AimAtPlayer.TrumpetState;

public class EnemiesAndMenuTests : GameTest
{
	/// <summary>
	/// Puts the value in a ComponentDataWrapper on the GameObject, so the entity made later by
	/// GameObjectEntity carries it as component data. Returns the value unchanged.
	/// </summary>
	static T Add<T>(GameObject go, T value) where T : struct, IComponentData
	{
		go.AddComponent<ComponentDataWrapper<T>>().Value = value;
		return value;
	}

	/// <summary>
	/// Base enemy prefab: gravity off, zeroed position and velocity, and full stamina of 100 out of
	/// 100. Tests kill an enemy by putting currentStamina at 0.
	/// </summary>
	static GameObject Enemy(string name)
	{
		var go = Engine.Prefab(name);
		go.AddComponent<Rigidbody2D>().gravityScale = 0;
		Add(go, new Position2D());
		Add(go, new Velocity());
		Add(go, new Stamina { currentStamina = 100, maxStamina = 100 });
		return go;
	}

	static GameObject Spawn(GameObject prefab, float x, float y)
	{
		// GameObjectEntity goes onto the prefab just before instantiating, so the clone's entity
		// is built with every wrapper added before this call.
		prefab.AddComponent<GameObjectEntity>();
		return Object.Instantiate(prefab, new Vector3(x, y, 0), Quaternion.identity);
	}

	/// <summary>
	/// The grounded case passes 0.1, below the 0.6 groundableHeight set on the next line. The
	/// default of -1 is left on trumpets meant to be off the ground.
	/// </summary>
	static AimAtPlayer Trumpet(float x, float y, float groundDistance = -1)
	{
		var go = Enemy("Trumpet");
		Add(go, new GroundDistanceData { distance = groundDistance, groundableHeight = 0.6f });
		go.AddComponent<BoxCollider2D>();
		go.layer = Level.EnemyLayer;
		var avatar = Engine.Prefab("Avatar", go.transform);
		var anim = avatar.AddComponent<tk2dSpriteAnimator>();
		anim.Library = Level.Library(avatar, "TrumpetIdle", "TrumpetPreShoot", "TrumpetShoot", "TrumpetStunned");
		// Marks the second frame of the third clip, TrumpetShoot by the order given to Library, as
		// an event frame. The shooting test expects blasts from the shoot frames and relies on
		// this trigger.
		anim.Library.clips[2].frames[1].triggerEvent = true;
		go.AddComponent<AvatarPositionComponent>().child = avatar.transform;
		var skull = Engine.Prefab("Skull", go.transform);
		skull.AddComponent<KeepRotation>();
		// Level.Set returns the component it was given, so the nested calls fill avatar and anim
		// in one expression and leave aim holding the AimAtPlayer.
		var aim = Level.Set(Level.Set(go.AddComponent<AimAtPlayer>(), "avatar", avatar.AddComponent<tk2dSprite>()), "anim", anim);
		aim.Skull = skull.AddComponent<SpriteRenderer>();
		aim.bullet = CRBootstrap.Settings.SmallBlastPrefab;
		aim.deathPrefab = CRBootstrap.Settings.EyeGuyDeath;
		aim.hornSounds = new[] { new AudioClip { name = "horn" } };
		// Returns the clone's AimAtPlayer, not the prefab's, so tests read the live state.
		return Spawn(go, x, y).GetComponent<AimAtPlayer>();
	}

	/// <summary>
	/// A flying enemy whose TargetTracker turns a child EyeBall transform. Tests read
	/// EyeBall.forward to see which way it faces.
	/// </summary>
	static GameObject Eye(float x, float y)
	{
		var go = Enemy("Eye");
		Add(go, new Flying());
		go.AddComponent<TargetTracker>().EyeBall = Engine.Prefab("EyeBall", go.transform).transform;
		return Spawn(go, x, y);
	}

	[Fact]
	public void TrumpetAimsWindsUpAndShootsFromItsShootFrames()
	{
		var s = Settings();
		Fighter(3);
		var t = Trumpet(0, 3);
		// Records a state only when it differs from the last one recorded, so the assertion checks
		// the order of transitions and not their timing. 200 frames leave room for one full cycle
		// back to Idle.
		var states = new List<AimAtPlayer.TrumpetState> { t.state };
		for (int i = 0; i < 200; i++) {
			Frames(1);
			if (states.Last() != t.state) states.Add(t.state);
		}
		Assert.Equal(new[] { Idle, Aiming, Preshoot, Shooting, Idle }, states.Take(5));
		var shots = Object.FindObjectsOfType<SmallBlastVisuals>();
		Assert.NotEmpty(shots);
		// The blast's PlayerSmallBlast data must name the trumpet's entity as its parent.
		var shot = Em.GetComponentData<PlayerSmallBlast>(E(shots[0].gameObject));
		Assert.Equal(E(t.gameObject), shot.parent);
		// The trumpet is at (0,3) and the fighter at (3,0.5), so the offset to the fighter is
		// (3,-2.5). A dot product above 0.95 between the normalised vectors means the blast heads
		// within about 18 degrees of that line.
		Assert.True(Vector2.Dot(((Vector2)shot.direction).normalized, new Vector2(3, -2.5f).normalized) > 0.95f);
		Assert.Contains(s.audioSource.played, p => p.clip == t.hornSounds[0]);
	}

	[Fact]
	public void TrumpetIgnoresAFighterBeyondTenUnitsButKeepsFacingIt()
	{
		Settings();
		// Eleven units puts the fighter past the trumpet's attack range, so the trumpet must still
		// be Idle after 60 frames while its target keeps updating.
		Fighter(11);
		var t = Trumpet(0, 0.5f);
		Frames(60);
		Assert.Equal(Idle, t.state);
		Assert.Equal(-1, t.target.x, 3);
	}

	[Fact]
	public void HitOrStaggeredTrumpetHangsStunnedUntilHalfASecondAfterTheStagger()
	{
		Settings();
		var ts = new[] { Trumpet(-8, 3), Trumpet(8, 3) };
		Frames(1);
		// A radius-1.5 hit centred at x -9 reaches the trumpet at x -8 but not the one at x 8.
		// That second trumpet is sent into Stunned through a half-second Staggered instead, so
		// both paths into Stunned are covered.
		PlayerAttackSpawnSystem.Attack(new PlayerAttackSpawnData { position = new Vector3(-9, 3, 0), Radius = 1.5f, direction = new Vector2(-1, 0), Damage = 10, originator = Em.CreateEntity() });
		Put(ts[1].gameObject, new Staggered { TTL = 0.5f });
		Frames(1);
		Assert.All(ts, t => Assert.Equal(Stunned, t.state));
		Assert.Equal(new Vector2(6, 0), Data<Velocity>(ts[0].gameObject).Value);
		// After 30 frames in all, both trumpets are still stunned, play TrumpetStunned and are
		// upside down with up.y at -1.
		Frames(29);
		foreach (var t in ts) {
			Assert.Equal(Stunned, t.state);
			Assert.Equal("TrumpetStunned", t.GetComponentInChildren<tk2dSpriteAnimator>().CurrentClip.name);
			Assert.Equal(-1, t.transform.up.y, 3);
		}
		// Thirty more frames pass the half-second mark, and both trumpets return to Idle.
		Frames(30);
		Assert.All(ts, t => Assert.Equal(Idle, t.state));
	}

	[Fact]
	public void SpentTrumpetDiesOnlyOnceGrounded()
	{
		Settings();
		var ground = Level.Ground().GetComponent<D2dDestructible>();
		// 0.1 is under the 0.6 groundable height. The flying trumpet keeps the default distance of
		// -1.
		var grounded = Trumpet(-3, 0.6f, 0.1f);
		var flying = Trumpet(3, 3);
		foreach (var t in new[] { grounded, flying })
			Put(t.gameObject, new Staggered { TTL = float.PositiveInfinity });
		Frames(1);
		foreach (var t in new[] { grounded, flying })
			Put(t.gameObject, new Stamina { currentStamina = 0, maxStamina = 100 });
		// The entity is read before death, because E needs the GameObject's GameObjectEntity
		// component.
		var e = E(grounded.gameObject);
		Frames(2);
		Assert.False(Em.Exists(e));
		// Unity's overloaded == reports a destroyed object as null, while the C# reference still
		// lets the test read the Skull colour.
		Assert.True(grounded == null);
		Assert.Equal(Color.clear, grounded.Skull.color);
		Assert.Contains(Object.FindObjectsOfType<SpriteRenderer>(), x => x.name == "EyeGuyDeath(Clone)");
		Frames(25);
		// Stamps on the ground's D2dDestructible show that the death marked the terrain. The
		// flying trumpet, never grounded, stays alive with its entity.
		Assert.NotEmpty(ground.stamps);
		Assert.True(grounded.gameObject == null);
		Assert.False(flying.isDead);
		Assert.True(Em.Exists(E(flying.gameObject)));
	}

	[Fact]
	public void EyeTurnsToAFighterBlastsItThenDiesWithAScream()
	{
		Settings();
		var fighter = Fighter(0);
		var eye = Eye(3, 0.5f);
		var prefab = Engine.Prefab("Screamer");
		prefab.AddComponent<tk2dSpriteAnimator>().Library = Level.Library(prefab, "Idle", "Scream");
		// The screamer watches only this eye, so its allDead can turn true as soon as this eye
		// dies.
		Level.Set(prefab.AddComponent<ScreamWhenEyeGuyDies>(), "eyes", new[] { eye });
		var screamer = Object.Instantiate(prefab).GetComponent<ScreamWhenEyeGuyDies>();
		Frames(60);
		var hits = Object.FindObjectsOfType<FireballHitVisuals>();
		Assert.Single(hits);
		// Exactly one fireball hit lands between x 0.2 and 0.3, beside the fighter at x 0, and the
		// fighter's stamina has dropped below 100.
		Assert.InRange(hits[0].transform.position.x, 0.2f, 0.3f);
		Assert.True(Data<Stamina>(fighter).currentStamina < 100);

		Put(eye, new Stamina { currentStamina = 0, maxStamina = 100 });
		Frames(3);
		Assert.True(eye == null);
		// The dead eye leaves a hole maker of size 1 at its own x of 3.
		Assert.Contains(Object.FindObjectsOfType<MakeHoleInTerrain>(), h => h.holeSize == 1 && h.transform.position.x == 3);
		Assert.True(screamer.allDead);
		Assert.Equal("Scream", screamer.GetComponent<tk2dSpriteAnimator>().CurrentClip.name);
		Frames(150);
		// After 150 more frames, the screamer has moved down to about y -10.
		Assert.Equal(-10, screamer.transform.position.y, 1);
	}

	[Fact]
	public void EachStaggeredEyeKnocksIntoTheFlyingEyeBesideIt()
	{
		Settings();
		// Two pairs of neighbouring eyes one unit apart. Staggering the first eye of each pair
		// must pass a stagger to its neighbour within two frames.
		var eyes = new[] { Eye(-5, 3), Eye(-4, 3), Eye(5, 3), Eye(6, 3) };
		Put(eyes[0], new Staggered { TTL = 9 });
		Put(eyes[2], new Staggered { TTL = 9 });
		Frames(2);
		Assert.True(Has<Staggered>(eyes[1]) && Has<Staggered>(eyes[3]));
	}

	[Theory]
	[InlineData("wall")]
	[InlineData("staggered")]
	[InlineData("stunned")]
	[InlineData("far")]
	public void EyeHoldsFireWhenWalledOffStaggeredStunnedOrOutOfRange(string why)
	{
		Settings();
		Fighter(0);
		// The "far" case puts the eye at x 31, out of range. Every other case puts it three units
		// from the fighter.
		var eye = Eye(why == "far" ? 31 : 3, 0.5f);
		if (why == "wall") {
			// A ground-layer box at x 1.5 stands halfway between the fighter at x 0 and the eye at
			// x 3.
			var wall = new GameObject("Wall") { layer = Level.GroundLayer };
			wall.transform.position = new Vector3(1.5f, 0.5f, 0);
			wall.AddComponent<BoxCollider2D>();
		}
		if (why == "staggered") Put(eye, new Staggered { TTL = float.PositiveInfinity });
		for (int i = 0; i < 200; i++) {
			// isStunned is written before every frame, so the stunned case holds for the whole 200
			// frames.
			eye.GetComponent<TargetTracker>().isStunned = why == "stunned";
			Frames(1);
		}
		Assert.Empty(Object.FindObjectsOfType<FireballHitVisuals>());
		// an eye in range still turns its back to the fighter
		Assert.Equal(why == "wall" || why == "stunned" ? 1f : 0f, eye.GetComponent<TargetTracker>().EyeBall.forward.x, 1);
	}

	[Fact]
	public void BadguySpawnerSpawnsOneEnemyAFrameNearItsCentreUntilItsAmountRunsOut()
	{
		var prefab = Engine.Prefab("Badguy");
		prefab.AddComponent<EnemyAI>();
		// Both spawners share the centre (5,5). The one with amount 0 must add no enemies.
		var spawner = Spawner(prefab, 2);
		Spawner(prefab, 0);
		Frames(1);
		// One spawn per frame: after one frame only one enemy exists, and the counter has gone
		// from 2 to 1.
		Assert.Single(Object.FindObjectsOfType<EnemyAI>());
		Assert.Equal(1, spawner.amount);
		Frames(3);
		var spawned = Object.FindObjectsOfType<EnemyAI>();
		Assert.Equal(2, spawned.Length);
		// Every spawned enemy lies within one unit of the spawner's centre.
		Assert.All(spawned, t => Assert.InRange(Vector2.Distance(t.transform.position, spawner.center), 0, 1));
		Assert.Equal(0, spawner.amount);
	}

	static BadguySpawner Spawner(GameObject prefab, int amount)
	{
		// Built directly, without instantiating. GameObjectEntity is added last, once amount,
		// center and prefab are set.
		var go = new GameObject("Spawner");
		var spawner = go.AddComponent<BadguySpawner>();
		spawner.amount = amount;
		spawner.center = new Vector2(5, 5);
		spawner.prefab = prefab;
		go.AddComponent<GameObjectEntity>();
		return spawner;
	}

	// raises the settings' OnStartGame, as the start button does
	static void StartGame() =>
		((System.Action)typeof(GameSettings).GetField("OnStartGame", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(CRBootstrap.Settings))?.Invoke();

	[Fact]
	public void PauseMenuSetsVolumeShakeAndMatchOptions()
	{
		var s = Settings();
		var menu = new GameObject("Menu").AddComponent<PauseMenuProxy>();
		// The expected -6.0206 equals 20·log10(0.5). The change also plays the hit sound.
		menu.SetVolume(0.5f);
		Assert.Equal(-6.0206f, menu.GetVolume(), 3);
		Assert.Equal(s.hitSound, s.audioSource.played.Last().clip);
		menu.SetScreenShake(2);
		Assert.Equal(2, menu.GetScreenShake());
		// Setting screen shake plays the bonk sound, recorded with the value 2.
		Assert.Equal((s.bonkSound, 2f), s.audioSource.played.Last());
		// the pulse is the fresh world's first entity
		var pulse = new Entity { Index = 1, Version = 1 };
		// Shake 2 gives the pulse a HitLocked scale of 2.5, and the component is gone after eight
		// frames.
		Assert.Equal(2.5f, Em.GetComponentData<HitLocked>(pulse).Scale);
		Frames(8);
		Assert.False(Em.HasComponent<HitLocked>(pulse));
		// An AI count of 2.9 reads back as 2.
		menu.SetAICount(2.9f);
		menu.SetAIDifficluty(0.8f);
		menu.SetPlayerMaxStock(3);
		Assert.Equal(2, menu.GetAICount());
		Assert.Equal(0.8f, s.AIDifficulty);
		Assert.Equal(2, s.playerMaxStock);
	}

	[Fact]
	public void PauseMenuStartsTheChosenLevelThenResetsAndGoesToTheMainMenu()
	{
		var loads = new List<int>();
		// Scene 2's loader instantiates Settings again, so the menu finds settings after the load.
		Engine.RegisterScene(0, () => loads.Add(0));
		Engine.RegisterScene(2, () => { loads.Add(2); Settings(); });
		Settings();
		var menu = new GameObject("Menu").AddComponent<PauseMenuProxy>();
		Frames(1);
		// ChangeLevel(1.7) leads to scene 2 being loaded once start is raised.
		menu.ChangeLevel(1.7f);
		// Time is frozen first, so the test can see that starting the game sets timeScale back to
		// 1.
		Time.timeScale = 0;
		StartGame();
		Frames(1);
		Assert.Equal(new[] { 2 }, loads);
		Assert.Equal(1, Time.timeScale);
		menu.ResetLevel();
		Frames(1);
		menu.BackToMain();
		Frames(1);
		// ResetLevel loads scene 2 again, and BackToMain loads scene 0.
		Assert.Equal(new[] { 2, 2, 0 }, loads);
	}

	[Fact]
	public void PauseMenuFreezesTimeShowsItsPanelAndQuits()
	{
		var s = Settings();
		var group = new GameObject("PausePanel").AddComponent<CanvasGroup>();
		s.pauseMenu = group.gameObject.AddComponent<CanvasGroupController>();
		var menu = new GameObject("Menu").AddComponent<PauseMenuProxy>();
		Frames(1);
		menu.TogglePause();
		// Time.time is taken after pausing and must not move over the next three frames.
		var t = Time.time;
		Frames(3);
		Assert.Equal(t, Time.time);
		// While paused, the panel is fully shown and takes input.
		Assert.True(group.alpha == 1 && group.blocksRaycasts && group.interactable && group.ignoreParentGroups);
		menu.TogglePause();
		Assert.Equal(1, Time.timeScale);
		Assert.True(group.alpha == 0 && !group.blocksRaycasts && !group.interactable && !group.ignoreParentGroups);
		// After QuitGame, the engine reports a quit request and Time.time is again still at t
		// three frames later.
		menu.QuitGame();
		Frames(3);
		Assert.True(Engine.QuitRequested);
		Assert.Equal(t, Time.time);
	}

	[Fact]
	public void PauseMenuWaitsForSettingsBeforeTakingOptionsOrHookingStart()
	{
		var loads = new List<int>();
		Engine.RegisterScene(1, () => loads.Add(1));
		var menu = new GameObject("Menu").AddComponent<PauseMenuProxy>();
		Frames(1);
		// Every option setter runs before any settings exist, and the AI count still reads 0.
		menu.SetVolume(1);
		menu.SetScreenShake(1);
		menu.SetAICount(1);
		menu.SetAIDifficluty(1);
		menu.SetPlayerMaxStock(1);
		Assert.Equal(0, menu.GetAICount());
		// Settings appear only after the menu's first frame, yet starting the game still loads
		// scene 1 exactly once.
		Settings();
		Frames(1);
		StartGame();
		Frames(1);
		Assert.Equal(new[] { 1 }, loads);
	}

	/// <summary>
	/// Every saved slider uses the same PlayerPrefs key, so a slider made earlier in a test sets
	/// the value of the next one.
	/// </summary>
	static Slider SavedSlider(bool changeOnStart, List<float> heard = null)
	{
		var prefab = Engine.Prefab("Slider");
		var slider = prefab.AddComponent<Slider>();
		if (heard != null) slider.onValueChanged.AddListener(heard.Add);
		var saved = prefab.AddComponent<PlayerPrefsSliderValue>();
		saved.ValueName = "EnemiesAndMenuTests.Volume";
		saved.changeOnStart = changeOnStart;
		return Object.Instantiate(prefab).GetComponent<Slider>();
	}

	[Fact]
	public void SavedSliderGetsItsValueBackAfterARestart()
	{
		SavedSlider(false).GetComponent<PlayerPrefsSliderValue>().SetValue(0.75f);
		// Engine.Reset clears the scene, yet the next slider starts at 0.75, so the value is kept
		// outside the scene.
		Engine.Reset();
		Assert.Equal(0.75f, SavedSlider(false).value);
	}

	[Theory]
	[InlineData(true, 1)]
	[InlineData(false, 0)]
	public void SavedSliderTellsItsListenersOnlyWhenChangeOnStart(bool changeOnStart, int told)
	{
		// Stores 0.5 under the key before the listening slider is made.
		SavedSlider(false).GetComponent<PlayerPrefsSliderValue>().SetValue(0.5f);
		var heard = new List<float>();
		var slider = SavedSlider(changeOnStart, heard);
		// With changeOnStart, the restored value fires onValueChanged once as the slider is made.
		// Without it, the listener hears nothing until the value is set by hand.
		Assert.Equal(told, heard.Count);
		slider.value = 0.25f;
		Assert.Equal(told + 1, heard.Count);
	}

	static AsteroidRespawner Respawner()
	{
		// The prefab asteroid carries a D2dDestroyer. The adoption test shows that an asteroid
		// with its destroyer enabled is not taken over.
		var rock = Engine.Prefab("Asteroid");
		rock.AddComponent<D2dDestructible>();
		rock.AddComponent<D2dDestroyer>();
		rock.AddComponent<D2dCollider>();
		var go = Engine.Prefab("Respawner");
		go.AddComponent<SpriteRenderer>();
		go.AddComponent<AsteroidRespawner>().Prefab = rock;
		return Object.Instantiate(go, new Vector3(2, 6, 0), Quaternion.identity).GetComponent<AsteroidRespawner>();
	}

	[Fact]
	public void AsteroidRespawnerDropsANewAsteroidAndArmsItAfterFourSeconds()
	{
		Settings();
		var r = Respawner();
		var marker = r.GetComponent<SpriteRenderer>();
		Frames(1);
		var rock = r.CurrentAsteroid;
		// The first asteroid drops at the respawner's own position (2,6) with a BigLanding effect.
		// Its collider starts off, and the marker starts clear.
		Assert.Equal(new Vector3(2, 6, 0), rock.transform.position);
		Assert.Contains(Object.FindObjectsOfType<SpriteRenderer>(), x => x.name == "BigLanding(Clone)");
		Assert.False(rock.GetComponent<D2dCollider>().enabled);
		Assert.Equal(Color.clear, marker.color);
		Frames(124);
		// After 125 frames, the marker's alpha is about 0.37 and the collider is still off. After
		// 205 frames, the collider is on and the marker's red channel is 0.75.
		Assert.InRange(marker.color.a, 0.37f, 0.38f);
		Assert.False(rock.GetComponent<D2dCollider>().enabled);
		Frames(80);
		Assert.True(rock.GetComponent<D2dCollider>().enabled);
		Assert.Equal(0.75f, marker.color.r, 3);
		// Destroying the current asteroid makes the respawner drop a different one within two
		// frames.
		Object.Destroy(rock);
		Frames(2);
		Assert.NotNull(r.CurrentAsteroid);
		Assert.NotSame(rock, r.CurrentAsteroid);
	}

	[Theory]
	[InlineData(false, true)]
	[InlineData(true, false)]
	public void AsteroidRespawnerAdoptsAnAsteroidOnlyWhenItsDestroyerIsOff(bool destroyerOn, bool adopted)
	{
		Settings();
		var old = new GameObject("Old");
		old.AddComponent<D2dDestructible>();
		// An enabled destroyer keeps the respawner from adopting this asteroid; a disabled one
		// lets it adopt.
		old.AddComponent<D2dDestroyer>().enabled = destroyerOn;
		old.AddComponent<D2dCollider>();
		var r = Respawner();
		Frames(1);
		Assert.Equal(adopted, r.CurrentAsteroid == old);
	}

	[Fact]
	public void CameraAndBodyHelpersFollowTheirSettings()
	{
		new GameObject("Main Camera").AddComponent<Camera>().orthographicSize = 5;
		var background = new GameObject("Background").AddComponent<Camera>();
		background.gameObject.AddComponent<AdjustFOV>().zDepth = -5;
		var rock = Engine.Prefab("Rock");
		rock.AddComponent<Rigidbody2D>().gravityScale = 0;
		var spin = rock.AddComponent<AddRandomTorqueAndForce>();
		// With force capped at 4, the body's speed must fall between 0.01 and 4. The test also
		// expects an angular velocity of 52.
		spin.maxForce = 4;
		spin.maxTorque = 2;
		var body = Object.Instantiate(rock).GetComponent<Rigidbody2D>();
		var grow = Engine.Prefab("Grow").AddComponent<ScaleObjectUp>();
		grow.scaleFrom = 1;
		grow.scaleTo = 3;
		grow.timeToScale = 1;
		// Linear curve over one second from scale 1 to 3. After 26 frames the scale reads 2,
		// halfway, and 30 frames later it is zero.
		grow.ScaleRate = AnimationCurve.Linear(0, 0, 1, 1);
		var grown = Object.Instantiate(grow.gameObject).transform;
		Assert.Equal(Vector3.one, grown.localScale);
		Frames(26);
		// The background camera, at zDepth -5 with the main camera's orthographic size of 5, must
		// end with a field of view of 90.
		Assert.Equal(90, background.fieldOfView, 3);
		Assert.InRange(body.velocity.magnitude, 0.01f, 4);
		Assert.Equal(52, body.angularVelocity, 3);
		Assert.Equal(2, grown.localScale.x, 3);
		Frames(30);
		Assert.Equal(Vector3.zero, grown.localScale);
	}

	[Fact]
	public void BeamHelpersShapeTheirLinesAndPlayTheirSounds()
	{
		var s = Settings();
		var post = Object.Instantiate(s.postBeam).GetComponent<PostBeamStyler>();
		// A width of 6 stretches the particle shape to x 6 and puts the fake core's two ends at -3
		// and 3, half the width on each side.
		post.Style(6, Color.red);
		Assert.Equal(new Vector3(6, 1, 1), post.GetComponent<ParticleSystem>().shape.scale);
		Assert.Equal(-3, post.fakeCore.GetPosition(0).x);
		Assert.Equal(3, post.fakeCore.GetPosition(1).x);
		Assert.Equal(Color.red, post.GetComponent<ParticleSystem>().main.startColor.colorMin);
		Assert.Equal(ParticleSystemGradientMode.TwoColors, post.GetComponent<ParticleSystem>().main.startColor.mode);

		var key = Engine.Prefab("PianoKey");
		key.AddComponent<LineRenderer>();
		var visuals = key.AddComponent<PianoKeyVisuals>();
		visuals.Resolution = 11;
		visuals.MaxDistance = 10;
		visuals.endPs = Engine.Prefab("End", key.transform).transform;
		visuals.endPs.gameObject.AddComponent<ParticleSystem>();
		var beam = Object.Instantiate(key, new Vector3(0, 3, 0), Quaternion.identity).GetComponent<PianoKeyVisuals>();
		Frames(1);
		Assert.Equal(0.6f, post.fakeCore.widthCurve.Evaluate(1), 3);
		// With no wall yet, the end particles emit nothing.
		Assert.Equal(0, beam.endPs.GetComponent<ParticleSystem>().emission.rateOverTime.constant);
		var wall = new GameObject("Wall");
		// The default one-unit box at x 5 has its near face at x 4.5. The end effect sits there
		// and emits 10, while line point 10, the last of 11, is at x 5.
		wall.transform.position = new Vector3(5, 3, 0);
		wall.AddComponent<BoxCollider2D>();
		Frames(5);
		Assert.Equal(10, beam.endPs.GetComponent<ParticleSystem>().emission.rateOverTime.constant);
		Assert.Equal(new Vector3(4.5f, 3, 0), beam.endPs.position);
		Assert.Equal(5, beam.GetComponent<LineRenderer>().GetPosition(10).x, 3);

		var piano = Engine.Prefab("Piano");
		piano.AddComponent<AudioSource>();
		piano.AddComponent<PianoSoundOnEnable>().audioClips = new[] { new AudioClip(), new AudioClip() };
		var played = Object.Instantiate(piano);
		// Instantiating the active prefab runs OnEnable once, and the disable and re-enable run it
		// again, so two plays are recorded, each of one of the given clips.
		played.SetActive(false);
		played.SetActive(true);
		var clips = played.GetComponent<PianoSoundOnEnable>().audioClips;
		Assert.Equal(2, played.GetComponent<AudioSource>().played.Count);
		Assert.All(played.GetComponent<AudioSource>().played, p => Assert.Contains(p.clip, clips));
	}

	[Fact]
	public void GridPerturberPushesTheSettingsGridThenGoes()
	{
		var s = Settings();
		var prefab = Engine.Prefab("Perturb");
		var perturb = prefab.AddComponent<PerturbGridOnAwake>();
		perturb.radius = 3;
		perturb.force = 2;
		perturb.ttl = 0.1f;
		// This copy is made before fxGrid is set and must survive. The second copy, made after the
		// grid exists, pushes grid displacements upward at once and is destroyed within eight
		// frames at a ttl of 0.1.
		var idle = Object.Instantiate(prefab);
		s.fxGrid = new GameObject("Grid").AddComponent<VectorGrid>();
		var pushing = Object.Instantiate(prefab, new Vector3(0, 0, 5), Quaternion.identity);
		Assert.Contains(s.fxGrid.displacements, d => d.y > 0);
		Frames(8);
		Assert.True(pushing == null);
		Assert.False(idle == null);
	}

	[Fact]
	public void ParticleAndNameHelpersWriteThroughToTheirTargets()
	{
		var prefab = Engine.Prefab("Helpers");
		var ps = Engine.Prefab("Particles", prefab.transform).AddComponent<ParticleSystem>();
		prefab.AddComponent<BlastChargeParticleComponent>().ps = ps;
		Level.Set(prefab.AddComponent<PlayerSignifier>(), "textMesh", prefab.AddComponent<TextMeshPro>());
		var go = Object.Instantiate(prefab);
		var charge = go.GetComponent<BlastChargeParticleComponent>();
		charge.pos = new Vector3(0, 1, 0);
		Frames(1);
		Assert.Equal(charge.pos, charge.ps.transform.localPosition);
		var text = go.GetComponent<TextMeshPro>();
		// The first SetName writes "P1". After the text is changed to "kept", a second SetName
		// with the same name leaves it alone.
		go.GetComponent<PlayerSignifier>().SetName("P1");
		Assert.Equal("P1", text.text);
		text.text = "kept";
		go.GetComponent<PlayerSignifier>().SetName("P1");
		Assert.Equal("kept", text.text);
	}

	/// <summary>
	/// Records the Transform passed to its SetTarget method, so the mouse test can check that the
	/// placer called it.
	/// </summary>
	class TargetReceiver : MonoBehaviour
	{
		public Transform target;
		void SetTarget(Transform t) => target = t;
	}

	[Fact]
	public void MouseClickOnASurfacePlacesTheTargetOffItAndTellsTheReceiver()
	{
		new GameObject("Main Camera").AddComponent<Camera>().transform.position = new Vector3(0, 0, -10);
		new GameObject("Box").AddComponent<Collider>().size = new Vector3(2, 2, 2);
		var receiver = new GameObject("Receiver").AddComponent<TargetReceiver>();
		var placer = new GameObject("Placer").AddComponent<PlaceTargetWithMouse>();
		placer.setTargetOn = receiver.gameObject;
		// The first click, at screen (1800, 540), must set no target. The button is released
		// before the second click at (960, 540).
		Input.mousePosition = new Vector3(1800, 540, 0);
		Input.SetMouseButton(0, true);
		Frames(1);
		Assert.Null(receiver.target);
		Input.SetMouseButton(0, false);
		Frames(1);
		Input.mousePosition = new Vector3(960, 540, 0);
		Input.SetMouseButton(0, true);
		Frames(1);
		// The second click moves the placer to (0,0,-2.5), in front of the box, and hands the
		// receiver the placer's own transform.
		Assert.Equal(new Vector3(0, 0, -2.5f), placer.transform.position);
		Assert.Same(placer.transform, receiver.target);
	}
}
