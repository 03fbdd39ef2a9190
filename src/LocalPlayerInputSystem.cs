/*
 * Reads each local player's controller through Rewired into LocalPlayerInput every update, then
 * drives controller rumble from gameplay state. Input gathering fills movement and four button
 * states and stamps lastChanged whenever any button state changes. Each later loop covers one
 * group of local players: hit-locked, staggered, charging, dashing, blasting, fireballing, static
 * attacking, newly joined, recently landed, jumping or dead. Each loop sets both motors, and the
 * loops run in that fixed order within an update. While time is paused, vibration is stopped for
 * the gathered players and nothing else runs.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Transforms;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Mathematics;
using CalnoNex.Ground;
using CalnoNex.Input;
using Rewired;

public class LocalPlayerInputSystem : ComponentSystem
{

	/// <summary>
	/// Input is gathered only for players without InputDisabled, so a disabled player's stored
	/// LocalPlayerInput keeps its last values.
	/// </summary>
	struct Filter
	{
		public readonly int Length;
		public ComponentDataArray<LocalPlayerInput> LocalInputs;
		public ComponentDataArray<PlayerInput> PlayerInputs;
		public ComponentDataArray<Position2D> Positions;
		public ComponentDataArray<PlayerColor> Colors;
		public SubtractiveComponent<InputDisabled> _disabled;
		public EntityArray Entities;
	}

	/// <summary>
	/// The groups below each pair a gameplay component with LocalPlayerInput, so that the
	/// controllerId is available for rumble.
	/// </summary>
	struct HitStunned
	{
		public readonly int Length;
		public ComponentDataArray<HitLocked> Slowed;
		public ComponentDataArray<LocalPlayerInput> LocalInputs;
	}

	struct BlastCharging
	{
		public readonly int Length;
		public ComponentDataArray<SpecialCharging> Charges;
		public ComponentDataArray<LocalPlayerInput> LocalInputs;
	}

	struct DashCharging
	{
		public readonly int Length;
		public ComponentDataArray<AttackCharging> Charges;
		public ComponentDataArray<LocalPlayerInput> LocalInputs;
	}

	struct Dashers
	{
		public readonly int Length;
		public ComponentDataArray<Dashing> Charges; 
		public ComponentDataArray<LocalPlayerInput> LocalInputs;
	}

	struct Blasters
	{
		public readonly int Length;
		public ComponentDataArray<Blasting> Charges;
		public ComponentDataArray<LocalPlayerInput> LocalInputs;
	}

	struct Fireballers
	{
		public readonly int Length;
		public ComponentDataArray<Fireballing> Charges;
		public ComponentDataArray<LocalPlayerInput> LocalInputs;
	}

	struct StaticAttackers
	{
		public readonly int Length;
		public ComponentDataArray<PlayerStaticAttack> Charges;
		public SubtractiveComponent<HitLocked> _locked;
		public ComponentDataArray<LocalPlayerInput> LocalInputs;
	}

	struct StaggeredPlayers
	{
		public readonly int Length;
		public ComponentDataArray<Staggered> Staggers;
		public SubtractiveComponent<HitLocked> _locked;
		public ComponentDataArray<LocalPlayerInput> LocalInputs;
	}

	/// <summary>
	/// Dead players are found through PlayerDeath alone; its own ControllerId picks the controller.
	/// </summary>
	struct DeadPlayers
	{
		public readonly int Length;
		public ComponentDataArray<PlayerDeath> DeadPlayer;
	}

	struct NewlyJoinedPlayers
	{
		public readonly int Length;
		public ComponentDataArray<RecentlyJoined> RecentJoins;
		public SubtractiveComponent<HitLocked> _locked;
		public ComponentDataArray<LocalPlayerInput> LocalInputs;
	}

	struct ToUnVibrate
	{
		public readonly int Length;
		public SubtractiveComponent<HitLocked> Slowed;
		public SubtractiveComponent<AttackCharging> _ac;
		public SubtractiveComponent<SpecialCharging> _sc;
		public SubtractiveComponent<RecentlyJoined> _rj;
		public ComponentDataArray<LocalPlayerInput> LocalInputs;
	}

	struct RecentlyLanded
	{
		public readonly int Length;
		public ComponentDataArray<Grounded> Groundeds;
		public SubtractiveComponent<HitLocked> Slowed;
		public SubtractiveComponent<AttackCharging> _ac;
		public SubtractiveComponent<SpecialCharging> _sc;
		public SubtractiveComponent<AwaitingInput> JustSpawned;
		public ComponentDataArray<LocalPlayerInput> LocalInputs;
	}

	struct WillJumpers
	{
		public readonly int Length;
		public ComponentDataArray<WillJump> Jumps;
		public ComponentDataArray<LocalPlayerInput> LocalInputs;
	}

	[Inject] private Filter _filter;
	[Inject] private HitStunned _hitStunned;
	[Inject] private BlastCharging _blastChargers;
	[Inject] private DashCharging _dashChargers;

	[Inject] private Dashers _dashers;
	[Inject] private Blasters _blasters;
	[Inject] private Fireballers _fireballers;

	[Inject] private StaticAttackers _staticAttackers;
	[Inject] private StaggeredPlayers _staggeredPlayers;
	[Inject] private DeadPlayers _deadPlayers;
	[Inject] private NewlyJoinedPlayers _newlyJoined;
	[Inject] private ToUnVibrate _unVibrate;
	[Inject] private RecentlyLanded _recentlyLanded;

	[Inject] private WillJumpers _jumpers;

	protected override void OnUpdate()
	{
		var time = Time.time;

		// A timeScale at or below Epsilon counts as paused, and the early return skips both input
		// reading and rumble.
		if(Time.timeScale <= Mathf.Epsilon)
		{
			for(var i = 0; i < _filter.Length; i++)
			{
				Player player = ReInput.players.GetPlayer(_filter.LocalInputs[i].controllerId);
				player.StopVibration();
			} 
			return;
		}

		//this gathers key input.
		for (var i = 0; i < _filter.Length; i++)
		{
            Player aPlayer = ReInput.players.GetPlayer(_filter.LocalInputs[i].controllerId);
			var h = aPlayer.GetAxisRaw("Horizontal");
			var v = aPlayer.GetAxisRaw("Vertical");

			List<PlayerInput.ButtonState> states = gatherStates(_filter.LocalInputs[i], aPlayer);

			// Normalizing discards analog magnitude: (0.3,0) becomes (1,0). Very small or zero
			// input stays zero.
			Vector2 movement = new Vector2(h, v).normalized;

			LocalPlayerInput updatedInputs = _filter.LocalInputs[i];
			float lastTime = _filter.LocalInputs[i].lastChanged;
			// Indices follow gatherStates' order: 0 Jump, 1 Block, 2 Attack, 3 Special.
			// lastChanged moves to the current time only when one of them differs from the stored
			// state.
			if (states[0].state != updatedInputs.jumpButtonState.state
				|| states[1].state != updatedInputs.blockButtonState.state
				|| states[2].state != updatedInputs.attackButtonState.state
				|| states[3].state != updatedInputs.specialButtonState.state)
			{
				lastTime = Time.time;
			}

			// The component is rebuilt from scratch, so any field not listed here is reset to its
			// default.
			LocalPlayerInput newValueInput = new LocalPlayerInput()
			{
				controllerId = _filter.LocalInputs[i].controllerId,
				movement = movement,
				jumpButtonState = states[0],
				blockButtonState = states[1],
				attackButtonState = states[2],
				specialButtonState = states[3],
				lastChanged = lastTime
			};

			//assign collected input to component
			_filter.LocalInputs[i] = newValueInput;
		}
		for (var i = 0; i < _hitStunned.Length; i++)
		{
			Player aPlayer = ReInput.players.GetPlayer(_hitStunned.LocalInputs[i].controllerId);
			HitLocked slowScale = _hitStunned.Slowed[i];
			// Rumbles only during the first 0.25 s of the hit lock, at Scale plus 0.5; a Scale of
			// 0.3 gives 0.8.
			if (time - slowScale.StartedAt < 0.25f)
			{
				// Rewired takes motor index, level and duration. A duration of two frames lets the
				// rumble lapse shortly after a loop stops renewing it.
				aPlayer.SetVibration(0, slowScale.Scale + 0.5f, Time.deltaTime * 2f);
				aPlayer.SetVibration(1, slowScale.Scale + 0.5f, Time.deltaTime * 2f);
			}
		}

		for (var i = 0; i < _staggeredPlayers.Length; i++)
		{
			Player aPlayer = ReInput.players.GetPlayer(_staggeredPlayers.LocalInputs[i].controllerId);
			Staggered staggered = _staggeredPlayers.Staggers[i];
			// StaggerStrength 4 gives Clamp01(0.4)*0.5 = 0.2; any strength of 10 or more caps at
			// 0.5.
			float strength = Mathf.Clamp01(staggered.StaggerStrength / 10f) * 0.5f;
			aPlayer.SetVibration(0, strength, Time.deltaTime * 2f);
			aPlayer.SetVibration(1, strength, Time.deltaTime * 2f);
		}

		for (var i = 0; i < _dashChargers.Length; i++)
		{
			Player aPlayer = ReInput.players.GetPlayer(_dashChargers.LocalInputs[i].controllerId);
			// Dash charge rumble rises quadratically, (offset/0.25)²: it is 0.25 at 0.125 s and 1
			// at 0.25 s. Once the value passes 1.1, after about 0.262 s, it drops to a steady 0.3.
			float offset = time - _dashChargers.Charges[i].StartedAt;
			float intensityD = offset / 0.25f;
			intensityD *= intensityD;
			if(intensityD > 1.1f)
			{
				intensityD = 0.3f;
			}
			aPlayer.SetVibration(0, intensityD, Time.deltaTime * 2f);
			aPlayer.SetVibration(1, intensityD, Time.deltaTime * 2f);
		}

		for (var i = 0; i < _blastChargers.Length; i++)
		{
			Player aPlayer = ReInput.players.GetPlayer(_blastChargers.LocalInputs[i].controllerId);
			float offset = time - _blastChargers.Charges[i].StartedAt;
			// Blast charge rumble is (offset/0.5)², which reaches 1 at 0.5 s and then switches to
			// the overload pattern.
			float intensity = offset / 0.5f;
			intensity *= intensity;
			if(intensity >= 1)//Regardless of when max strength is thrown, vibrate to indicate overload mode.
			{
				float overloadFocus = 0.5f;
				// Up to 3 s, the first 0.3 s of each second pulses at 0.6*offset/1.5 on top of a
				// baseline of offset/6. At 1.1 s this gives 0.44 + 0.183 ≈ 0.62, and at 1.5 s only
				// the baseline of 0.25 applies. Past 3 s the level stays at 0.5.
				if (offset <= 3)
				{
					overloadFocus = 1f - offset % 1f;
					overloadFocus = overloadFocus > 0.7f ? 0.6f : 0f;
					overloadFocus *= offset / 1.5f;
					overloadFocus += offset / 6f;
				}
				intensity = overloadFocus;
			}

			aPlayer.SetVibration(0, intensity, Time.deltaTime * 2f);
			aPlayer.SetVibration(1, intensity, Time.deltaTime * 2f);
		}

		for (var i = 0; i < _dashers.Length; i++)
		{
			Player aPlayer = ReInput.players.GetPlayer(_dashers.LocalInputs[i].controllerId);
			// Dash rumble is TTL² times 4, so a TTL of 0.25 gives 0.25 and the level falls toward
			// zero as TTL nears zero.
			float offset = _dashers.Charges[i].TTL;
			offset *= offset;
			aPlayer.SetVibration(0, offset * 4f, Time.deltaTime * 2f);
			aPlayer.SetVibration(1, offset * 4f, Time.deltaTime * 2f);
		}

		for (var i = 0; i < _fireballers.Length; i++)
		{
			Player aPlayer = ReInput.players.GetPlayer(_fireballers.LocalInputs[i].controllerId);
			aPlayer.SetVibration(0, 1, Time.deltaTime * 2f);
			aPlayer.SetVibration(1, 1, Time.deltaTime * 2f);
		}
		for (var i = 0; i < _staticAttackers.Length; i++)
		{
			Player aPlayer = ReInput.players.GetPlayer(_staticAttackers.LocalInputs[i].controllerId);
			aPlayer.SetVibration(0, 1, Time.deltaTime * 2f);
			aPlayer.SetVibration(1, 1, Time.deltaTime * 2f);
		}
		for (var i = 0; i < _newlyJoined.Length; i++)
		{
			Player aPlayer = ReInput.players.GetPlayer(_newlyJoined.LocalInputs[i].controllerId);
			aPlayer.SetVibration(0, 1, Time.deltaTime * 2f);
			aPlayer.SetVibration(1, 1, Time.deltaTime * 2f);
		}
		for (var i = 0; i < _blasters.Length; i++)
		{
			Player aPlayer = ReInput.players.GetPlayer(_blasters.LocalInputs[i].controllerId);
			// Blast rumble grows with the square of the time since StartedAt, times 4: 0.25 s
			// gives 0.25, and 0.5 s gives 1.
			float offset = time - _blasters.Charges[i].StartedAt;
			offset *= offset;
			aPlayer.SetVibration(0, offset * 4f, Time.deltaTime * 2f);
			aPlayer.SetVibration(1, offset * 4f, Time.deltaTime * 2f);
		}

		for (var i = 0; i < _recentlyLanded.Length; i++)
		{
			Player aPlayer = ReInput.players.GetPlayer(_recentlyLanded.LocalInputs[i].controllerId);
			float lastImpactTime = time - _recentlyLanded.Groundeds[i].LandedAt;

			// The absolute impact speed is divided by 20, so a landing at -10 gives 0.5. Rumble
			// fires only within 0.1 s of landing and only when the impact speed is above 4.
			float force = Mathf.Abs(_recentlyLanded.Groundeds[i].impactSpeed) / 20f;
			if (lastImpactTime < 0.1f && force > 0.2f)
			{
				aPlayer.SetVibration(0, force, Time.deltaTime * 2f);
				aPlayer.SetVibration(1, force, Time.deltaTime * 2f);
			}
		}

		for (var i = 0; i < _jumpers.Length; i++)
		{
			Player aPlayer = ReInput.players.GetPlayer(_jumpers.LocalInputs[i].controllerId);
			aPlayer.SetVibration(0, 1f, Time.deltaTime * 2f);
			aPlayer.SetVibration(1, 1f, Time.deltaTime * 2f);
		}

		for (var i = 0; i < _deadPlayers.Length; i++)
		{
			PlayerDeath playerDeath = _deadPlayers.DeadPlayer[i];
			// A negative ControllerId means no controller to rumble; otherwise rumble lasts while
			// TTL stays above 2.5.
			if (playerDeath.ControllerId >= 0 && playerDeath.TTL > 2.5f)
			{
				Player aPlayer = ReInput.players.GetPlayer(_deadPlayers.DeadPlayer[i].ControllerId);
				aPlayer.SetVibration(0, 1f, Time.deltaTime * 2f);
				aPlayer.SetVibration(1, 1f, Time.deltaTime * 2f);
			}
		}
	}

	/// <summary>
	/// Maps a button name to its stored state; an unknown name yields Null with zero heldTime.
	/// </summary>
	PlayerInput.ButtonState stateFor(LocalPlayerInput input, string name)
	{
		switch (name)
		{
			case "Jump":
				return input.jumpButtonState;
			case "Block":
				return input.blockButtonState;	
			case "Attack":
				return input.attackButtonState;
			case "Special":
				return input.specialButtonState;
			default:
				return new PlayerInput.ButtonState() { heldTime = 0, state = PlayerInput.ButtonState.State.Null };
		}
	}

	/// <summary>
	/// Builds the four button states from Rewired, in the order Jump, Block, Attack, Special, which
	/// OnUpdate indexes by position. Released and Null keep the previous heldTime, so a release
	/// still reports how long the button was held.
	/// </summary>
	List<PlayerInput.ButtonState> gatherStates(LocalPlayerInput input, Player player)
	{
		string[] inputIndices = { "Jump", "Block", "Attack", "Special" };
		List<PlayerInput.ButtonState> states = new List<PlayerInput.ButtonState>();

		foreach (string name in inputIndices)
		{
			var previous = stateFor(input, name);

			PlayerInput.ButtonState.State buttonState = PlayerInput.ButtonState.State.Null;
			float heldTime = previous.heldTime;

			// GetButtonDown is checked before GetButton because both are true on the frame of the
			// press; the press resets heldTime to one frame.
			if (player.GetButtonDown(name))
			{
				heldTime = Time.deltaTime;
					buttonState = 	PlayerInput.ButtonState.State.Pressed;
			}
			else if (player.GetButton(name))
			{
				buttonState = PlayerInput.ButtonState.State.Held;
				heldTime = heldTime + Time.deltaTime;
			}
			else if (player.GetButtonUp(name))
			{
				buttonState = PlayerInput.ButtonState.State.Released;
			}
			else if (previous.state == PlayerInput.ButtonState.State.Held
				|| previous.state == PlayerInput.ButtonState.State.Pressed)
			{
				buttonState = PlayerInput.ButtonState.State.Released;
			}
			states.Add(new PlayerInput.ButtonState() {
				state = buttonState,
				heldTime = heldTime
			});
		}

		return states;
	}
}
