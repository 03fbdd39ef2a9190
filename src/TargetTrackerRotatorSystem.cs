/*
 * Each frame, this system turns enemy eyeballs toward the nearest player in range and queues melee
 * blasts for enemies that can blast. It spins the eyes of non-flying enemies, lets staggered
 * enemies knock into nearby ones, and pushes formation eyes toward their goal. Data comes from
 * injected filters. Blast spawns are held in a list and fired only after every loop ends, and
 * AttackLanded components go through PostUpdateCommands so structural changes apply after the
 * update.
 */
using System;
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;

[UpdateBefore(typeof(KillEyeGuySystem))]
public class TargetTrackerRotatorSystem : ComponentSystem {
    [Inject] private SteeringEyeFilter _formation;
    [Inject] private PlayerFilter _players;
    [Inject] private EnemyFilter _enemies;
    [Inject] private StaggeredEnemyFilter _sEnemies;
    [Inject] private NonFlyingEnemyFilter _nonFlying;
    [Inject] private EntityManager em;

    protected override void OnUpdate() {
        var t = Time.time;
        var registeredEnemies = new List<Entity>();
        var spawns = new List<BlastSpawnData>();

        // Only flying enemies that are not staggered, exhausted, hit or locked reach this loop;
        // see EnemyFilter.
        for ( int i = 0; i < _enemies.Length; i++ ) {
            var nearestPlayer = Vector3.zero;
            float dist = Single.PositiveInfinity;
            var espos = _enemies.Transforms[i].position;

            _enemies.Enemies[i].isStunned = false;

            for ( int j = 0; j < _players.Length; j++ ) {
                var pos = _players.Transforms[j].position;
                // Vector2.Distance converts both positions, so z is ignored and range is measured
                // on the xy plane.
                var diff = Vector2.Distance(pos, espos);
                if ( diff < dist ) {
                    dist = diff;
                    nearestPlayer = pos;
                }
            }

            var tracked = false;

            const float maxrange = 30f;

            if ( dist <= maxrange ) {
                tracked = true;
                var dir = (espos - nearestPlayer + UnityEngine.Random.onUnitSphere * 0.5f).normalized;
                var rot = Quaternion.LookRotation(dir);

                // HasTarget still holds last frame's value here. A newly acquired target snaps
                // quickly and an existing one turns slowly: at 60 fps, Slerp covers about 0.167
                // versus 0.0167 of the remaining angle per frame.
                var rotationSpeed = _enemies.Enemies[i].HasTarget ? 1f : 10f;

                _enemies.Enemies[i].EyeBall.rotation = Quaternion.Slerp(_enemies.Enemies[i].EyeBall.rotation, rot, Time.deltaTime * rotationSpeed);

                var edir = (-_enemies.Enemies[i].EyeBall.forward).normalized;

                if ( _enemies.Enemies[i].CanBlast ) {
                    var mask = (int)CRBootstrap.Settings.playerMask | (int)CRBootstrap.Settings.groundMask;
                    var spawnData = new BlastSpawnData {
                        color = Color.red,
                        Damage = 10f,
                        direction = -edir,
                        isMelee = true,
                        parent = _enemies.Entities[i],
                        duration = 1f,
                        position = _enemies.Enemies[i].HitPoint,
                        maskLayers = mask,
                    };
                    spawns.Add(spawnData);
                    _enemies.Enemies[i].HasBlasted = true;
                }
            } else {
                // Out of range, the eye eases back to world forward at rate 5.
                _enemies.Enemies[i].EyeBall.rotation = Quaternion.Slerp(_enemies.Enemies[i].EyeBall.rotation, Quaternion.LookRotation(Vector3.forward), Time.deltaTime * 5f);
            }

            _enemies.Enemies[i].HasTarget = tracked;
        }

        for ( int i = 0; i < _nonFlying.Length; i++ ) {
            Vector3 v = _nonFlying.Velocities[i].asVector2().normalized;
            // A zero velocity normalizes to zero and takes the else branch. Either way the eye
            // spins three turns per second about x, signed by the axis: at dt 0.02 that is 21.6
            // degrees.
            if ( v.y < 0 ) {
                v = new Vector3(-1, 0, 0);
            } else if ( v.y >= 0 ) {
                v = new Vector3(1, 0, 0);
            }
            _nonFlying.Enemies[i].EyeBall.Rotate(v, Mathf.Sign(v.x) * 360 * 3 * Time.deltaTime, Space.Self);
        }

        for ( int i = 0; i < _sEnemies.Length; i++ ) {
            // Each hit enemy is recorded in registeredEnemies, so across all staggered enemies it
            // takes at most one AttackLanded per frame.
            registeredEnemies.Add(_sEnemies.Entities[i]);
            var pos = (Vector2)_sEnemies.Positions[i].Value;
            var staggered = _sEnemies.Staggereds[i];

            // Fixed at 5, so every hit here carries AttackStrength 10.
            staggered.StaggerStrength = 5.0f;

            for ( int j = 0; j < _enemies.Length; j++ ) {
                if ( registeredEnemies.Contains(_enemies.Entities[j]) ) {
                    continue;
                }

                var staggeree = _enemies.Positions[j];
                var diff = (Vector2)staggeree.Value - pos;
                // When an enemy is within 1.5 units, the staggered enemy bounces off it at the
                // same speed. Speed 4 with diff (1,0) gives velocity (-4,0).
                if ( diff.magnitude < 1.5f ) {
                    registeredEnemies.Add(_enemies.Entities[j]);
                    PostUpdateCommands.AddComponent(_enemies.Entities[j], new AttackLanded {
                        attacker = _sEnemies.Entities[i],
                        AttackStrength = staggered.StaggerStrength * 2,
                        direction = diff.normalized,
                        HitAt = t,
                        isProjectile = 0,
                        point = pos
                    });

                    var v = _sEnemies.Velocities[i].asVector2();
                    _sEnemies.Velocities[i] = new Velocity(-v.magnitude * diff.normalized);
                }

                _sEnemies.Enemies[i].isStunned = true;
            }

            _sEnemies.Staggereds[i] = staggered;
        }

        for ( int i = 0; i < _formation.Length; i++ ) {
            var goal = _formation.DesiredLocation[i];
            var currentpos = _formation.Positions[i].Value;

            var endpos = goal.position + goal.offset;

            // Velocity equals the whole gap, so speed scales with distance: 2 units off gives
            // speed 2.
            var diff = (Vector2)endpos - (Vector2)currentpos;
            _formation.Velocities[i] = new Velocity(diff); //this will always try to close the gap. 
            var pos = _formation.Transforms[i].position;
            // Position2D holds no z, so depth is copied from the goal onto the transform directly.
            pos.z = goal.offset.z + goal.position.z;
            _formation.Transforms[i].position = pos;
        }

        foreach ( var spawnData in spawns ) {
            GroundHitSpawnSystem.SpawnFireballHit(spawnData);
        }
    }

    /// <summary>
    /// The Subtractive fields exclude entities that have those components, and FlyingEnemies
    /// requires Flying.
    /// </summary>
    public struct EnemyFilter {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentArray<TargetTracker> Enemies;
        public ComponentArray<Transform> Transforms;
        public ComponentDataArray<Position2D> Positions;
        public ComponentDataArray<Flying> FlyingEnemies;
        public SubtractiveComponent<Staggered> _staggered;
        public SubtractiveComponent<Exhausted> _exhausteds;
        public SubtractiveComponent<AttackLanded> _al;
        public SubtractiveComponent<ThrowLanded> _fl;
        public SubtractiveComponent<HitLocked> _locked;
    }

    public struct NonFlyingEnemyFilter {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<Velocity> Velocities;
        public ComponentArray<TargetTracker> Enemies;
        public ComponentArray<Transform> Transforms;
        public SubtractiveComponent<HitLocked> Locked;
        public SubtractiveComponent<Flying> Flying;
    }

    public struct PlayerFilter {
        public readonly int Length;
        /// <summary>
        /// Never read; it only limits matches to entities with PlayerInput.
        /// </summary>
        ComponentDataArray<PlayerInput> _input;
        public ComponentArray<Transform> Transforms;
    }

    public struct StaggeredEnemyFilter {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentArray<TargetTracker> Enemies;
        public ComponentDataArray<Velocity> Velocities;
        public ComponentDataArray<Position2D> Positions;
        public ComponentDataArray<Staggered> Staggereds;
    }

    struct SteeringEyeFilter {
        public readonly int Length;
        public ComponentArray<TargetTracker> Aimers;
        public ComponentDataArray<Velocity> Velocities;
        public ComponentDataArray<Position2D> Positions;
        public ComponentDataArray<ITargetLocation> DesiredLocation;
        public ComponentDataArray<Flying> _currentlyFlying;
        public ComponentArray<Transform> Transforms;
    }
}
