using System;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using TMPro;
using Unity.Entities;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: loads one level with two local players, plays their controllers frame by frame (walk,
/// punch, block, special, walk off the edge) and prints what the game's systems did.
/// </summary>
public static class Program
{
	static readonly Type[] States = {
		typeof(AwaitingInput), typeof(Grounded), typeof(AttackCharging), typeof(PlayerStaticAttack), typeof(Dashing),
		typeof(SpecialCharging), typeof(Blasting), typeof(Fireballing), typeof(Blocking), typeof(Grabbing),
		typeof(HitLocked), typeof(Staggered), typeof(Exhausted), typeof(PlayerDeath)
	};

	public static void Main()
	{
		Engine.Reset();
		Engine.RegisterScene(1, () => Level.Build(2));
		SceneManager.LoadScene(1);
		Engine.Step();
		// The colours the two people picked.
		foreach (var p in UnityEngine.Object.FindObjectsOfType<LocalPlayerDataComponent>())
			p.Color = CRBootstrap.Settings.PlayerColors[p.ControllerId];

		var effects = new Dictionary<Type, string> {
			{ typeof(BlastVisuals), "a beam charges" }, { typeof(PostBeamStyler), "the beam fires" },
			{ typeof(SmallBlastVisuals), "a fireball flies" }, { typeof(FireballHitVisuals), "a blast hits" }
		};
		var counted = effects.Keys.ToDictionary(t => t, t => 0);
		var seen = new Dictionary<string, HashSet<Type>>();
		var avatars = new Dictionary<string, Entity>();
		string banner = "";
		for (int frame = 1; frame <= 1200 && !Engine.QuitRequested; frame++) {
			var players = UnityEngine.Object.FindObjectsOfType<LocalPlayerDataComponent>().OrderBy(p => p.ControllerId).ToArray();
			Drive(frame, players);
			Engine.Step();

			var em = World.Active.GetOrCreateManager<EntityManager>();
			foreach (var p in players) {
				string who = "P" + (p.ControllerId + 1);
				if (!em.Exists(p.Avatar)) continue;
				var pos = em.GetComponentData<Position2D>(p.Avatar).Value;
				if (!avatars.TryGetValue(who, out var known) || known != p.Avatar) {
					avatars[who] = p.Avatar;
					seen[who] = new HashSet<Type>();
					Console.WriteLine($"frame {frame,3}: {who} spawns at ({pos.x:0.0}, {pos.y:0.0}) as {ColorNamer.GetName(p.Color)}, {p.remainingLives} lives left");
				}
				foreach (var state in States) {
					bool has = em.HasComponent(p.Avatar, state);
					if (has && seen[who].Add(state)) {
						var stamina = em.GetComponentData<Stamina>(p.Avatar).currentStamina;
						string extra = state == typeof(PlayerDeath) ? $" - knocked out at ({pos.x:0.0}, {pos.y:0.0})" : "";
						Console.WriteLine($"frame {frame,3}: {who} enters {state.Name} (stamina {stamina:0.#}){extra}");
					}
					else if (!has) seen[who].Remove(state);
				}
			}

			foreach (var effect in effects) {
				int count = UnityEngine.Object.FindObjectsOfType<Component>().Count(c => c.GetType() == effect.Key);
				if (count > counted[effect.Key]) Console.WriteLine($"frame {frame,3}: {effect.Value}");
				counted[effect.Key] = count;
			}

			var text = string.Join(" ", UnityEngine.Object.FindObjectOfType<WinnerIndicator>().GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text));
			if (text.Trim() != "" && text != banner) {
				banner = text;
				Console.WriteLine($"frame {frame,3}: banner reads \"{banner}\"");
			}
			if (CRBootstrap.Settings.gameOver) {
				Console.WriteLine($"frame {frame,3}: game over");
				break;
			}
		}
	}

	static readonly Type[] Busy = {
		typeof(AttackCharging), typeof(PlayerStaticAttack), typeof(Dashing), typeof(SpecialCharging), typeof(Blasting),
		typeof(Fireballing), typeof(Blocking), typeof(Grabbing), typeof(HitLocked), typeof(Staggered), typeof(ShouldBlast),
		typeof(ShouldFireball)
	};
	static int step, stepStart = -1, freeFrames;

	/// <summary>
	/// Both controllers, as two people would play them, one step after another: each step starts once both
	/// fighters are free to act, and looks at where the fighters are.
	/// </summary>
	static void Drive(int frame, LocalPlayerDataComponent[] players)
	{
		var p1 = ReInput.players.GetPlayer(0);
		var p2 = ReInput.players.GetPlayer(1);
		foreach (var p in new[] { p1, p2 }) {
			p.SetAxis("Horizontal", 0);
			foreach (var b in new[] { "Jump", "Attack", "Block", "Special" }) p.SetButton(b, false);
		}
		var em = World.Active.GetOrCreateManager<EntityManager>();
		if (players.Length < 2 || !players.All(p => em.Exists(p.Avatar))) return;
		var a1 = players[0].Avatar;
		var a2 = players[1].Avatar;
		float x1 = em.GetComponentData<Position2D>(a1).Value.x;
		float x2 = em.GetComponentData<Position2D>(a2).Value.x;
		float toward = Mathf.Sign(x2 - x1);
		bool free = !Busy.Any(t => em.HasComponent(a1, t) || em.HasComponent(a2, t)) && em.HasComponent<Grounded>(a1) && em.HasComponent<Grounded>(a2);
		freeFrames = free ? freeFrames + 1 : 0;
		if (stepStart < 0) {
			if (freeFrames < 5) return;
			stepStart = frame;
		}
		int t0 = frame - stepStart;
		bool done;
		switch (step) {
			case 0: // both have landed: each presses a button to say they are ready
				done = t0 >= 2;
				p1.SetButton("Jump", true);
				p2.SetButton("Jump", true);
				break;
			case 1: // walk up to each other
				done = Mathf.Abs(x2 - x1) <= 0.8f;
				p1.SetAxis("Horizontal", toward);
				p2.SetAxis("Horizontal", -toward);
				break;
			case 2: // P1 taps attack toward P2: a punch
				done = t0 >= 3;
				p1.SetAxis("Horizontal", toward);
				p1.SetButton("Attack", true);
				break;
			case 3: // P2 backs off
				done = Mathf.Abs(x2 - x1) >= 1.5f;
				p2.SetAxis("Horizontal", toward);
				break;
			case 5: // stand about two units apart, then hold still
				float d = Mathf.Abs(x2 - x1);
				if (d < 1.5f) p2.SetAxis("Horizontal", toward);
				else if (d > 2.2f) p1.SetAxis("Horizontal", d > 4f || t0 % 4 == 0 ? toward : 0);
				bool still = em.GetComponentData<Velocity>(a1).asVector2().magnitude < 0.1f && em.GetComponentData<Velocity>(a2).asVector2().magnitude < 0.1f;
				done = d >= 1.5f && d <= 2.2f && still;
				break;
			case 4: // P2 holds block while P1 walks up and punches
				done = t0 >= 60;
				p2.SetButton("Block", true);
				bool close = Mathf.Abs(x2 - x1) <= 0.8f;
				p1.SetAxis("Horizontal", toward);
				p1.SetButton("Attack", close && t0 % 20 < 3);
				break;
			case 6: // P1 holds special 0.8 s toward P2: a beam
				done = t0 >= 46;
				p1.SetAxis("Horizontal", t0 >= 10 ? toward : 0);   // aimed once charging, so P1 stands still
				p1.SetButton("Special", t0 < 40);
				break;
			case 7: // P2 taps special toward P1: a fireball
				done = t0 >= 14;
				p2.SetAxis("Horizontal", -toward);
				p2.SetButton("Special", t0 < 8);
				break;
			default: // P2 walks away from P1, off the edge
				done = false;
				p2.SetAxis("Horizontal", toward);
				break;
		}
		if (done) {
			step++;
			stepStart = -1;
		}
	}
}
