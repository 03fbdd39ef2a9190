/*
 * Runs trumpet enemy AI each update after PlayerAttackCleanupSystem. Flying trumpets are steered
 * toward their target location. Free trumpets aim at the nearest player, get Flying added, and
 * step through Idle, Aiming, Preshoot and Shooting on randomised timers. Hit, thrown and staggered
 * trumpets are forced to Stunned. Shots raised by AimAtPlayer.OnShoot are collected during the
 * trumpet loop and spawned at the end. Structural changes go through PostUpdateCommands so the
 * injected arrays stay valid while they are iterated.
 */
using UnityEngine;
using Unity.Entities;
using System.Collections.Generic;
using UnityEngine.Serialization;

[UpdateAfter(typeof(PlayerAttackCleanupSystem))]
public class TrumpetAISystem : ComponentSystem {

	GameObject spawnPrefab;

	struct PlayerFilter
	{
		public readonly int Length;
		public readonly ComponentDataArray<Position2D> Positions;
		public readonly ComponentDataArray<PlayerInput> LocalPlayer;

	}

	/// <summary>
	/// Trumpets free to act: any that are exhausted, staggered, thrown, hit or hit-locked are
	/// excluded.
	/// </summary>
	struct TrumpetAIFilter
	{
		public readonly int Length;
		public EntityArray Entities;
		public ComponentArray<AimAtPlayer> Aimers;
		public ComponentDataArray<Position2D> Positions;
		public ComponentDataArray<Velocity> Velocities;
		public ComponentArray<AvatarPositionComponent> Jigglers;
		public ComponentDataArray<GroundDistanceData> GroundDistance;
		public SubtractiveComponent<Exhausted> Exhausteds;
		public SubtractiveComponent<Staggered> Staggered;		
		public SubtractiveComponent<ThrowLanded> _tl;
		public SubtractiveComponent<AttackLanded> _al;
		public SubtractiveComponent<HitLocked> _locked;
	}

	struct HitTrumpetFilter 
	{
		public readonly int Length;
		public ComponentArray<AimAtPlayer> Aimers;
		public ComponentDataArray<AttackLanded> LandedAttacks;
		public ComponentDataArray<Velocity> Velocities;
	}

	struct ThrownTrumpetFilter 
	{
		public readonly int Length;
		public ComponentArray<AimAtPlayer> Aimers;
		public ComponentDataArray<ThrowLanded> LandedAttacks;
		public ComponentDataArray<Velocity> Velocities;
	}


	/// <summary>
	/// Trumpets with Flying and a target location; their velocity is set straight toward that
	/// location.
	/// </summary>
	struct SteeringTrumpetFilter
	{
		public readonly int Length;
		public ComponentArray<AimAtPlayer> Aimers;
		public ComponentDataArray<Velocity> Velocities;
		public ComponentDataArray<Position2D> Positions;
		public ComponentDataArray<ITargetLocation> DesiredLocation;
		public ComponentDataArray<Flying> _currentlyFlying;
	}

	struct StaggeredTrumpetFilter 
	{
		public readonly int Length;
		public readonly EntityArray Entities;
		public ComponentArray<AimAtPlayer> Aimers;
		public ComponentArray<Transform> Transforms;
		public ComponentArray<Rigidbody2D> Rigidbodies;
		public ComponentDataArray<Staggered> Staggers;
		public ComponentDataArray<Stamina> Staminas;
		public ComponentArray<AvatarPositionComponent> Jigglers;
		public ComponentDataArray<Velocity> Velocities;
	}

	[InjectAttribute]
	PlayerFilter _players;
	[InjectAttribute]
	TrumpetAIFilter _trumpets;
	[InjectAttribute]
	HitTrumpetFilter _hitTrumpets;
	[InjectAttribute]
	ThrownTrumpetFilter _thrownTrumpets;
	[InjectAttribute]
	SteeringTrumpetFilter _formation;
	[InjectAttribute]
	StaggeredTrumpetFilter _staggeredTrumpets;

	[InjectAttribute]
	EntityManager em;

	ContactFilter2D filter;

	protected override void OnUpdate() {
		filter = new ContactFilter2D ();
		filter.SetLayerMask (CRBootstrap.Settings.enemyMask);
		var shotsToSpawn = new List<BlastSpawnData>();
		for (var i = 0; i < _formation.Length; i++) {
			var destination = _formation.DesiredLocation [i];
			var pos = _formation.Positions [i].Value;
			// Velocity equals the whole remaining offset, so speed shrinks as the trumpet nears
			// its target; 3 units away gives speed 3.
			Vector2 offset = (Vector2)(destination.position + destination.offset) - ((Vector2)(pos));
			_formation.Velocities [i] = new Velocity (offset);
		}

		for (var i = 0; i < _trumpets.Length; i++) {
			var curTrumpet = _trumpets.Aimers [i];
			if (spawnPrefab == null) {
				spawnPrefab = curTrumpet.bullet;
			}
			Vector2 aimDir = Vector2.zero;
			float nearest = Mathf.Infinity;
			for(var j = 0; j < _players.Length; j++)
			{ 
				var dist = Vector2.Distance(_players.Positions[j].Value, _trumpets.Positions[i].Value);
				if(dist < nearest)
				{
					nearest = dist;
					// The aim vector points from the nearest player to the trumpet.
					aimDir = _trumpets.Positions[i].Value - _players.Positions[j].Value;
				}
			}

				// With no players aimDir stays zero, so the previous target is kept, and nearest
				// stays infinite, so Idle never moves to Aiming.
				if(aimDir != Vector2.zero)
				{
					curTrumpet.target = aimDir.normalized;
				}

			if (curTrumpet.state != AimAtPlayer.TrumpetState.Stunned) {
				// Checking first keeps Flying from being queued again for an entity that already
				// has it.
				if (!em.HasComponent<Flying> (_trumpets.Entities [i])) {
					PostUpdateCommands.AddComponent<Flying> (_trumpets.Entities [i], new Flying ());
				}
			}

			// Clearing EmitShot here makes each OnShoot event yield exactly one queued shot.
			if (curTrumpet.EmitShot) {
				curTrumpet.EmitShot = false;
				shotsToSpawn.Add (curTrumpet.shotToSpawn);
			}
		
			curTrumpet.changeTimer -= Time.deltaTime;
			// State cycle: Stunned to Idle, Idle to Aiming when a player is within 10 units,
			// Aiming to Preshoot, Preshoot to Shooting, Shooting to Idle; each step resets
			// changeTimer with up to 0.2 s of random extra time.
			if (curTrumpet.changeTimer < 0.0f) {
				if (curTrumpet.state == AimAtPlayer.TrumpetState.Stunned) {
					curTrumpet.state = AimAtPlayer.TrumpetState.Idle;
					curTrumpet.changeTimer = 0.5f + Random.Range (0.0f, 0.2f);
				} else if (curTrumpet.state == AimAtPlayer.TrumpetState.Idle) {
					curTrumpet.changeTimer = 0.5f + Random.Range (0.0f, 0.2f);
					if (nearest < 10.0f) {
						curTrumpet.state = AimAtPlayer.TrumpetState.Aiming;
						curTrumpet.changeTimer = 1.5f + Random.Range (0.0f, 0.2f);
					}
				} else if (curTrumpet.state == AimAtPlayer.TrumpetState.Aiming) {
					curTrumpet.state = AimAtPlayer.TrumpetState.Preshoot;
					curTrumpet.changeTimer = 0.5f + Random.Range (0.0f, 0.2f);
				}else if (curTrumpet.state == AimAtPlayer.TrumpetState.Preshoot ) {
					curTrumpet.state = AimAtPlayer.TrumpetState.Shooting;
					curTrumpet.changeTimer = 1.0f + Random.Range (0.0f, 0.2f);
					// Keeps Preshoot's skull sprite for up to a second of Shooting; a shot cuts
					// this to 0.1 s.
					curTrumpet.changeBackTimer = 1.0f;
				} else if (curTrumpet.state == AimAtPlayer.TrumpetState.Shooting) {
					curTrumpet.state = AimAtPlayer.TrumpetState.Idle;
					curTrumpet.changeTimer = 0.5f + Random.Range (0.0f, 0.2f);
				}
				else {

				}
			} else {
				// Between transitions, Preshoot and Stunned trumpets shake within 0.05 units and
				// all others sit still.
				if (curTrumpet.state == AimAtPlayer.TrumpetState.Preshoot || curTrumpet.state == AimAtPlayer.TrumpetState.Stunned) {
					_trumpets.Jigglers [i].offset = Random.insideUnitCircle * 0.05f;
				} else {
					_trumpets.Jigglers [i].offset = Vector3.zero;
				}
			}
		}

		for (var i = 0; i < _hitTrumpets.Length; i++) {
			var ld = _hitTrumpets.LandedAttacks [i];
			// Knockback is the attack direction scaled by strength times 0.6; a direction of
			// length 1 with strength 10 gives speed 6.
			_hitTrumpets.Velocities [i] = new Velocity (ld.direction * ld.AttackStrength * 0.6f);
			_hitTrumpets.LandedAttacks [i] = ld;
			_hitTrumpets.Aimers [i].state = AimAtPlayer.TrumpetState.Stunned;
			// AttackLanded keeps this trumpet out of the main loop, so the timer is reset every
			// update and only counts down once that component is gone.
			_hitTrumpets.Aimers [i].changeTimer = 0.5f;
		}

		for (var i = 0; i < _thrownTrumpets.Length; i++) {
			var ld = _thrownTrumpets.LandedAttacks [i];
			_thrownTrumpets.LandedAttacks [i] = ld;
			_thrownTrumpets.Aimers [i].state = AimAtPlayer.TrumpetState.Stunned;
			_thrownTrumpets.Aimers [i].changeTimer = 0.5f;
		}

		for (var i = 0; i < _staggeredTrumpets.Length; i++) {
			_staggeredTrumpets.Aimers [i].state = AimAtPlayer.TrumpetState.Stunned;
			var grounded = em.HasComponent<Grounded>(_staggeredTrumpets.Entities[i]);
			_staggeredTrumpets.Aimers[i].grounded = grounded;
			var stamina = _staggeredTrumpets.Staminas[i];
			// A grounded staggered trumpet with stamina at or below zero has its entity destroyed
			// and is flagged isDead, so AimAtPlayer plays the death effects and removes the
			// GameObject.
			if (grounded && stamina.currentStamina <= 0.0f) {
				PostUpdateCommands.DestroyEntity(_staggeredTrumpets.Entities[i]);
				_staggeredTrumpets.Aimers[i].isDead = true;
			}
			_staggeredTrumpets.Aimers [i].changeTimer = 0.5f;

			if (!em.HasComponent<HitLocked>(_staggeredTrumpets.Entities[i]))
			{
				_staggeredTrumpets.Jigglers [i].offset = Random.insideUnitCircle * 0.05f;
			}
		}

		foreach (var shot in shotsToSpawn)
		{
			if(spawnPrefab != null)
				BlastSpawnSystem.FireballAlt(shot, spawnPrefab);
		}
	}
}
