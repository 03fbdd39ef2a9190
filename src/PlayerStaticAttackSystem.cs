/*
 * Runs the short punch that PlayerAttackingSystem queues. Until its TTL expires, it drives the
 * entity at 10 units per second along the punch direction. While hasSpawned is negative, it probes
 * a small circle around the entity. An entity-backed collider yields an attack spawn, and a
 * collider without an entity yields a ground hit. After a hit, hasSpawned is set to 1 and the
 * probe stops. Spawns are collected and then made through PlayerAttackSpawnSystem.Attack and
 * GroundHitSpawnSystem.SpawnGroundHit after the loop.
 */
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine.Rendering;

public class PlayerStaticAttackSystem : ComponentSystem
{
    struct AttackingFilter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<Position2D> Positions;
        public ComponentArray<CapsuleCollider2D> Colliders;
        public ComponentDataArray<Velocity> Velocities;
        public ComponentArray<AnimatorComponent> Animators;
        public ComponentDataArray<PlayerStaticAttack> StaticAttacks;
        public SubtractiveComponent<HitLocked> _alreadyHit;
    }

    [Inject] private AttackingFilter _attacks;
    
    protected override void OnUpdate()
    {
        var attackSpawns = new List<PlayerAttackSpawnData>();
        var groundSpawns = new List<GroundHitSpawnData>();
        var time = Time.time;
        for (int i = 0; i < _attacks.Length; i++)
        {
            var att = _attacks.StaticAttacks[i];
            
            var sprFlipX = _attacks.Animators[i].anim.Sprite.FlipX;
            var flipMult = sprFlipX ? -1f : 1f;

            var dir = Vector2.zero;
            // A zero direction falls back to facing: a flipped sprite gives (-1, 0), otherwise (1,
            // 0).
            if (att.Direction == Vector2.zero)
            {
                dir = new Vector2(flipMult, 0f).normalized;
            }
            else
            {
                dir = att.Direction;
            }

            // After expiry the component is removed and this system no longer sets the velocity.
            if (time - att.StartedAt >= att.TTL)
            {
                PostUpdateCommands.RemoveComponent<PlayerStaticAttack>(_attacks.Entities[i]);
            }
            else
            {
                // The velocity is set on every active frame, including frames after the probe has
                // finished, which skip the rest through continue.
                _attacks.Velocities[i] = new Velocity(dir.normalized * 10f);
                
                var attackWasSpawned = false;
                
                var groundData = new GroundHitSpawnData();
                // If the probe finds nothing, hasSpawned stays -1 and the probe repeats on the
                // next frame until the TTL expires.
                if (att.hasSpawned < 0)
                {
                    // At most three colliders are examined. Slots the overlap leaves empty stay
                    // null and are skipped below.
                    var results = new Collider2D[3];
                    
                    Physics2D.OverlapCircleNonAlloc(_attacks.Positions[i].Value,
                        0.45f, results, CRBootstrap.Settings.groundMask | CRBootstrap.Settings.enemyMask | CRBootstrap.Settings.playerMask);

                    foreach (var hit in results)
                    {
                        if(hit == null || hit.gameObject == null)
                            continue;
                        
                        var entReference = hit.gameObject.GetComponent<GameObjectEntity>();
                        
                        if(entReference != null && entReference.Entity == _attacks.Entities[i])
                            continue;

                        
                        if (entReference != null)
                        {
                            
                            // Each other entity found adds its own spawn, so up to three attacks
                            // can come from one probe. Each sits at the puncher's position with
                            // radius 0.6 and damage 60, facing opposite the punch.
                            var attackData = new PlayerAttackSpawnData()
                            {
                                Damage = 60f,
                                originator = _attacks.Entities[i],
                                direction = -dir,
                                position = (Vector2)_attacks.Positions[i].Value,
                                Radius = 0.6f
                            };
                            attackWasSpawned = true;
                            att.hasSpawned = 1;
                            attackSpawns.Add(attackData);
                        }
                        else
                        {
                            // A collider without a GameObjectEntity counts as ground. The last
                            // such collider overwrites earlier ones, and it is used only when no
                            // entity was hit.
                            groundData = new GroundHitSpawnData
                            {
                                Damage = 40f,
                                Originator = _attacks.Entities[i],
                                normal = (Vector3)dir,
                                position = (Vector2)_attacks.Positions[i].Value,
                                strength = 0.61f
                            };
                        }

                        _attacks.StaticAttacks[i] = att;
                    }
                }
                else
                {
                    continue;
                }
                
                // groundData.Originator equals this entity only if a ground collider was recorded,
                // because a default GroundHitSpawnData holds the default Entity.
                if (attackWasSpawned == false && groundData.Originator == _attacks.Entities[i])
                {
                    groundSpawns.Add(groundData);
                    att.hasSpawned = 1;
                    _attacks.StaticAttacks[i] = att;
                }
            }
        }

        foreach (var attackData in attackSpawns)
        {
            PlayerAttackSpawnSystem.Attack(attackData);
        }
        
        foreach (var groundSpawn in groundSpawns)
        {
            GroundHitSpawnSystem.SpawnGroundHit(groundSpawn);
        }
    }
}
