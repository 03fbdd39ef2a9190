// Stand-in for the Rewired input package: players whose axes and buttons the host sets, and whose rumble is recorded.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public static class ReInput
	{
		public static readonly PlayerHelper players = new PlayerHelper();

		static ReInput()
		{
			Engine.FrameEnded += () => { foreach (var p in players.all.Values) p.EndFrame(); };
			Engine.Resetting += () => players.all.Clear();
		}

		public class PlayerHelper
		{
			internal readonly Dictionary<int, Player> all = new Dictionary<int, Player>();
			public Player GetPlayer(int playerId)
			{
				if (!all.TryGetValue(playerId, out var p)) all[playerId] = p = new Player(playerId);
				return p;
			}
		}
	}

	public class Player
	{
		readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		readonly HashSet<string> held = new HashSet<string>(), heldBefore = new HashSet<string>();
		public readonly int id;
		public bool isPlaying { get; set; } = true;

		// The rumble last asked of each motor (level and duration), and how often StopVibration was called.
		public readonly Dictionary<int, float> vibrationLevel = new Dictionary<int, float>();
		public readonly Dictionary<int, float> vibrationDuration = new Dictionary<int, float>();
		public int stopVibrationCount;

		internal Player(int id) { this.id = id; }

		// Host side: what the controller shows this frame.
		public void SetAxis(string name, float value) => axes[name] = value;
		public void SetButton(string name, bool down) { if (down) held.Add(name); else held.Remove(name); }
		internal void EndFrame() { heldBefore.Clear(); heldBefore.UnionWith(held); }

		public float GetAxisRaw(string actionName) => axes.TryGetValue(actionName, out var v) ? v : 0f;
		public bool GetButton(string actionName) => held.Contains(actionName);
		public bool GetButtonDown(string actionName) => held.Contains(actionName) && !heldBefore.Contains(actionName);
		public bool GetButtonUp(string actionName) => !held.Contains(actionName) && heldBefore.Contains(actionName);

		/// <summary>
		/// Only records the request so a test can read it back; no controller rumbles, unlike
		/// Rewired, which passes it to the player's joysticks.
		/// </summary>
		public void SetVibration(int motorIndex, float motorLevel, float duration)
		{
			vibrationLevel[motorIndex] = motorLevel;
			vibrationDuration[motorIndex] = duration;
		}
		public void StopVibration()
		{
			foreach (var m in new List<int>(vibrationLevel.Keys)) vibrationLevel[m] = 0f;
			stopVibrationCount++;
		}
	}

	public interface IControllerTemplate { }
	public interface IControllerTemplateAxis { }
}
