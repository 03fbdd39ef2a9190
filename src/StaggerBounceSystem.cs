/*
 * Turns staggered players' collisions into bounces once LandedAttackSystem has resolved the
 * update's hits. Airborne staggered players that touched something this frame have their velocity
 * reflected, are slowed unless strongly staggered, and may be hit-locked briefly. Grounded
 * staggered players are relaunched off the ground or slowed by friction. Both loops halve
 * StaggerStrength on each pass, so a stagger fades unless new hits add to it, and hit-locked or
 * thrown players are skipped. Effects are gathered in two lists and spawned after the component
 * writes, and UnBounceSystem removes CanRecover from anyone no longer staggered.
 */
using System;
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;
using UnityEngine.UI;

using Unity.Mathematics;
using Random = UnityEngine.Random;

/***
 * This system handles the bouncing of staggered players off walls and ground.
 * */
[UpdateAfter(typeof(LandedAttackSystem))]
public class StaggerBounceSystem : ComponentSystem
{
    /// <summary>
    /// Staggered players in the air, not hit-locked and not mid-throw, whose ContactGatherer
    /// reports this frame's contacts.
    /// </summary>
    private struct ToBouncePlayers
    {
        public readonly int Length;
        public EntityArray Entities;
        public readonly ComponentArray<ContactGatherer> Colliders;
        public ComponentDataArray<Position2D> Positions;
        public ComponentDataArray<Stamina> Staminas;
        public ComponentDataArray<Staggered> Staggers;
        public ComponentDataArray<Velocity> Velocities;

        public SubtractiveComponent<Grounded> _grounded;
        public SubtractiveComponent<HitLocked> _locked;
        public SubtractiveComponent<ThrowLanded> _thrown;
    }
    [Inject]
    private ToBouncePlayers _toBounce;

    /// <summary>
    /// Staggered players on the ground, with the same exclusions.
    /// </summary>
    private struct GroundBounce
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<Grounded> Groundeds;
        public ComponentDataArray<Staggered> Staggers;
        public ComponentDataArray<Position2D> Positions;
        public ComponentDataArray<Stamina> Staminas;
        public ComponentDataArray<Velocity> Velocities;

        public SubtractiveComponent<HitLocked> _locked;
        public SubtractiveComponent<ThrowLanded> _thrown;
    }
    [Inject]
    private GroundBounce _groundedBouncers;

    protected override void OnUpdate()
    {
        var em = World.Active.GetOrCreateManager<EntityManager>();
        var timeNow = Time.time;

        var bigSpawnBounces = new List<GroundHitSpawnData>();
        var smallSpawnBounces = new List<GroundHitSpawnData>();
        for (int i = 0; i < _toBounce.Length; i++)
        {
            Vector2 pos = _toBounce.Positions[i].Value;
            var vel = _toBounce.Velocities[i].asVector2();
            var stamina = _toBounce.Staminas[i];
            var stagger = _toBounce.Staggers[i];

            var contacts = _toBounce.Colliders[i].contacts;

            int contactCount = _toBounce.Colliders[i].frameContactCount;
            // Only players with at least one contact this frame bounce, and contacts[0] is the
            // only contact examined.
            if (contactCount > 0)
            {
                var bestContact = _toBounce.Colliders[i].contacts[0];
                // Damage is fixed at 10 here, which gives a small effect 0.5 units tall in the
                // spawn loop below.
                var spawn = new GroundHitSpawnData
                {
                    position = pos,
                    normal = stagger.staggerDir,
                    Damage = 10,
                    strength = 1,
                    Originator = new Entity()
                };

                //Bounce code.
                vel = Vector2.Reflect(vel,Vector2.Perpendicular(contacts[0].normal));

                // The velocity was just reflected about the perpendicular of the contact normal,
                // so its component along that perpendicular is negated and its component along the
                // normal is kept. Light staggers with stamina left take the new heading as their
                // stagger direction, except against a collider on the Shield layer.
                if (stamina.currentStamina > 0 &&
                    stagger.StaggerStrength < 10 &&
                    bestContact.collider.gameObject.layer != LayerMask.NameToLayer("Shield"))
                {
                    Debug.DrawLine(pos, pos + contacts[0].normal * 5, Color.magenta, 1);
                    stagger.staggerDir = vel.normalized;
                    spawn.normal = stagger.staggerDir;
                }

                // Any stagger above 1 plays a bonk, shows a small effect and freezes the player
                // for 0.05 seconds at the contact point, with a lock scale of a quarter of the
                // bounce speed.
                if (stagger.StaggerStrength > 1)
                {
                    CRBootstrap.Settings.PlayBonkSound(200);
                    smallSpawnBounces.Add(spawn);
                    PostUpdateCommands.AddComponent(_toBounce.Entities[i], new HitLocked
                    {
                        point = contacts[0].point,
                        TTL = 0.05f,
                        StartedAt = timeNow,
                        Scale = vel.magnitude * 0.25f
                    });
                }

                // Strong staggers keep full bounce speed and get a ground hit effect; weaker ones
                // lose 70% of it.
                if (stagger.StaggerStrength >= 10)
                    bigSpawnBounces.Add(spawn);

                else vel *= 0.3f;

                
                //Calming down the staggerness
                stagger.StaggerStrength *= 0.5f;

                _toBounce.Velocities[i] = new Velocity { Value = vel };
                _toBounce.Staggers[i] = stagger;
                // Stamina is written back unchanged.
                _toBounce.Staminas[i] = stamina;
            }
        }


        for (int i = 0; i < _groundedBouncers.Length; i++)
        {
            var stagger = _groundedBouncers.Staggers[i];
            // justLanded holds only within one fixed step of LandedAt, so landing effects fire on
            // that step alone.
            var justLanded = (timeNow - _groundedBouncers.Groundeds[i].LandedAt <= Time.fixedDeltaTime);
            var vel = _groundedBouncers.Velocities[i].asVector2();
            // Damage stores the speed before any change, and it sets the height of the small
            // effect.
            var spawn = new GroundHitSpawnData
            {
                position = (Vector2)_groundedBouncers.Positions[i].Value,
                normal = _groundedBouncers.Staggers[i].staggerDir,
                Originator = new Entity(),
                strength = 1,
                Damage = vel.magnitude
            };

            // The ground relaunches a player who is staggered and is either falling faster than 3,
            // hit within the last 0.1 seconds, or always staggered; EnemyAI entities are
            // relaunched regardless of these tests.
            if ((stagger.StaggerStrength > 0 &&
                (vel.y < -3 || timeNow - stagger.LastHit <= 0.1f || em.HasComponent<AlwaysStaggered>(_groundedBouncers.Entities[i]))) ||
                em.HasComponent<EnemyAI>(_groundedBouncers.Entities[i]))
            {
                //Physics cheating
                vel = (math.normalize(stagger.staggerDir + _groundedBouncers.Groundeds[i].normal) *
                             math.max(vel.magnitude, stagger.StaggerStrength) *
                             0.6f);
                // The new velocity points between stagger direction and ground normal at 0.6 times
                // the larger of speed and stagger strength: direction (1,0), normal (0,1), speed 5
                // and strength 10 give about (4.24, 4.24).
                spawn.normal = vel;
                
                // This reads the stored velocity, not the relaunched one, so the small effect
                // marks only a hard landing.
                if (_groundedBouncers.Velocities[i].y < -3 && justLanded)
                {
                    smallSpawnBounces.Add(spawn);
                }
            } else
            {
                vel.x *= 0.3f; //Friction
            }

            if (stagger.StaggerStrength >= 10)
            {
                // A strong stagger moving into or along the ground on the step of landing is sped
                // up by half and gets a ground hit.
                if (math.dot(_groundedBouncers.Groundeds[i].normal, vel.normalized) <= 0 && justLanded)
                {
                    vel *= 1.5f;
                    bigSpawnBounces.Add(spawn);
                }
            }

            //Calming down the staggerness
            stagger.StaggerStrength *= 0.5f;
            // The stagger direction follows the final velocity, so the next bounce starts from it.
            stagger.staggerDir = vel.normalized;

            _groundedBouncers.Velocities[i] = new Velocity { Value = vel };
            _groundedBouncers.Staggers[i] = stagger;
        }

        foreach (var spawn in smallSpawnBounces)
        {
            var gobj = GroundHitSpawnSystem.SpawnPlayerHit(spawn.position, Quaternion.LookRotation(Vector3.forward, spawn.normal));
            // Effect height scales with Damage: 0.5 for an airborne bounce, and 0.05 times the
            // landing speed on the ground.
            gobj.transform.localScale = new Vector3(2, 0.05f * spawn.Damage, 1);
        }

        foreach (var spawn in bigSpawnBounces)
        {
            GroundHitSpawnSystem.SpawnGroundHit(spawn);
        }
    }
}


/// <summary>
/// Strips CanRecover from every entity that has it and is not staggered.
/// </summary>
public class UnBounceSystem : ComponentSystem
{
    private struct Bouncers
    {
        public readonly int Length;
        public EntityArray Entities;
        public SubtractiveComponent<Staggered> Staggers;
        public ComponentDataArray<CanRecover> Bounces;
    }
    [Inject]
    private Bouncers _bouncers;

    private struct Techers
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<CanRecover> Recoverables;
        public SubtractiveComponent<Staggered> _staggered;
    }

    protected override void OnUpdate()
    {
        for (int i = 0; i < _bouncers.Length; i++)
        {
            PostUpdateCommands.RemoveComponent<CanRecover>(_bouncers.Entities[i]);
        }        
    }
}
