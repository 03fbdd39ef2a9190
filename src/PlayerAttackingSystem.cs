/*
 * Turns released charges into actions and clears states that block acting. Releasing attack spends
 * stamina and builds a Dashing. It bends the aim toward a target by predicting where that target
 * will be at the dash's speed. Then it queues either a PlayerStaticAttack (short hold or no aim)
 * or the dash itself. Releasing special picks a beam or a fireball. Exhausted entities lose any
 * attack charge. Staggered entities that asked to jump recover through a dodge roll when they have
 * CanRecover.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine.Rendering;

public class PlayerAttackingSystem : ComponentSystem
{
    /// <summary>
    /// Entities charging an attack that are free to act: the subtractive components exclude anyone
    /// dashing, already punching, jumping, exhausted, hit-locked, about to jump, dodge-rolling or
    /// carrying AttackLanded.
    /// </summary>
    struct ChargingFilter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentArray<AnimatorComponent> Animators;
        public ComponentDataArray<PlayerInput> Inputs;
        public ComponentDataArray<Velocity> Velocities;
        public ComponentDataArray<Position2D> Positions;
        public ComponentDataArray<Stamina> Staminas;
        public SubtractiveComponent<Dashing> Dashers;
        public SubtractiveComponent<PlayerStaticAttack> Attackers;
        public SubtractiveComponent<Jumping> Jumpers;
        public SubtractiveComponent<Exhausted> Exhausteds;
        public ComponentDataArray<AttackCharging> Chargers;
        public SubtractiveComponent<HitLocked> _locked;
        public SubtractiveComponent<WillJump> _prejump;
        public SubtractiveComponent<DodgeRolling> _teching;
        public SubtractiveComponent<AttackLanded> HasBeenHit;
    }
    [Inject] private ChargingFilter _chargers;

    struct SpecialChargingFilter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentArray<AnimatorComponent> Animators;
        public ComponentDataArray<PlayerInput> Inputs;
        public ComponentDataArray<SpecialCharging> Chargers;
        public SubtractiveComponent<HitLocked> _locked;
    }
    [Inject] private SpecialChargingFilter _specialChargers;
    
    /// <summary>
    /// Every entity with Stamina, Position2D and Velocity is an aim candidate. This includes the
    /// charger itself, which the loop skips.
    /// </summary>
    struct PotentialTargets
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<Stamina> Staminas;
        public ComponentDataArray<Position2D> Positions;
        public ComponentDataArray<Velocity> Velocities;
    }

    [Inject] private PotentialTargets _targets;
    
    /// <summary>
    /// Staggered entities with a pending WillJump that are not jumping, flying, dodge-rolling,
    /// invincible or exhausted.
    /// </summary>
    struct StaggeredCancelFilter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<Staggered> Staggers;
        public ComponentArray<Transform> Transforms;
        public ComponentDataArray<Velocity> Velocities;
        public ComponentDataArray<PlayerInput> Inputs;
        public ComponentDataArray<WillJump> Jumpers;
        public SubtractiveComponent<Jumping> _currentlyJumping;
        public SubtractiveComponent<Flying> Flyers;
        public SubtractiveComponent<DodgeRolling> Techers;
        public SubtractiveComponent<Invincible> _invincible;
        public SubtractiveComponent<Exhausted> _exhausted;
    }
    
    [Inject] private StaggeredCancelFilter _unStagger;
    
    /// <summary>
    /// Entities that became exhausted while still holding an attack charge.
    /// </summary>
    struct ExhaustedAttackChargers
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<Exhausted> Exhausteds;
        public ComponentDataArray<AttackCharging> AttackChargers;
    }

    [Inject] private ExhaustedAttackChargers _unCharge;

    protected override void OnUpdate()
    {
        float time = Time.time;
        var manager = World.Active.GetOrCreateManager<EntityManager>();
        for (int i = 0; i < _chargers.Length; i++)
        {
            // Only Released or Null ends the charge; Pressed and Held keep it going.
            var input = _chargers.Inputs[i].attackButtonState.state;
            if (input != PlayerInput.ButtonState.State.Released 
                && input != PlayerInput.ButtonState.State.Null)
            {
                continue;
            }

            PostUpdateCommands.RemoveComponent<AttackCharging>(_chargers.Entities[i]);
            var heldTime = time - _chargers.Chargers[i].StartedAt;
            var stamina = _chargers.Staminas[i];
            // Releasing costs 20 stamina times the usage rate. If a positive rate drives stamina
            // below zero, it is pushed to at most -20: 10 stamina at rate 1 becomes -10, then -20,
            // while -35 stays -35.
            stamina.currentStamina -= 20f * CRBootstrap.Settings.AbilityStaminaUsageRate;
            if (CRBootstrap.Settings.AbilityStaminaUsageRate > 0f && stamina.currentStamina < 0f)
            {
                stamina.currentStamina = math.min(stamina.currentStamina, -20f);
            }

            _chargers.Staminas[i] = stamina;
            var pos = _chargers.Positions[i].Value;
            var dir = _chargers.Inputs[i].movement;

            // heldTime is clamped only inside the Dashing. A 1 s hold gives HeldTime 1 and TTL
            // 0.6, and a 0.1 s hold gives 0.25 and 0.2. The raw value still decides punch versus
            // dash below.
            var dash = new Dashing()
            {
                DashedAt = time,
                HeldTime = Mathf.Clamp(heldTime, 0.25f, 1.5f),
                TTL = Mathf.Clamp(heldTime, 0.2f, 0.6f)
            };

            // The dash speed is used to estimate how long the dash would take to reach each
            // candidate.
            var speed = DashingSystem.speedFor(dash);
            
            var closestDist = Mathf.Infinity;
            var dotToSmash = 0.75f;
            for (int j = 0; j < _targets.Length; j++)
            {
                if(_targets.Entities[j] == _chargers.Entities[i])
                    continue;

                var dist = Vector2.Distance(_targets.Positions[j].Value, _chargers.Positions[i].Value);
                
                // Leads the target by its velocity times dist/speed, the time the dash needs to
                // cover the current distance.
                var futurePos = _targets.Positions[j].Value +
                                (float2)_targets.Velocities[j].asVector2() * (dist / speed);

                float2 dirToWhere = math.normalize(futurePos - pos);

                // A candidate is taken only if its dot with the current aim beats dotToSmash,
                // which starts at 0.75 and rises to each accepted dot. Each accepted candidate
                // pulls the aim 80% toward itself, so later candidates are judged against the bent
                // aim, and closestDist holds the last accepted distance.
                var dot = math.dot(dirToWhere, dir);
                    if (dot > dotToSmash)
                    {
                        dotToSmash = dot;
                        closestDist = dist;
                        dir = Vector2.Lerp(dir, dirToWhere, 0.8f).normalized;
                    }
            }

            dash.dashDirection = dir; 
            // A hold under 0.25 s, or no aim at all, gives a static punch instead of a dash.
            if (heldTime < 0.25f || dir == Vector2.zero)
            {
                var flipped = _chargers.Animators[i].anim.Sprite.FlipX ? -1f : 1f;

                // Falls back to the raw stick direction if the facing disagrees with the sign of
                // the aim's x, or if the chosen target is beyond 5 units. When nothing was chosen,
                // closestDist stays infinite, so the fallback applies.
                if (flipped != math.sign(dir.x) || closestDist > 5f)
                {
                    dir = _chargers.Inputs[i].movement;
                }

                CRBootstrap.Settings.PlayPunchSound();
                // hasSpawned -1 marks the punch's hit probe as not yet done;
                // PlayerStaticAttackSystem probes only while it is negative.
                PostUpdateCommands.AddComponent(_chargers.Entities[i], new PlayerStaticAttack()
                {
                    StartedAt = time,
                    TTL = 0.125f,
                    Direction = dir,
                    hasSpawned = -1,
                });
            }
            else
            {
                CRBootstrap.Settings.PlayDashSound(speed);
                PostUpdateCommands.AddComponent(_chargers.Entities[i], dash);
            }
        }

        // Releasing special fires a beam after a hold of 0.5 s or more, else a fireball, aimed
        // along the last stick direction or the facing.
        for (int i = 0; i < _specialChargers.Length; i++)
        {
            var special = _specialChargers.Inputs[i].specialButtonState.state;
            if (special != PlayerInput.ButtonState.State.Released
                && special != PlayerInput.ButtonState.State.Null)
            {
                continue;
            }

            PostUpdateCommands.RemoveComponent<SpecialCharging>(_specialChargers.Entities[i]);
            var heldTime = time - _specialChargers.Chargers[i].StartedAt;
            var aim = _specialChargers.Inputs[i].lastDirection;
            if (aim == Vector2.zero)
            {
                aim = new Vector2(_specialChargers.Animators[i].anim.Sprite.FlipX ? -1f : 1f, 0f);
            }

            if (heldTime >= 0.5f)
                PostUpdateCommands.AddComponent(_specialChargers.Entities[i], new ShouldBlast { Direction = aim, HeldTime = heldTime });
            else
                PostUpdateCommands.AddComponent(_specialChargers.Entities[i], new ShouldFireball { Direction = aim, HeldTime = heldTime });
        }

        // Exhausted entities drop their attack charge without acting on it.
        for (int j = 0; j < _unCharge.Length; j++)
        {
            PostUpdateCommands.RemoveComponent<AttackCharging>(_unCharge.Entities[j]);
        }
        
        // WillJump is removed from every matched staggered entity; only those with CanRecover turn
        // it into a recovery.
        for (int i = 0; i < _unStagger.Length; i++)
        {
            PostUpdateCommands.RemoveComponent<WillJump>(_unStagger.Entities[i]);
            
            var stag = _unStagger.Staggers[i];

            // Recovery queues a 0.3 s dodge roll, 0.15 s invincibility and a 0.25 s jump along the
            // stick. It clears HitLocked if present, then zeroes the stagger's direction and TTL.
            if (manager.HasComponent<CanRecover>(_unStagger.Entities[i]))
            {
                PostUpdateCommands.AddComponent(_unStagger.Entities[i], new DodgeRolling()
                {
                    TTL = 0.3f
                });
            
                PostUpdateCommands.AddComponent(_unStagger.Entities[i], new Invincible()
                {
                    TTL = 0.15f
                });

                PostUpdateCommands.AddComponent(_unStagger.Entities[i], new Jumping()
                {
                    force = _unStagger.Inputs[i].movement.normalized,
                    TTL = 0.25f,
                    HeldTime = 0.25f
                });

                if (manager.HasComponent<HitLocked>(_unStagger.Entities[i]))
                {
                    PostUpdateCommands.RemoveComponent<HitLocked>(_unStagger.Entities[i]);
                }
                
                // The transform and velocity are written at once, unlike the queued components, so
                // the upward push applies this frame.
                _unStagger.Transforms[i].up = Vector3.up;
                _unStagger.Velocities[i] = new Velocity(Vector2.up);
                stag.staggerDir = Vector2.zero;
                stag.TTL = 0f;
            }

            // Written back for every entity; it is unchanged when there is no CanRecover.
            _unStagger.Staggers[i] = stag;
        }
    }
}
