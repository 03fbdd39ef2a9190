/*
 * Resolves every landed hit and throw for one update, before PlayerDeathSystem runs. Each injected
 * group selects entities by which components they have or lack. OnUpdate walks the groups in a
 * fixed order: it hit-locks both sides of hits and throws, then applies stagger, stamina loss and
 * knockback according to the victim's state (idle, already staggered, dashing, blocking, thrown).
 * It then removes charging, Blasting and Fireballing components and spawns hit effects. Component
 * additions and removals go through PostUpdateCommands and only take effect after OnUpdate
 * returns, so every loop here still sees AttackLanded and ThrowLanded, and a local affected list
 * stands in for HitLocked queued earlier in the same update.
 */
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;

using Unity.Mathematics;
using Random = UnityEngine.Random;

/***
 * This system determines what's supposed to happen when a player gets hit
 * 
 * */

[UpdateBefore(typeof(PlayerDeathSystem))]
public class LandedAttackSystem : ComponentSystem
{

    /// <summary>
    /// Every entity with a landed attack and a position, whatever its state; its loop only
    /// hit-locks the two sides and then strips AttackLanded.
    /// </summary>
    private struct RemovalFilter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<AttackLanded> LandedAttacks;
        public ComponentDataArray<Position2D> Positions;
    }
    [Inject]
    private RemovalFilter _toRemove;

    /// <summary>
    /// Same as RemovalFilter but for ThrowLanded; its loop hit-locks thrower and victim and strips
    /// ThrowLanded.
    /// </summary>
    private struct ThrowRemovalFilter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<ThrowLanded> LandedAttacks;
        public ComponentDataArray<Position2D> Positions;
    }
    [Inject]
    private ThrowRemovalFilter _alsoToRemove;

    /// <summary>
    /// Victims of an attack who are not staggered, blocking, teching or dashing; each one gets a
    /// fresh Staggered.
    /// </summary>
    private struct CleanHitFilter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<AttackLanded> LandedAttacks;
        public ComponentDataArray<Stamina> Staminas;
        public SubtractiveComponent<Staggered> _s;
        public SubtractiveComponent<Blocking> _b;
        public SubtractiveComponent<Teching> _t;
        public SubtractiveComponent<Dashing> _d;
    }
    [Inject]
    private CleanHitFilter _nonStaggered;

    /// <summary>
    /// Victims already staggered, so their stagger is refreshed and strengthened instead of
    /// replaced; dodge-rolling and dashing entities are excluded.
    /// </summary>
    private struct StaggeredFilter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<AttackLanded> LandedAttacks;
        public ComponentDataArray<Stamina> Staminas;
        public ComponentDataArray<Staggered> Staggers;

        public SubtractiveComponent<DodgeRolling> _t;
        public SubtractiveComponent<Dashing> _d;
    }
    [Inject]
    private StaggeredFilter _staggered;

    /// <summary>
    /// Throw victims not yet staggered; the loop further limits them to entities the throw loop
    /// accepted during this update.
    /// </summary>
    private struct ThrowLandedFilter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<ThrowLanded> LandedAttacks;
        public ComponentDataArray<Stamina> Staminas;
        public ComponentDataArray<Velocity> Velocities;
        public SubtractiveComponent<Staggered> _alreadyStaggered;
    }
    [Inject]
    private ThrowLandedFilter _thrown;

    /// <summary>
    /// Blocking victims that are neither staggered nor dodge-rolling; Velocity is included because
    /// a blocked hit pushes them back.
    /// </summary>
    private struct BlockingFilter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<AttackLanded> LandedAttacks;
        public ComponentDataArray<Stamina> Staminas;
        public ComponentDataArray<Velocity> Velocities;

        public SubtractiveComponent<Staggered> _s;
        public SubtractiveComponent<DodgeRolling> _t;
        public ComponentDataArray<Blocking> _b;
    }
    [Inject]
    private BlockingFilter _blockers;

    /// <summary>
    /// Victims hit during a dash. Unlike the clean-hit groups, this one does not exclude Staggered,
    /// so its loop checks for it before adding one.
    /// </summary>
    private struct AttackingPlayers
    {
        public readonly int Length;
        public EntityArray Entities;

        public ComponentDataArray<AttackLanded> LandedAttacks;
        public ComponentDataArray<Velocity> Velocities;
        public ComponentDataArray<Dashing> Dashers;

        public ComponentDataArray<Stamina> Staminas;
        public SubtractiveComponent<DodgeRolling> _t;
    }
    [Inject]
    private AttackingPlayers _attacking;

    /// <summary>
    /// Staggered entities still holding AttackCharging; AttackLanded is not required, so any
    /// staggered entity loses the charge, not only one hit in this update.
    /// </summary>
    private struct AttackChargingFilter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<Staggered> Staggers;
        public ComponentDataArray<AttackCharging> Chargers;

        public SubtractiveComponent<DodgeRolling> _t;
    }
    [Inject]
    private AttackChargingFilter _a_chargers;
    /// <summary>
    /// Same as AttackChargingFilter, but for SpecialCharging.
    /// </summary>
    private struct SpecialChargingFilter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<Staggered> Staggers;
        public ComponentDataArray<SpecialCharging> Chargers;

        public SubtractiveComponent<DodgeRolling> _t;
    }
    [Inject]
    private SpecialChargingFilter _sp_chargers;

    /// <summary>
    /// Entities hit while Blasting that are neither hit-locked nor staggered.
    /// </summary>
    private struct BlastingFilter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<AttackLanded> LandedAttacks;
        public ComponentDataArray<Blasting> Blasters;
        public ComponentDataArray<Stamina> Staminas;
        public SubtractiveComponent<HitLocked> _locked;
        public SubtractiveComponent<Staggered> _staggered;
    }
    [Inject]
    private BlastingFilter _blasters;

    /// <summary>
    /// Like BlastingFilter but for Fireballing, and staggered entities are not excluded.
    /// </summary>
    private struct FireballingFilter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<AttackLanded> LandedAttacks;
        public ComponentDataArray<Fireballing> Fireballs;
        public ComponentDataArray<Stamina> Staminas;
        public SubtractiveComponent<HitLocked> _locked;
    }
    [Inject]
    private FireballingFilter _fireballers;

    /// <summary>
    /// Dashing entities with a ThrowLanded; their dash TTL is changed whether or not the throw was
    /// accepted.
    /// </summary>
    private struct DasherThrownFilter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<ThrowLanded> LandedAttacks;
        public ComponentDataArray<Dashing> Dashers;
    }
    [Inject]
    private DasherThrownFilter _thrownDashers;

    protected override void OnUpdate()
    {
        var em = World.Active.GetOrCreateManager<EntityManager>();

        // affected holds each entity hit-locked so far in this update, so an entity touched by two
        // hits, or both attacking and attacked, is locked once; thrown lists the throw victims
        // that passed the throw checks, for the thrown-stagger loop below.
        var affected = new List<Entity>();
        // Hits collected here get a coloured ground effect, and blocked hits get a flattened one,
        // after all component work is done.
        var groundSpawns = new List<AttackLanded>();
        var blockSpawns = new List<AttackLanded>();
        var thrown = new List<Entity>();

        //Clean hits
        for(int i = 0; i < _toRemove.Length; i++)
        {
            // A hit counts only when it is not self-inflicted and the victim still exists, has
            // Stamina and is not already hit-locked.
            if (_toRemove.LandedAttacks[i].attacker != _toRemove.Entities[i] &&
                em.Exists(_toRemove.Entities[i]) &&
                em.HasComponent<Stamina>(_toRemove.Entities[i]) &&
                !em.HasComponent<HitLocked>(_toRemove.Entities[i]))
            {
                // Skipping victims already in affected keeps a second AttackLanded on the same
                // entity from queuing a second HitLocked, which em.HasComponent cannot catch
                // before the commands run.
                if (em.Exists(_toRemove.LandedAttacks[i].attacker) && !affected.Contains(_toRemove.Entities[i]))               
                {
                    affected.Add(_toRemove.Entities[i]);

                    float strength = _toRemove.LandedAttacks[i].AttackStrength;
                    // Lock time grows by a third of a fixed step per point of strength, plus three
                    // steps, capped at 0.3 seconds: with strength 6 and a 0.02 fixed step it is (2
                    // + 3) × 0.02 = 0.1.
                    float lockTime = math.min((strength / 3f + 3f) * Time.fixedDeltaTime, 0.3f);

                    
                    // The lock point sits a quarter unit along the hit direction from the victim's
                    // position, and Scale is twice the lock time.
                    PostUpdateCommands.AddComponent(_toRemove.Entities[i], new HitLocked
                    {
                        point = (Vector2)_toRemove.Positions[i].Value + _toRemove.LandedAttacks[i].direction * 0.25f,
                        TTL = lockTime,
                        Scale = lockTime * 2,
                        StartedAt = Time.time
                    });

                    // Projectile hits lock only the victim; a melee attacker is frozen for the
                    // same time at the mirrored point, a quarter unit back from the victim's
                    // position.
                    if (_toRemove.LandedAttacks[i].isProjectile != 1)
                    {
                        if (em.Exists(_toRemove.LandedAttacks[i].attacker))
                        {
                            if (!em.HasComponent<HitLocked>(_toRemove.LandedAttacks[i].attacker))
                            {
                                if (!affected.Contains(_toRemove.LandedAttacks[i].attacker))
                                {
                                    affected.Add(_toRemove.LandedAttacks[i].attacker);

                                    PostUpdateCommands.AddComponent(_toRemove.LandedAttacks[i].attacker, new HitLocked
                                    {
                                        point = (Vector2)_toRemove.Positions[i].Value - _toRemove.LandedAttacks[i].direction * 0.25f,
                                        TTL = lockTime,
                                        Scale = lockTime * 2,
                                        StartedAt = Time.time
                                    });
                                }
                            }
                        }
                    }
                }
            } 
            // AttackLanded is stripped for every entity in the group, rejected hits included, but
            // only after OnUpdate, so the stagger and stamina loops below still read it.
            PostUpdateCommands.RemoveComponent<AttackLanded>(_toRemove.Entities[i]);
        }

        //Clean Throws
        for (int i = 0; i < _alsoToRemove.Length; i++)
        {
            var landedThrow = _alsoToRemove.LandedAttacks[i];
            // A throw lands only if it is not self-inflicted, the thrower is still Grabbing, and
            // the victim exists and is not already staggered, hit-locked or affected.
            if (_alsoToRemove.LandedAttacks[i].attacker != _alsoToRemove.Entities[i] &&
                em.HasComponent<Grabbing>(_alsoToRemove.LandedAttacks[i].attacker) &&
                em.Exists(_alsoToRemove.Entities[i]) &&
                !em.HasComponent<Staggered>(_alsoToRemove.Entities[i]) &&
                !em.HasComponent<HitLocked>(_alsoToRemove.Entities[i]) &&
                !affected.Contains(_alsoToRemove.Entities[i]))
            {
                CRBootstrap.Settings.PlayHitSound(30f);
                CRBootstrap.Settings.PlayLaunchSound(30f);
                affected.Add(_alsoToRemove.Entities[i]);
                thrown.Add(_alsoToRemove.Entities[i]);


                // Throws use a fixed lock of 0.3 seconds instead of one scaled by strength.
                float lockTime = 0.6f * 0.5f;
                PostUpdateCommands.AddComponent(_alsoToRemove.Entities[i], new HitLocked
                {
                    point = (Vector2)_alsoToRemove.Positions[i].Value + _alsoToRemove.LandedAttacks[i].direction * 0.25f,
                    TTL = lockTime,
                    Scale = lockTime * 2,
                    StartedAt = Time.time
                });

                if (em.Exists(_alsoToRemove.LandedAttacks[i].attacker))
                {
                    if (!em.HasComponent<HitLocked>(_alsoToRemove.LandedAttacks[i].attacker))
                    {
                        if (!affected.Contains(_alsoToRemove.LandedAttacks[i].attacker))
                        {
                            affected.Add(_alsoToRemove.LandedAttacks[i].attacker);
                            // The grab's TTL is zeroed and it is turned along the throw direction,
                            // queued with SetComponent, together with a lock on the thrower that
                            // outlasts the victim's by half a second.
                            var grabbing = em.GetComponentData<Grabbing>(_alsoToRemove.LandedAttacks[i].attacker);
                            grabbing.TTL = 0;
                            grabbing.direction = landedThrow.direction;
                            PostUpdateCommands.SetComponent(_alsoToRemove.LandedAttacks[i].attacker, grabbing);
                            PostUpdateCommands.AddComponent(_alsoToRemove.LandedAttacks[i].attacker, new HitLocked
                            {
                                point = (Vector2)_alsoToRemove.Positions[i].Value - _alsoToRemove.LandedAttacks[i].direction * 0.25f,
                                TTL = lockTime + 0.5f,
                                Scale = lockTime * 2,
                                StartedAt = Time.time
                            });
                        }
                    }
                }
            }
            // As with hits, ThrowLanded is removed whether or not the throw was accepted.
            PostUpdateCommands.RemoveComponent<ThrowLanded>(_alsoToRemove.Entities[i]);
        }

        //Clean hit to non-staggered
        for (int i = 0; i < _nonStaggered.Length; i++)
        {
            var landed = _nonStaggered.LandedAttacks[i];
            var stamina = _nonStaggered.Staminas[i];

            // Stagger time is half of strength times the victim's stagger coefficient, clamped to
            // 0.5–2 seconds: strength 6 with a coefficient of 1 gives 3, clamped to 2.
            var s = new Staggered
            {
                staggerDir = landed.direction,
                TTL = math.clamp(landed.AttackStrength * stamina.staggerCoefficient() * 0.5f, 0.5f, 2f),
                LastHit = landed.LastHit,
                StartedAt = landed.HitAt,
                StaggerStrength = landed.AttackStrength * stamina.staggerCoefficient()
            };
            // Stamina drops by the attack strength but never below minus its maximum, and the
            // outer min means a negative strength cannot raise it: 10 stamina hit for 15 with a
            // maximum of 100 ends at -5.
            stamina.currentStamina = math.min(math.max(stamina.currentStamina - landed.AttackStrength, -stamina.maxStamina), stamina.currentStamina);
            _nonStaggered.Staminas[i] = stamina;
            PostUpdateCommands.AddComponent(_nonStaggered.Entities[i], s);
            groundSpawns.Add(landed);
        }

        for (int i = 0; i < _staggered.Length; i++)
        {
            var landed = _staggered.LandedAttacks[i];
            var stagger = _staggered.Staggers[i];
            var stamina = _staggered.Staminas[i];
            stamina.currentStamina = math.min(math.max(stamina.currentStamina - landed.AttackStrength, -stamina.maxStamina), stamina.currentStamina);
            _staggered.Staminas[i] = stamina;

            // An existing stagger is redirected and its timer restarted rather than extended,
            // while its strength keeps adding up, so repeated hits build toward the threshold of
            // 10 used by StaggerBounceSystem.
            stagger.staggerDir = landed.direction;
            stagger.LastHit = landed.HitAt;
            stagger.TTL = math.clamp(landed.AttackStrength * stamina.staggerCoefficient() * 0.5f, 0.5f, 2f);
            stagger.StaggerStrength += landed.AttackStrength * stamina.staggerCoefficient();
            groundSpawns.Add(landed);
            _staggered.Staggers[i] = stagger;
        }

        for (int i = 0; i < _attacking.Length; i++)
        {
            var landed = _attacking.LandedAttacks[i];
            var stamina = _attacking.Staminas[i];

            // A dashing victim loses only half the strength, floored at -100 rather than at its
            // maximum.
            stamina.currentStamina = math.min(math.max(stamina.currentStamina - landed.AttackStrength * 0.5f, -100), stamina.currentStamina);
            // The dash breaks on any melee hit, on a hit that empties stamina, on an attacker
            // without Stamina, or on a hit whose direction has a positive dot product with the
            // dash; a projectile meeting the dash head-on, such as direction (1,0) against dash
            // (-1,0) with a dot of -1, only drains stamina.
            if (landed.isProjectile == 0 ||
                stamina.currentStamina <= 0||
                !em.HasComponent<Stamina>(landed.attacker) ||
                math.dot(_attacking.LandedAttacks[i].direction, _attacking.Dashers[i].dashDirection) > 0)
            {
                var dc = _attacking.Dashers[i];
                dc.TTL = 0;
                // Breaking the dash replaces the velocity with a knockback of twice the strength
                // along the hit direction.
                _attacking.Velocities[i] = new Velocity { Value = _attacking.LandedAttacks[i].direction * _attacking.LandedAttacks[i].AttackStrength * 2 };
                _attacking.Dashers[i] = dc;

                // This check is needed because the group does not exclude Staggered; it sees only
                // components present before this update.
                if (!em.HasComponent<Staggered>(_attacking.Entities[i]))
                {
                    var s = new Staggered
                    {
                        staggerDir = landed.direction,
                        TTL = math.clamp(landed.AttackStrength * stamina.staggerCoefficient() * 0.5f, 0.5f, 2f),
                        LastHit = landed.LastHit,
                        StartedAt = landed.HitAt,
                        StaggerStrength = landed.AttackStrength * stamina.staggerCoefficient()
                    };
                    PostUpdateCommands.AddComponent(_attacking.Entities[i], s);
                }

            }
            // Stamina is written back on both branches.
            _attacking.Staminas[i] = stamina;
        }

        // An entity staggered during this update is only picked up on a later update, once its
        // queued Staggered has been added.
        for (int i = 0; i < _a_chargers.Length; i++)
        {
            PostUpdateCommands.RemoveComponent<AttackCharging>(_a_chargers.Entities[i]);
        }

        for (int i = 0; i < _sp_chargers.Length; i++)
        {
            PostUpdateCommands.RemoveComponent<SpecialCharging>(_sp_chargers.Entities[i]);
        }

        for(int i = 0; i < _blasters.Length; i++)
        {
            var stamina = _blasters.Staminas[i];
            var landed = _blasters.LandedAttacks[i];
            // Being hit while Blasting costs double the strength in stamina, floored at minus the
            // maximum, and removes Blasting.
            stamina.currentStamina = math.min(math.max(stamina.currentStamina - landed.AttackStrength*2, -stamina.maxStamina), stamina.currentStamina);
            _blasters.Staminas[i] = stamina;
            PostUpdateCommands.RemoveComponent<Blasting>(_blasters.Entities[i]);

        }

        for (int i = 0; i < _fireballers.Length; i++)
        {
            var stamina = _fireballers.Staminas[i];
            var landed = _fireballers.LandedAttacks[i];
            // Fireballing costs the same double strength and is removed the same way.
            stamina.currentStamina = math.min(math.max(stamina.currentStamina - landed.AttackStrength * 2, -stamina.maxStamina), stamina.currentStamina);
            _fireballers.Staminas[i] = stamina;
            PostUpdateCommands.RemoveComponent<Fireballing>(_fireballers.Entities[i]);
        }

        for (int i = 0; i < _blockers.Length; i++)
        {
            var landed = _blockers.LandedAttacks[i];
            var vel = _blockers.Velocities[i].asVector2();
            var stamina = _blockers.Staminas[i];

            if (em.HasComponent<Grabbing>(_blockers.Entities[i])) //If you get hit while blocking during a grab, the block breaks into a stagger
            {
                PostUpdateCommands.RemoveComponent<Blocking>(_blockers.Entities[i]);
                PostUpdateCommands.AddComponent(_blockers.Entities[i], new Staggered
                {
                    staggerDir = landed.direction,
                    TTL = math.clamp(landed.AttackStrength * stamina.staggerCoefficient() * 0.5f, 0.5f, 2f),
                    LastHit = landed.LastHit,
                    StartedAt = landed.HitAt,
                    StaggerStrength =  landed.AttackStrength * stamina.staggerCoefficient() 
                });
            }
            // Blocked projectiles cost double strength and blocked melee a quarter, both floored
            // at minus twice the strength rather than the stamina maximum: a melee hit of strength
            // 10 takes 50 stamina to 47.5, and a projectile of strength 10 takes 5 stamina to -15.
            if (landed.isProjectile == 1)
            {
                stamina.currentStamina = math.min(math.max(stamina.currentStamina - landed.AttackStrength * 2, -landed.AttackStrength*2), stamina.currentStamina);
            } else
                stamina.currentStamina = math.min(math.max(stamina.currentStamina - landed.AttackStrength * 0.25f, -landed.AttackStrength * 2), stamina.currentStamina);
            _blockers.Staminas[i] = stamina;

            // The block pushes the blocker along the normalized hit direction at strength times
            // stagger coefficient, added to its current velocity.
            vel += landed.direction.normalized * landed.AttackStrength * stamina.staggerCoefficient();
            _blockers.Velocities[i] = new Velocity { Value = vel };
            blockSpawns.Add(landed);
        }

        for (int i = 0; i < _thrown.Length; i++)
        {
            // Only throws accepted by the throw loop stagger their victim; the others just lose
            // ThrowLanded.
            if (!thrown.Contains(_thrown.Entities[i]))
                continue;
            var landed = _thrown.LandedAttacks[i];
            var stamina = _thrown.Staminas[i];

            // Thrown victims get a fixed two-second stagger of strength 20, above the threshold of
            // 10 that StaggerBounceSystem treats as a big bounce.
            var s = new Staggered
            {
                staggerDir = landed.direction,
                TTL = 2,
                LastHit = landed.LastHit,
                StartedAt = landed.HitAt,
                StaggerStrength = 20
            };
            stamina.currentStamina = math.min(math.max(stamina.currentStamina - landed.AttackStrength, -stamina.maxStamina), stamina.currentStamina);
            _thrown.Staminas[i] = stamina;
            PostUpdateCommands.AddComponent(_thrown.Entities[i], s);
        }

        for (int i = 0; i < _thrownDashers.Length; i++)
        {
            var d = _thrownDashers.Dashers[i];
            // Dash TTL is set to -1 for every dasher with ThrowLanded, whether or not the throw
            // was accepted.
            d.TTL = -1;
            _thrownDashers.Dashers[i] = d;
        }

        //Spawn the hit effects

        foreach (var spawn in groundSpawns)
        {
            // The effect is turned so its up axis points along the hit direction, and it is tinted
            // with the attacker's PlayerColor when both that colour and a ColorSprite exist.
            var gobj = GroundHitSpawnSystem.SpawnPlayerHit((Vector2)spawn.point, Quaternion.LookRotation(Vector3.forward, spawn.direction));
            if (em.HasComponent<PlayerColor>(spawn.attacker))
            {
                var pcolor = em.GetComponentData<PlayerColor>(spawn.attacker);
                var cgo = gobj.GetComponent<ColorSprite>();
                if (cgo != null)
                {
                    cgo.SetColor(pcolor.Value);
                }
            }
        }

        foreach (var spawn in blockSpawns)
        {
            // Block effects face against the hit and are squashed to a flat 2 by 0.3 shape.
            var gobj = GroundHitSpawnSystem.SpawnPlayerHit((Vector2)spawn.point, Quaternion.LookRotation(Vector3.forward, -spawn.direction));
            gobj.transform.localScale = new Vector3(2, 0.3f, 1);
        }
    }
}
