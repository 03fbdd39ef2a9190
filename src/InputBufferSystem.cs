/*
 * Turns per-frame input from local players and AI into a queue per entity, then feeds that queue
 * into PlayerInput one entry per update. OnUpdate first copies LocalPlayerInput and AIInput into
 * plain arrays and runs AcceptInput on each group to enqueue changed states. It then dequeues the
 * oldest entry into PlayerInput for entities that are not dashing, blasting, input-disabled or
 * hit-locked. Entities that are Blasting skip the queue, but their movement is still overwritten
 * from LocalPlayerInput each update, so the aim can change while the buttons stay as applied.
 */
using System.Collections.Generic;
using Rewired;
using Unity.Entities;
using UnityEngine;
using UnityEngine.Experimental.PlayerLoop;
using Unity.Mathematics;

[UpdateBefore(typeof(FixedUpdate))]
public class InputBufferSystem : ComponentSystem
{
	/// <summary>
	/// The subtractive components keep excluded entities out of draining only. Their queues still
	/// fill through the buffer filters, up to InputBufferAmount, and are applied once the blocking
	/// component goes.
	/// </summary>
	struct BufferInputFilter
	{
		public readonly int Length;
		public ComponentArray<InputBuffer> Buffers;
		public ComponentDataArray<PlayerInput> Inputs;
		public SubtractiveComponent<Dashing> _d;
		public SubtractiveComponent<Blasting> _b;
		public SubtractiveComponent<InputDisabled> disabled;
		public SubtractiveComponent<HitLocked> _locked;
	}

	struct LocalInputBufferFilter
	{
		public readonly int Length;
		public ComponentArray<InputBuffer> Buffers;
		public ComponentDataArray<LocalPlayerInput> LocalInputs;
	}

	struct AIInputBufferFilter
	{
		public readonly int Length;
		public ComponentArray<InputBuffer> Buffers;
		public ComponentDataArray<AIInput> AIInputs;
	}

	struct UnbufferedLocalInputAimFilter
	{
		public readonly int Length;
		public ComponentDataArray<PlayerInput> Input;
		public ComponentDataArray<LocalPlayerInput> LocalInputs;
		public ComponentDataArray<Blasting> Blasting;
	}

	[Inject]
	BufferInputFilter _toApply;
	[Inject]
	LocalInputBufferFilter _toBuffer;
	[Inject]
	AIInputBufferFilter _aiPlayers;

	[Inject]
	UnbufferedLocalInputAimFilter _toReAim;

	protected override void OnUpdate()
	{
		// Arrays are sized to each group's Length so that index i lines up with Buffers[i] inside
		// AcceptInput.
		PlayerInput[] localSpecificInputs = new PlayerInput[_toBuffer.Length];
		PlayerInput[] aiSpecificInputs = new PlayerInput[_aiPlayers.Length];

		for (var i = 0; i < _toBuffer.Length; i++)
		{
			localSpecificInputs[i] = (PlayerInput)_toBuffer.LocalInputs[i];
		}

		for (var i = 0; i < _aiPlayers.Length; i++)
		{
			aiSpecificInputs[i] = _aiPlayers.AIInputs[i].Value;
		}

		_toBuffer.Buffers = AcceptInput(_toBuffer.Length, _toBuffer.Buffers, localSpecificInputs);
		_aiPlayers.Buffers = AcceptInput(_aiPlayers.Length, _aiPlayers.Buffers, aiSpecificInputs);

		for (var i = 0; i < _toApply.Length; i++)
		{
			//Dequeue the oldest buffered input and write it to PlayerInput
			Queue<PlayerInput> queue = _toApply.Buffers[i].bufferContents;
			// An empty queue leaves PlayerInput as it was, so the last applied state persists for
			// this update.
			if (queue.Count < 1)
			{
				continue;
			}

			PlayerInput peek = queue.Peek();

			//update the queue of buffer contents and remove the peek'd one.
			_toApply.Buffers[i].bufferContents = queue;

			queue.Dequeue();
			// Only the oldest entry is applied per update, so inputs queued in a burst play back
			// one per update in the order they arrived.
			_toApply.Inputs[i] = peek;
		}

		// Only movement is replaced, so Blasting players keep their applied button states and can
		// steer.
		for (var i = 0; i < _toReAim.Length; i++)
		{
			PlayerInput updatedInput = _toReAim.Input[i];
			updatedInput.movement = _toReAim.LocalInputs[i].movement;
			_toReAim.Input[i] = updatedInput;
		}
	}

	/// <summary>
	/// For each buffer below InputBufferAmount entries, this fills lastDirection, stamps the frame
	/// as floor(Time.time*60) and resolves the button states against lastAdded. It enqueues only
	/// when the queue is empty or movement or some button state differs from lastAdded. lastAdded
	/// advances even when nothing is enqueued, so held times keep growing. When the queue is full,
	/// that update's input is dropped and lastAdded stays.
	/// </summary>
	private ComponentArray<InputBuffer> AcceptInput(int length, ComponentArray<InputBuffer> Buffers, PlayerInput[] CurrentInputs)
	{
		for (var i = 0; i < length; i++)
		{
			PlayerInput previousInputState = Buffers[i].lastAdded;
			Queue<PlayerInput> queue = Buffers[i].bufferContents;
			PlayerInput current = CurrentInputs[i];

			//Only buffer data if not already queueing the max number of inputs in the queue.
			if (queue.Count < CRBootstrap.Settings.InputBufferAmount)
			{
				//store last known nonNull direction
				if (current.movement == Vector2.zero)
				{
					// Zero movement inherits the previous lastDirection, so a stick at rest still
					// remembers the last direction it pointed.
					current.lastDirection = previousInputState.lastDirection;
				}
				else
				{
					current.lastDirection = current.movement;
				}

				//set frame data per buffer
				current.frame = (int)math.floor(Time.time * 60);

				//update buttonstates
				current.attackButtonState = resolveState(previousInputState.attackButtonState, current.attackButtonState);
				current.specialButtonState = resolveState(previousInputState.specialButtonState, current.specialButtonState);
				current.blockButtonState = resolveState(previousInputState.blockButtonState, current.blockButtonState);
				current.jumpButtonState = resolveState(previousInputState.jumpButtonState, current.jumpButtonState);
				//write changes out
				if (queue.Count < 1
					|| current.movement != previousInputState.movement
					|| current.attackButtonState.state != previousInputState.attackButtonState.state
					|| current.specialButtonState.state != previousInputState.specialButtonState.state
					|| current.blockButtonState.state != previousInputState.blockButtonState.state
					|| current.jumpButtonState.state != previousInputState.jumpButtonState.state)
				{
					//Do not rebuffer the same input, do rebuffer released states!
					queue.Enqueue(current);
				}

				// Stored whether or not it was enqueued, so the next comparison and heldTime build
				// on this update.
				Buffers[i].lastAdded = current;
			}

			Buffers[i].bufferContents = queue;
		}
		return Buffers;
	}

	/// <summary>
	/// Merges an incoming button state with the previous one. An unchanged state adds one fixed
	/// step to heldTime: with a fixedDeltaTime of 0.02, Held at 0.1 followed by Held gives 0.12.
	/// Changes not covered by the two rules below pass through as they came in.
	/// </summary>
	private PlayerInput.ButtonState resolveState(PlayerInput.ButtonState prev, PlayerInput.ButtonState current)
	{
		//Accumulate heldTime
		if (current.state == prev.state)
		{
			current.heldTime = prev.heldTime + Time.fixedDeltaTime;
			return current;
		}

		//Mark pressed time
		if (prev.state == PlayerInput.ButtonState.State.Null)
		{
			// Any state following Null becomes Pressed, for example Null followed by Held, with
			// heldTime reset to one fixed step.
			current.state = PlayerInput.ButtonState.State.Pressed;
			current.heldTime = Time.fixedDeltaTime;
		}

		//create duration where released registers
		if (prev.state == PlayerInput.ButtonState.State.Held)
		{
			// Any different state following Held becomes Released and keeps the incoming heldTime.
			current.state = PlayerInput.ButtonState.State.Released;
		}

		return current;
	}
}
