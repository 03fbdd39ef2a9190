/*
 * Checks combat rules by their outcomes. Each test places fighters by coordinates and writes
 * components onto them with Put: attacks, staggers, stamina, input. It then calls Frames and
 * asserts on the components, sounds, spawned objects and velocities that follow. Every test calls
 * Settings before making any fighter or entity. CRBootstrap.Settings holds both the audio source
 * that Played counts and the AbilityStaminaUsageRate some tests change. Stamina reads 100 unless a
 * test writes it, as the rejected-throw test asserts. Most rows pin exact tuning numbers, so
 * changing a constant shows up here as a failing row.
 */
using System.Linq;
using System.Reflection;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using Xunit;
using S = PlayerInput.ButtonState.State;

public class CombatTests : GameTest
{
	/// <summary>
	/// Makes one fighter per x coordinate, in the order of xs, then calls Frames(1) before
	/// returning. Every test using it therefore starts one frame after creation.
	/// </summary>
	static GameObject[] Ready(params float[] xs)
	{
		Settings();
		var f = xs.Select(x => Fighter(x)).ToArray();
		Frames(1);
		return f;
	}

	/// <summary>
	/// Counts every played entry whose clip has this name. An assert of 1 therefore fails both when
	/// the sound is missing and when it plays twice.
	/// </summary>
	static int Played(string clip) => CRBootstrap.Settings.audioSource.played.Count(p => p.clip.name == clip);
	static float StaminaOf(GameObject f) => Data<Stamina>(f).currentStamina;

	/// <summary>
	/// Backdates StartedAt so the charge has been held for held seconds by the current time. It
	/// then writes the released attack button and the stick together in one PlayerInput.
	/// </summary>
	static void Release(GameObject f, float held, Vector2 stick)
	{
		Put(f, new AttackCharging { StartedAt = Time.time - held });
		Put(f, new PlayerInput { movement = stick, attackButtonState = B(S.Released) });
	}

	/// <summary>
	/// Timestamps HitAt and LastHit at the current time and always aims the hit Right. In the rows
	/// below, projectile is 0 for melee and 1 for a projectile.
	/// </summary>
	static void Land(GameObject victim, GameObject by, float strength, byte projectile = 0) =>
		Put(victim, new AttackLanded { attacker = E(by), AttackStrength = strength, isProjectile = projectile, direction = Right, HitAt = Time.time, LastHit = Time.time });

	/// <summary>
	/// A 0.1 s tap with the stick pushed right and a 1 s hold with the stick at rest both punch. So
	/// neither a long hold alone nor a tap with a stick leads to a dash.
	/// </summary>
	[Theory]
	[InlineData(0.1f, 1f)]
	[InlineData(1f, 0f)]
	public void ShortTapOrNoStickReleasesAPunchWithItsSound(float held, float stickX)
	{
		var f = Ready(0)[0];
		Release(f, held, new Vector2(stickX, 0));
		Frames(1);
		Assert.True(Has<PlayerStaticAttack>(f));
		Assert.False(Has<AttackCharging>(f) || Has<Dashing>(f));
		Assert.Equal(1, Played("punch"));
	}

	/// <summary>
	/// The target stands at x 8. With stick (0.8, 0.6) the dash bends toward Right by Lerp 0.8.
	/// With the steeper (0.6, 0.8) it keeps the stick direction unchanged.
	/// </summary>
	[Theory]
	[InlineData(0.8f, 0.6f, true)]
	[InlineData(0.6f, 0.8f, false)]
	public void HeldReleaseDashesBentTowardALinedUpTargetUntilItsTTLEnds(float sx, float sy, bool bent)
	{
		var f = Ready(0, 8);
		var stick = new Vector2(sx, sy);
		Release(f[0], 0.3f, stick);
		Frames(1);
		var dir = bent ? Vector2.Lerp(stick, Right, 0.8f).normalized : stick;
		Assert.Equal(dir, Data<Dashing>(f[0]).dashDirection);
		Assert.Equal(1, Played("dash"));
		Frames(1);
		// One frame into the dash, the x velocity is 16 times the direction's x.
		Assert.Equal(dir.x * 16f, Data<Velocity>(f[0]).x, 2);
		// Dashing is still present 14 frames after the release and gone after 17. That brackets
		// the dash length.
		Frames(12);
		Assert.True(Has<Dashing>(f[0]));
		Frames(3);
		Assert.False(Has<Dashing>(f[0]));
	}

	/// <summary>
	/// Each row gives the rate, the starting stamina and the stamina after one release. With rate
	/// 1, 100 becomes 80 and -30 becomes -50, but 10 ends at -20 rather than -10. Rate 0 leaves -5
	/// as it was.
	/// </summary>
	[Theory]
	[InlineData(1f, 100f, 80f)]
	[InlineData(1f, 10f, -20f)]
	[InlineData(1f, -30f, -50f)]
	[InlineData(0f, -5f, -5f)]
	public void ReleaseCostsTwentyTimesTheRateFlooredAtMinusTwenty(float rate, float start, float expected)
	{
		var f = Ready(0)[0];
		CRBootstrap.Settings.AbilityStaminaUsageRate = rate;
		Put(f, new Stamina { currentStamina = start, maxStamina = 100 });
		Release(f, 0.1f, Vector2.zero);
		Frames(1);
		Assert.Equal(expected, StaminaOf(f), 3);
	}

	[Fact]
	public void ExhaustedChargerLosesTheChargeWithoutAttacking()
	{
		// The fighter is both Exhausted and at -50 stamina. Releasing then drops the charge with
		// no PlayerStaticAttack and no punch sound.
		var f = Ready(0)[0];
		Put(f, new Stamina { currentStamina = -50, maxStamina = 100 });
		Put(f, new Exhausted());
		Release(f, 0.1f, Vector2.zero);
		Frames(1);
		Assert.False(Has<AttackCharging>(f) || Has<PlayerStaticAttack>(f));
		Assert.Equal(0, Played("punch"));
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void JumpingOutOfAStaggerRollsOnlyWithCanRecover(bool canRecover)
	{
		// WillJump is consumed either way. With CanRecover the stagger gives way to a roll that is
		// invincible and jumping; without it the stagger stays.
		var f = Ready(0)[0];
		Put(f, new Staggered { TTL = 1, StaggerStrength = 5 });
		Put(f, new WillJump());
		Put(f, new PlayerInput { movement = Vector2.up });
		if (canRecover) Put(f, new CanRecover());
		Frames(1);
		Assert.False(Has<WillJump>(f));
		Assert.Equal(canRecover, Has<DodgeRolling>(f));
		Assert.Equal(canRecover, Has<Invincible>(f));
		Assert.Equal(canRecover, Has<Jumping>(f));
		Assert.Equal(!canRecover, Has<Staggered>(f));
	}

	[Fact]
	public void PunchLungesAndItsOneAttackLandsOnTheOverlappedFighterForOneFrame()
	{
		var f = Ready(0, 0.6f);
		// Lowered so the punch circle also reaches the ground.
		Put(f[0], new Position2D { Value = new float2(0, 0.3f) });
		// Both punch tests start with hasSpawned at -1. With that value, the first frame spawns
		// exactly one PlayerAttack.
		Put(f[0], new PlayerStaticAttack { StartedAt = Time.time, TTL = 0.125f, Direction = Right, hasSpawned = -1 });
		Frames(1);
		Assert.Single(All<PlayerAttack>());
		Assert.Equal(0, Played("bonk"));
		// After one frame the attacker has moved past x 0.05 from its start at 0.
		Assert.True(f[0].transform.position.x > 0.05f);
		// The attack lives for one frame. On the next frame it is gone and the victim holds an
		// AttackLanded from the attacker with strength 60.
		Frames(1);
		Assert.Empty(All<PlayerAttack>());
		var hit = Data<AttackLanded>(f[1]);
		Assert.Equal(E(f[0]), hit.attacker);
		Assert.Equal(60f, hit.AttackStrength);
	}

	[Fact]
	public void PunchTouchingOnlyTheGroundMakesAGroundHit()
	{
		// With no one in range, the lowered punch meets only the ground. That gives one bonk, one
		// MakeHoleInTerrain, a PlayerAttack and an x velocity of 10.
		var f = Ready(0)[0];
		Put(f, new Position2D { Value = new float2(0, 0.3f) });
		Put(f, new PlayerStaticAttack { StartedAt = Time.time, TTL = 0.125f, hasSpawned = -1 });
		Frames(1);
		Assert.Equal(1, Played("bonk"));
		Assert.Single(Object.FindObjectsOfType<MakeHoleInTerrain>());
		Assert.Single(All<PlayerAttack>());
		Assert.Equal(10f, Data<Velocity>(f).x, 3);
	}

	[Fact]
	public void GrabWindowThrowsTheFighterInReach()
	{
		var f = Ready(0, 0.6f);
		Put(f[0], new Grabbing { TTL = 0.08f });
		Frames(2);
		var grab = Data<ThrowLanded>(f[1]);
		Assert.Equal(E(f[0]), grab.attacker);
		Assert.Equal(-Right, grab.direction);
		// The throw is applied one frame after it lands. The victim gets stagger 20 with TTL 1.98
		// and stamina 60, so the throw costs 40. The grab's TTL is zeroed, both fighters are
		// locked, launch plays once and the ThrowLanded is removed.
		Frames(1);
		var s = Data<Staggered>(f[1]);
		Assert.Equal(20f, s.StaggerStrength);
		Assert.Equal(1.98f, s.TTL, 3);
		Assert.Equal(60f, StaminaOf(f[1]));
		Assert.Equal(0f, Data<Grabbing>(f[0]).TTL);
		Assert.True(Has<HitLocked>(f[0]) && Has<HitLocked>(f[1]));
		Assert.Equal(1, Played("launch"));
		Assert.False(Has<ThrowLanded>(f[1]));
	}

	[Fact]
	public void ThrowFromAFighterNoLongerGrabbingIsRejected()
	{
		// The thrower has no Grabbing, so the ThrowLanded is dropped with no stagger and no lock.
		// Stamina stays at the starting 100.
		var f = Ready(0, 0.6f);
		Put(f[1], new ThrowLanded { attacker = E(f[0]), AttackStrength = 40, direction = -Right, HitAt = Time.time });
		Frames(1);
		Assert.False(Has<ThrowLanded>(f[1]) || Has<Staggered>(f[1]) || Has<HitLocked>(f[1]));
		Assert.Equal(100f, StaminaOf(f[1]));
	}

	[Fact]
	public void GrabWindowSpawnsAGrabEachFrameUntilItsTTLRunsOutOrALockZeroesIt()
	{
		var f = Ready(0)[0];
		// A 0.05 s window gives one PlayerGrab after one frame. Two frames later the window and
		// its grabs are gone.
		Put(f, new Grabbing { TTL = 0.05f });
		Frames(1);
		Assert.Single(All<PlayerGrab>());
		Frames(2);
		Assert.False(Has<Grabbing>(f));
		Assert.Empty(All<PlayerGrab>());
		// A HitLocked during the window sets Grabbing's TTL to 0 instead of removing it, and no
		// grab spawns.
		Put(f, new Grabbing { TTL = 1 });
		Put(f, new HitLocked { TTL = 0.1f, StartedAt = Time.time });
		Frames(1);
		Assert.Equal(0f, Data<Grabbing>(f).TTL);
		Assert.Empty(All<PlayerGrab>());
	}

	[Fact]
	public void BlockDrainsStaminaUntilReleased()
	{
		var f = Ready(0)[0];
		Put(f, new Blocking());
		Put(f, new PlayerInput { blockButtonState = B(S.Held) });
		Frames(1);
		// Holding block costs 0.8 stamina in one frame, taking 100 to 99.2.
		Assert.Equal(99.2f, StaminaOf(f), 3);
		Assert.True(Has<Blocking>(f));
		Put(f, new PlayerInput { blockButtonState = B(S.Released) });
		Frames(1);
		Assert.False(Has<Blocking>(f));
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void BlockEndsOnExhaustionOrStagger(bool exhausted)
	{
		var f = Ready(0)[0];
		Put(f, new Blocking());
		Put(f, new PlayerInput { blockButtonState = B(S.Held) });
		if (exhausted)
		{
			Put(f, new Stamina { currentStamina = -50, maxStamina = 100 });
			Put(f, new Exhausted());
		}
		else Put(f, new Staggered { TTL = 1 });
		Frames(1);
		Assert.False(Has<Blocking>(f));
	}

	[Fact]
	public void MeleeHitLocksBothStaggersTheVictimAndTintsTheSpark()
	{
		// A strength-60 hit on a full fighter locks it for 0.3 s and staggers it at 6. It takes
		// stamina from 100 to 40. The spark takes the attacker's PlayerColor.
		var f = Ready(0, 0.6f);
		Put(f[0], new PlayerColor { Value = Color.magenta });
		Land(f[1], f[0], 60);
		Frames(1);
		Assert.Equal(0.3f, Data<HitLocked>(f[1]).TTL, 4);
		Assert.True(Has<HitLocked>(f[0]));
		Assert.Equal(6f, Data<Staggered>(f[1]).StaggerStrength, 3);
		Assert.Equal(40f, StaminaOf(f[1]));
		Assert.Contains(Object.FindObjectsOfType<ColorSprite>(), c => c.GetComponent<SpriteRenderer>().color == Color.magenta);
	}

	/// <summary>
	/// Strength 12 locks for 0.14 s and 60 for 0.3 s; both rows fit 0.1 + strength / 300. Only a
	/// melee hit (projectile 0) also locks the attacker.
	/// </summary>
	[Theory]
	[InlineData(0, 12f, 0.14f, true)]
	[InlineData(1, 60f, 0.3f, false)]
	public void HitPauseGrowsWithStrengthAndSparesProjectileShooters(byte projectile, float strength, float lockTime, bool attackerLocked)
	{
		var f = Ready(0, 3);
		Land(f[1], f[0], strength, projectile);
		Frames(1);
		Assert.Equal(lockTime, Data<HitLocked>(f[1]).TTL, 4);
		Assert.Equal(attackerLocked, Has<HitLocked>(f[0]));
	}

	/// <summary>
	/// Every row lands strength 60 on stamina 100. Clean and staggered victims lose 60. Dashing
	/// loses 30 (70) and blocking melee loses 15 (85). Blocking a projectile loses 120 (-20), and
	/// blasting or fireballing loses 180 (-80).
	/// </summary>
	[Theory]
	[InlineData("clean", 0, 40f)]
	[InlineData("staggered", 0, 40f)]
	[InlineData("dashing", 0, 70f)]
	[InlineData("blocking", 0, 85f)]
	[InlineData("blocking", 1, -20f)]
	[InlineData("blasting", 0, -80f)]
	[InlineData("fireballing", 0, -80f)]
	public void HitCostsStaminaByTheVictimsStateAndCancelsItsMove(string state, byte projectile, float expected)
	{
		var f = Ready(0, 3);
		var v = f[1];
		if (state == "staggered") Put(v, new Staggered { TTL = 1 });
		if (state == "dashing") Put(v, new Dashing { TTL = 1, dashDirection = -Right });
		if (state == "blocking") Put(v, new Blocking());
		if (state == "blasting") Put(v, new Blasting());
		if (state == "fireballing") Put(v, new Fireballing { TTL = 1 });
		CRBootstrap.Settings.AbilityStaminaUsageRate = 0;
		Land(v, f[0], 60, projectile);
		Frames(1);
		Assert.Equal(expected, StaminaOf(v), 3);
		// A leftover Dashing passes only with TTL at 0 or below, so the hit may end a dash by
		// zeroing its TTL.
		Assert.False(Has<Blasting>(v) || Has<Fireballing>(v) || Has<Dashing>(v) && Data<Dashing>(v).TTL > 0);
	}

	/// <summary>
	/// In the melee test, a strength-60 hit on a fresh full-stamina fighter staggers at 6. Here
	/// zero stamina doubles that to 12. At full stamina with a prior stagger of 5, the result is
	/// 14.6.
	/// </summary>
	[Theory]
	[InlineData(0f, 0f, 12f)]
	[InlineData(100f, 5f, 14.6f)]
	public void PunchStaggersHarderAsStaminaRunsOutAndAddsUpOnRehits(float stamina, float prior, float strength)
	{
		var f = Ready(0, 3);
		Put(f[1], new Stamina { currentStamina = stamina, maxStamina = 100 });
		if (prior > 0) Put(f[1], new Staggered { TTL = 1, StaggerStrength = prior });
		Land(f[1], f[0], 60);
		Frames(1);
		Assert.Equal(strength, Data<Staggered>(f[1]).StaggerStrength, 3);
	}

	[Theory]
	[InlineData(12f, 1f, 1, false)]
	[InlineData(5f, 0.3f, 0, false)]
	[InlineData(5f, 0.3f, 0, true)]
	public void AirborneStaggeredFighterBouncesOffAWallTurningLightStaggersUnlessItIsAShield(float strength, float speedShare, int bigHits, bool shield)
	{
		Settings();
		var f = Fighter(0, 3);
		// Falling along a wall it touches.
		var wall = new GameObject("Wall") { layer = shield ? Level.ShieldLayer : 0 };
		wall.transform.position = new Vector3(0.5f, 3, 0);
		wall.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 4);
		Put(f, new Staggered { TTL = 1, StaggerStrength = strength, staggerDir = Right });
		Put(f, new Velocity(new Vector2(0, -5)));
		Frames(1);
		// The fighter falls at 5 and gains one 0.02 s step of 9.81 gravity, which makes 5.196. The
		// bounce sends that upward in full for strength 12 and at 0.3 for strength 5, about 1.559.
		Assert.Equal((5 + 9.81f * 0.02f) * speedShare, Data<Velocity>(f).y, 2);
		Assert.Equal(0.05f, Data<HitLocked>(f).TTL);
		Assert.Equal(strength / 2, Data<Staggered>(f).StaggerStrength);
		// a light stagger now flies the way it bounced (up), unless the wall is a shield
		Assert.Equal(strength < 10 && !shield ? Vector2.up : Right, Data<Staggered>(f).staggerDir);
		// One bonk always plays; the strength-12 bounce plays a second.
		Assert.Equal(1 + bigHits, Played("bonk"));
	}

	/// <summary>
	/// Moving at 4 within 0.05 s of a hit rebounds at 2.1213 on both axes, which is 3 / √2, a speed
	/// of 3 at 45 degrees. A second after the hit it slides at 1.2 with no lift.
	/// </summary>
	[Theory]
	[InlineData(0.05f, 2.1213f, 2.1213f)]
	[InlineData(1f, 1.2f, 0f)]
	public void GroundedStaggeredFighterReboundsWhenJustHitElseSlides(float sinceHit, float vx, float vy)
	{
		var f = Ready(0)[0];
		Put(f, new Grounded { normal = Vector2.up, LandedAt = Time.time - 1 });
		Put(f, new Staggered { TTL = 2, StaggerStrength = 5, staggerDir = Right, LastHit = Time.time - sinceHit });
		Put(f, new Velocity(new Vector2(4, 0)));
		Frames(1);
		Assert.Equal(vx, Data<Velocity>(f).x, 3);
		Assert.Equal(vy, Data<Velocity>(f).y, 3);
	}

	[Fact]
	public void StaggeredFighterLandingFastReboundsWithASmallSpark()
	{
		Settings();
		var f = Fighter(0, 0.8f);
		Frames(1);
		Put(f, new Grounded { normal = Vector2.up, LandedAt = Time.time });
		Put(f, new Staggered { TTL = 2, StaggerStrength = 5, staggerDir = Right, LastHit = Time.time - 1 });
		Put(f, new Velocity(new Vector2(0, -6)));
		Frames(1);
		Assert.True(Data<Velocity>(f).y > 0);
		// The landing spark is told apart by its localScale x of 2.
		Assert.Contains(Object.FindObjectsOfType<ColorSprite>(), c => c.transform.localScale.x == 2);
	}

	[Fact]
	public void CanRecoverIsClearedOnceNotStaggered()
	{
		var f = Ready(0, 3);
		Put(f[0], new CanRecover());
		Put(f[1], new CanRecover());
		Put(f[1], new Staggered { TTL = 1 });
		Frames(1);
		Assert.False(Has<CanRecover>(f[0]));
		Assert.True(Has<CanRecover>(f[1]));
	}

	/// <summary>
	/// On the ground at y 0.5, stamina climbs 0.02 in a frame. Exhausted ends in the first row,
	/// where stamina ends positive at 0.01, and stays in the second at -0.03. At y 3, stamina does
	/// not change.
	/// </summary>
	[Theory]
	[InlineData(0.5f, -0.01f, 0.01f, false)]
	[InlineData(0.5f, -0.05f, -0.03f, true)]
	[InlineData(3f, -0.03f, -0.03f, true)]
	public void ExhaustedFighterRecoversOnlyOnTheGroundOrTouching(float y, float start, float expected, bool stillExhausted)
	{
		Settings();
		var f = Fighter(0, y);
		Frames(3);
		Put(f, new Stamina { currentStamina = start, maxStamina = 100 });
		Put(f, new Exhausted());
		Frames(1);
		Assert.Equal(expected, StaminaOf(f), 4);
		Assert.Equal(stillExhausted, Has<Exhausted>(f));
	}

	[Theory]
	[InlineData(false, 2)]
	[InlineData(true, 1)]
	public void ComboCountsLandedHitsWithOneSoundSkipsBlockersAndDecays(bool blocking, int expected)
	{
		var f = Ready(0, 0.6f, -0.6f);
		if (blocking) Put(f[2], new Blocking());
		// Victims stand 0.6 to each side, both reached by the 0.6 radius. A blocking victim is
		// left out of the count.
		PlayerAttackSpawnSystem.Attack(new PlayerAttackSpawnData { position = f[0].transform.position, Damage = 60, Radius = 0.6f, originator = E(f[0]) });
		Frames(2);
		var combo = f[0].GetComponent<ComboCounterComponent>();
		// Reads the private textMesh field by reflection to check the shown text, such as "2x".
		var text = (TextMeshPro)typeof(ComboCounterComponent).GetField("textMesh", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(combo);
		Assert.Equal(expected, combo.Value);
		Assert.Equal(expected + "x", text.text);
		// The hit sound plays once even when two victims are struck.
		Assert.Equal(1, Played("hit"));
		// The combo still holds 49 frames after the attack and is 0 by 52.
		Frames(47);
		Assert.Equal(expected, combo.Value);
		Frames(3);
		Assert.Equal(0, combo.Value);
	}

	[Fact]
	public void EntityWithoutACounterGetsComboCounterDataOnce()
	{
		Settings();
		var e = Em.CreateEntity(typeof(Stamina));
		Frames(1);
		// SetComponentData needs the component to exist already, so the first frame must have
		// added ComboCounter. The 3 surviving another frame shows it is not re-added or reset.
		Em.SetComponentData(e, new ComboCounter { Value = 3 });
		Frames(1);
		Assert.Equal(3, Em.GetComponentData<ComboCounter>(e).Value);
	}

	[Fact]
	public void HitLockedStaggeredAvatarJigglesAndRecentresWhenTheLockEnds()
	{
		var f = Ready(0)[0];
		var avatar = f.GetComponent<AvatarPositionComponent>();
		Put(f, new Staggered { TTL = 5, StaggerStrength = 100 });
		Put(f, new HitLocked { TTL = 0.1f, StartedAt = Time.time });
		// Lock 0.1 s: during it the offset is between 0.0001 and 0.2 and is applied to the child.
		// Eight frames later the child is back at zero.
		Frames(1);
		Assert.InRange(avatar.offset.magnitude, 0.0001f, 0.2f);
		Assert.Equal(avatar.offset, avatar.child.localPosition);
		Frames(8);
		Assert.Equal(Vector3.zero, avatar.child.localPosition);
	}

	[Fact]
	public void JiggleScalesWithStaggerStrengthBetweenHalfAndFull()
	{
		var f = Ready(0)[0];
		var avatar = f.GetComponent<AvatarPositionComponent>();
		float Shake(float strength)
		{
			Put(f, new Staggered { TTL = 5, StaggerStrength = strength });
			Put(f, new HitLocked { TTL = 1, StartedAt = Time.time });
			// Reseeding before each shake makes every call draw the same random numbers. The
			// magnitudes then differ only by strength: 400 matches 100, 75 gives three quarters
			// and 10 gives half.
			Random.InitState(3);
			Frames(1);
			return avatar.offset.magnitude;
		}
		var full = Shake(100);
		Assert.Equal(full, Shake(400), 5);
		Assert.Equal(full * 0.75f, Shake(75), 5);
		Assert.Equal(full * 0.5f, Shake(10), 5);
	}

	[Fact]
	public void TrainingDummyIsStaggeredForGood()
	{
		Settings();
		var f = Fighter(0, 3);
		Put(f, new AlwaysStaggered { minStrength = 9 });
		// After two frames the dummy is staggered at its minimum of 9, pointing up, with an
		// infinite TTL.
		Frames(2);
		var s = Data<Staggered>(f);
		Assert.Equal(9f, s.StaggerStrength);
		Assert.Equal(float.PositiveInfinity, s.TTL);
		Assert.Equal(Vector2.up, s.staggerDir);
	}

	[Theory]
	[InlineData(4f, 9f)]
	[InlineData(12f, 12f)]
	public void DummyStaggerNeverEndsNorDropsBelowItsMinimum(float strength, float expected)
	{
		Settings();
		var f = Fighter(0, 3);
		Put(f, new AlwaysStaggered { minStrength = 9 });
		// A TTL of 0.01 is replaced by infinity. Strength 4 is raised to the minimum 9, while 12
		// stays 12.
		Put(f, new Staggered { TTL = 0.01f, StaggerStrength = strength });
		Frames(1);
		Assert.Equal(expected, Data<Staggered>(f).StaggerStrength);
		Assert.Equal(float.PositiveInfinity, Data<Staggered>(f).TTL);
	}
}
