/*
 * Drives the fighter's input path: controller readings fill LocalPlayerInput, which goes through
 * the fighter's InputBuffer into PlayerInput. PlayerInput then starts charges, grabs, blocks and
 * dodges, while timers remove locks and stagger. CPU fighters instead take their input from
 * AIInput, which a cooldown step rewrites. Each test puts components directly with Put, runs a few
 * frames and reads back the component data or the buffer's contents.
 */
using Rewired;
using UnityEngine;
using Xunit;
using S = PlayerInput.ButtonState.State;

public class InputTests : GameTest
{
	/// <summary>
	/// Binds a fighter to controller 0 through LocalPlayerInput, so controller readings reach it,
	/// and gives it a red PlayerColor.
	/// </summary>
	static GameObject Pad()
	{
		Settings();
		var f = Fighter(0);
		Put(f, new LocalPlayerInput { controllerId = 0 });
		Put(f, new PlayerColor { Value = Color.red });
		return f;
	}

	[Fact]
	public void ControllerGivesNormalisedStickAndButtonStatesAndFreezesWhenPaused()
	{
		var f = Pad();
		var p = ReInput.players.GetPlayer(0);
		// The axes (3,4) have length 5, so the stick reads as the unit vector (0.6, 0.8).
		p.SetAxis("Horizontal", 3);
		p.SetAxis("Vertical", 4);
		p.SetButton("Attack", true);
		Frames(1);
		var li = Data<LocalPlayerInput>(f);
		Assert.Equal(0.6f, li.movement.x, 4);
		Assert.Equal(0.8f, li.movement.y, 4);
		Assert.Equal(S.Pressed, li.attackButtonState.state);
		// Held time grows by 0.02 a frame: 0.02 on the press frame, then 0.04 when the release is
		// read two frames later.
		Assert.Equal(0.02f, li.attackButtonState.heldTime, 4);
		Frames(1);
		Assert.Equal(S.Held, Data<LocalPlayerInput>(f).attackButtonState.state);
		p.SetButton("Attack", false);
		Frames(1);
		li = Data<LocalPlayerInput>(f);
		Assert.Equal(S.Released, li.attackButtonState.state);
		Assert.Equal(0.04f, li.attackButtonState.heldTime, 4);

		// With time stopped, vibration is stopped once, and LocalPlayerInput stays exactly as it
		// was despite the new block press and axis value.
		Time.timeScale = 0;
		p.SetButton("Block", true);
		p.SetAxis("Vertical", 0);
		Frames(1);
		Assert.Equal(1, p.stopVibrationCount);
		Assert.Equal(li, Data<LocalPlayerInput>(f));
	}

	[Theory]
	[InlineData("Staggered", 4f, 0.2f)]
	[InlineData("HitLocked", 0.3f, 0.8f)]
	[InlineData("AttackCharging", 0.125f, 0.25f)]
	[InlineData("AttackCharging", 0.5f, 0.3f)]
	[InlineData("SpecialCharging", 2.1f, 1.19f)]
	[InlineData("RecentlyJoined", 1f, 1f)]
	public void RumbleLevelFollowsTheFightersState(string state, float value, float level)
	{
		var f = Pad();
		switch (state)
		{
			case "Staggered": Put(f, new Staggered { StaggerStrength = value, TTL = 1 }); break;
			case "HitLocked": Put(f, new HitLocked { Scale = value, TTL = 1 }); break;
			// StartedAt of -value makes the charge read as value seconds old when time starts at
			// zero.
			case "AttackCharging": Put(f, new AttackCharging { StartedAt = -value }); break;
			case "SpecialCharging": Put(f, new SpecialCharging { StartedAt = -value }); break;
			default: Put(f, new RecentlyJoined { TTL = value }); break;
		}
		Frames(1);
		var p = ReInput.players.GetPlayer(0);
		Assert.Equal(level, p.vibrationLevel[0], 4);
		Assert.Equal(level, p.vibrationLevel[1], 4);
	}

	/// <summary>
	/// Builds a LocalPlayerInput with a stick and a jump state; the other buttons stay default.
	/// </summary>
	static LocalPlayerInput Local(float x, float y, S jump = S.Null, float held = 0) =>
		new LocalPlayerInput { movement = new Vector2(x, y), jumpButtonState = B(jump, held) };

	[Fact]
	public void BufferQueuesChangesUpToItsCapAndAppliesOnePerFrame()
	{
		Settings();
		var f = Fighter(0);
		var buffer = f.GetComponent<InputBuffer>();
		// InputDisabled for 0.09 s holds the buffer while five changes arrive, one a frame. Only
		// four are kept, which shows the cap.
		Put(f, new InputDisabled { TTL = 0.09f });
		foreach (var l in new[] { Local(1, 0), Local(0, 0, S.Held), Local(0, 1), Local(-1, 0), Local(0, -1) })
		{
			Put(f, l);
			Frames(1);
		}
		Assert.Equal(4, buffer.bufferContents.Count);
		Assert.Equal(Vector2.zero, Data<PlayerInput>(f).movement);
		// Each later frame applies one entry, oldest first: movement (1,0), then the held jump
		// arrives as Pressed with zero movement and lastDirection still (1,0).
		Frames(1);
		Assert.Equal(new Vector2(1, 0), Data<PlayerInput>(f).movement);
		Assert.Equal(3, buffer.bufferContents.Count);
		Frames(1);
		var input = Data<PlayerInput>(f);
		Assert.Equal(Vector2.zero, input.movement);
		Assert.Equal(new Vector2(1, 0), input.lastDirection);
		Assert.Equal(S.Pressed, input.jumpButtonState.state);
	}

	[Fact]
	public void NeutralStickKeepsTheLastAimOnceTheBufferIsEmpty()
	{
		Settings();
		var f = Fighter(0);
		// The aim (-0.6, 0.8) must survive as lastDirection after a neutral stick, once the buffer
		// has emptied.
		Put(f, Local(-0.6f, 0.8f));
		Frames(2);
		Put(f, Local(0, 0));
		Frames(2);
		Assert.Empty(f.GetComponent<InputBuffer>().bufferContents);
		var input = Data<PlayerInput>(f);
		Assert.Equal(Vector2.zero, input.movement);
		Assert.Equal(new Vector2(-0.6f, 0.8f), input.lastDirection);
		// queued at 0.06 s, frame 3 at 60 a second
		Assert.Equal(3, input.frame);
	}

	[Fact]
	public void UnchangedInputIsNotQueuedAgain()
	{
		Settings();
		var f = Fighter(0);
		// A one-second InputDisabled keeps entries in the buffer, so they can be counted.
		Put(f, new InputDisabled { TTL = 1 });
		Put(f, Local(1, 0, S.Held));
		Frames(3);
		// the press, then the hold; the unchanged hold is not queued again
		Assert.Equal(2, f.GetComponent<InputBuffer>().bufferContents.Count);
	}

	[Theory]
	[InlineData(S.Held, S.Held, S.Held, 0.52f)]
	[InlineData(S.Null, S.Held, S.Pressed, 0.02f)]
	[InlineData(S.Held, S.Null, S.Released, 0.6f)]
	[InlineData(S.Pressed, S.Held, S.Held, 0.6f)]
	public void InputThroughAnEmptyBufferMergesButtonStatesWithTheLastAddedOne(S first, S then, S expected, float held)
	{
		Settings();
		var f = Fighter(0);
		f.GetComponent<InputBuffer>().lastAdded = new PlayerInput { jumpButtonState = B(first, 0.5f) };
		Put(f, Local(0, 1, then, 0.6f));
		Frames(1);
		var jump = Data<PlayerInput>(f).jumpButtonState;
		Assert.Equal(expected, jump.state);
		Assert.Equal(held, jump.heldTime, 4);
	}

	[Fact]
	public void BlastingFighterAimsWithTheLiveStickWhileTheBufferWaits()
	{
		Settings();
		var f = Fighter(0);
		Put(f, new Blasting { direction = new Vector2(1, 0), TTL = 1 });
		Put(f, Local(0, 1, S.Held));
		Frames(1);
		var input = Data<PlayerInput>(f);
		Assert.Equal(Vector2.up, input.movement);
		Assert.Equal(S.Null, input.jumpButtonState.state);
		Assert.Single(f.GetComponent<InputBuffer>().bufferContents);
	}

	[Theory]
	[InlineData(S.Held, S.Pressed, S.Null, typeof(AttackCharging))]
	[InlineData(S.Null, S.Pressed, S.Held, typeof(SpecialCharging))]
	[InlineData(S.Null, S.Null, S.Pressed, typeof(Grabbing))]
	[InlineData(S.Null, S.Null, S.Held, typeof(Blocking))]
	[InlineData(S.Released, S.Released, S.Released, null)]
	public void FirstButtonDownStartsItsCharge(S attack, S special, S block, System.Type expected)
	{
		Settings();
		var f = Fighter(0);
		Put(f, new PlayerInput { attackButtonState = B(attack), specialButtonState = B(special), blockButtonState = B(block) });
		Frames(1);
		foreach (var t in new[] { typeof(AttackCharging), typeof(SpecialCharging), typeof(Grabbing), typeof(Blocking) })
			Assert.Equal(t == expected, Em.HasComponent(E(f), t));
		// Grabbing lasts four fixed time steps.
		if (expected == typeof(Grabbing)) Assert.Equal(4 * Time.fixedDeltaTime, Data<Grabbing>(f).TTL, 5);
	}

	[Fact]
	public void AttackChargerTurnsItsUpAxisAgainstGravity()
	{
		Settings();
		var f = Fighter(0, 5);
		// Gravity along +x makes the charging fighter's up axis point to -x after two frames.
		Put(f, new GravityDirection { Value = new Unity.Mathematics.float2(1, 0) });
		Put(f, new PlayerInput { attackButtonState = B(S.Held) });
		Frames(2);
		Assert.True(Has<AttackCharging>(f));
		Assert.Equal(-1f, f.transform.up.x, 4);
		Assert.Equal(0f, f.transform.up.y, 4);
	}

	[Fact]
	public void LocksAndStaggerEndOnTheirTimers()
	{
		Settings();
		var f = Fighter(0);
		// The first three timers are still present after two frames and gone after the third.
		// HitLocked, also 0.05, lasts one frame longer.
		Put(f, new InputDisabled { TTL = 0.05f });
		Put(f, new Staggered { TTL = 0.05f });
		Put(f, new RecentlyJoined { TTL = 0.05f });
		Put(f, new HitLocked { TTL = 0.05f, StartedAt = 0 });
		Frames(2);
		Assert.True(Has<InputDisabled>(f) && Has<Staggered>(f) && Has<RecentlyJoined>(f));
		Frames(1);
		Assert.False(Has<InputDisabled>(f) || Has<Staggered>(f) || Has<RecentlyJoined>(f));
		Assert.True(Has<HitLocked>(f));
		Frames(1);
		Assert.False(Has<HitLocked>(f));
	}

	[Theory]
	[InlineData(5f, S.Null, false)]
	[InlineData(5f, S.Held, true)]
	[InlineData(0.01f, S.Null, true)]
	public void SpawnWaitEndsOnAButtonOrOnTimeAndDropsInvincibility(float ttl, S attack, bool ends)
	{
		Settings();
		var f = Fighter(0);
		Put(f, new AwaitingInput { TTL = ttl });
		Put(f, new Invincible { TTL = float.PositiveInfinity });
		Put(f, new PlayerInput { attackButtonState = B(attack) });
		Frames(2);
		Assert.Equal(!ends, Has<AwaitingInput>(f));
		Assert.Equal(!ends, Has<Invincible>(f));
		Assert.Equal(ends ? 0 : 2, f.layer);
	}

	[Theory]
	[InlineData(S.Held, 0.06f)]
	[InlineData(S.Pressed, 0.02f)]
	public void DodgeDrainsTwiceAsFastWithoutJumpHeld(S jump, float left)
	{
		Settings();
		var f = Fighter(0);
		Put(f, new DodgeRolling { TTL = 0.1f });
		Put(f, new PlayerInput { jumpButtonState = B(jump) });
		Frames(2);
		Assert.Equal(left, Data<DodgeRolling>(f).TTL, 4);
		Frames(1);
		Assert.Equal(jump == S.Held, Has<DodgeRolling>(f));
	}

	/// <summary>
	/// Puts AIPlayerComponent with a cooldown and a target entity (the default entity when none is
	/// given), and the AI's pending input in AIInput.
	/// </summary>
	GameObject Cpu(float x, float coolDown, PlayerInput input, GameObject target = null)
	{
		var f = Fighter(x);
		Put(f, new AIPlayerComponent { CoolDown = coolDown, target = target == null ? default : E(target) });
		Put(f, new AIInput { Value = input });
		return f;
	}

	[Fact]
	public void CpuWithAFarTargetChargesSpecialTowardIt()
	{
		// With difficulty 1 and no cooldown, a target twelve units to the right makes the AI hold
		// special and steer right. On the next frame, that becomes a Pressed special in
		// PlayerInput and SpecialCharging starts.
		Settings().AIDifficulty = 1;
		var ai = Cpu(-6, 0, new PlayerInput(), Fighter(6));
		Frames(1);
		var pick = Data<AIInput>(ai).Value;
		Assert.Equal(S.Held, pick.specialButtonState.state);
		Assert.True(pick.movement.x > 0.99f);
		Frames(1);
		Assert.Equal(S.Pressed, Data<PlayerInput>(ai).specialButtonState.state);
		Assert.True(Has<SpecialCharging>(ai));
	}

	[Theory]
	[InlineData(S.Pressed, 0f)]
	[InlineData(S.Null, 1f)]
	public void CpuCooldownTurnsPressesIntoHeldAndWritesThemBack(S block, float moving)
	{
		Settings();
		var ai = Cpu(0, 1, new PlayerInput { movement = new Vector2(1, 0), blockButtonState = B(block), jumpButtonState = B(S.Pressed) });
		Frames(1);
		var pick = Data<AIInput>(ai).Value;
		Assert.Equal(S.Held, pick.jumpButtonState.state);
		Assert.Equal(block == S.Null ? S.Null : S.Held, pick.blockButtonState.state);
		Assert.Equal(moving, pick.movement.x);
	}
}
