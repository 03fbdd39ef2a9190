/*
 * Counts down and clears the temporary player states InputDisabled, HitLocked, Staggered,
 * RecentlyJoined and AwaitingInput. Removals go through PostUpdateCommands, so they take effect
 * after the loops and each filter's arrays stay valid during iteration. HitLocked compares elapsed
 * time since StartedAt, while the others store a TTL that loses deltaTime each update.
 */
using Rewired;
using Unity.Entities;
using UnityEngine;
using UnityEngine.Experimental.PlayerLoop;
using Unity.Mathematics;

public class ReenableInputSystem : ComponentSystem
{
	struct DisabledFilter
	{
		public readonly int Length;
		public EntityArray Entities;
		public ComponentDataArray<InputDisabled> Disabled;
	}


	[Inject]
	DisabledFilter _disabledInputs;

	struct HitLockedFilter
	{
		public readonly int Length;
		public EntityArray Entities;
		public ComponentDataArray<HitLocked> Locks;
	}

	struct StaggeredFilter
	{
		public readonly int Length;
		public EntityArray Entities;
		public ComponentDataArray<Staggered> Staggers;
	}

	struct RecentlyJoinedFilter
	{
		public readonly int Length;
		public EntityArray Entities;
		public ComponentDataArray<RecentlyJoined> Joins;
	}

	struct AwaitingInputFilter
	{
		public readonly int Length;
		public EntityArray Entities;
		public ComponentDataArray<AwaitingInput> Waits;
		public ComponentDataArray<PlayerInput> Inputs;
	}

	[Inject] HitLockedFilter _locked;
	[Inject] StaggeredFilter _staggered;
	[Inject] RecentlyJoinedFilter _joined;
	[Inject] AwaitingInputFilter _awaiting;

	protected override void OnUpdate()
	{
		//Loop through the diabled input filter (components found with InputDisabled) and reduce their TTL
		var deltaTime = Time.deltaTime;
		for(var i = 0; i < _disabledInputs.Length; i++)
		{
			InputDisabled disabled = _disabledInputs.Disabled[i];
			disabled.TTL -= deltaTime;
			// The test is strictly below zero, so a TTL of exactly 0 survives one more update. The
			// decremented value is written back because the removal is deferred.
			if(disabled.TTL < 0)
			{
				//Once the component has decayed, call PostUpdateCommands and consider the component null from now on.
				PostUpdateCommands.RemoveComponent<InputDisabled>(_disabledInputs.Entities[i]);
			}
			_disabledInputs.Disabled[i] = disabled;
		}

		// Hit-pause ends once TTL seconds have passed since it started.
		for(var i = 0; i < _locked.Length; i++)
		{
			// With StartedAt 5.0 and TTL 0.2, removal is queued on the first update where
			// Time.time reaches 5.2.
			if(Time.time - _locked.Locks[i].StartedAt >= _locked.Locks[i].TTL)
			{
				PostUpdateCommands.RemoveComponent<HitLocked>(_locked.Entities[i]);
			}
		}

		for(var i = 0; i < _staggered.Length; i++)
		{
			Staggered staggered = _staggered.Staggers[i];
			staggered.TTL -= deltaTime;
			if(staggered.TTL <= 0)
			{
				PostUpdateCommands.RemoveComponent<Staggered>(_staggered.Entities[i]);
			}
			_staggered.Staggers[i] = staggered;
		}

		for(var i = 0; i < _joined.Length; i++)
		{
			RecentlyJoined joined = _joined.Joins[i];
			joined.TTL -= deltaTime;
			if(joined.TTL <= 0)
			{
				PostUpdateCommands.RemoveComponent<RecentlyJoined>(_joined.Entities[i]);
			}
			_joined.Joins[i] = joined;
		}

		// A new spawn waits until it runs out of time or any button is down, then loses its
		// spawn invincibility.
		var manager = World.Active.GetOrCreateManager<EntityManager>();
		for(var i = 0; i < _awaiting.Length; i++)
		{
			AwaitingInput awaiting = _awaiting.Waits[i];
			awaiting.TTL -= deltaTime;
			_awaiting.Waits[i] = awaiting;
			var anyButton = false;
			// A button counts when it is Pressed or Held; Released does not.
			foreach(var button in _awaiting.Inputs[i].buttonStates())
			{
				anyButton |= button.state == PlayerInput.ButtonState.State.Pressed || button.state == PlayerInput.ButtonState.State.Held;
			}
			if(awaiting.TTL > 0 && !anyButton)
			{
				continue;
			}
			PostUpdateCommands.RemoveComponent<AwaitingInput>(_awaiting.Entities[i]);
			// Invincibility is ended by setting its TTL to 0, and the command is queued only for
			// entities that have Invincible.
			if(manager.HasComponent<Invincible>(_awaiting.Entities[i]))
			{
				PostUpdateCommands.SetComponent(_awaiting.Entities[i], new Invincible { TTL = 0 });
			}
		}
	}
}
