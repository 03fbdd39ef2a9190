/*
 * Chooses an animation clip each frame for player entities from the state components they carry,
 * using one injected filter per state. The locomotion pass runs first and the state passes follow
 * in a fixed order, so for an entity matched by several filters the last Play call of the frame
 * comes from the later loop, with the jump pass last. The locomotion and grounded-exhausted passes
 * also tilt the transform toward the ground normal, and the grounded-exhausted pass damps
 * horizontal velocity.
 */
using UnityEngine;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using CRash.ECS.Rigidbodies;
using Fabric;
using CRash.ECS.Attacks;

public class GroundedAnimatorSystem : ComponentSystem
{
  /// <summary>
  /// Grounded players with input, excluding every listed action or hit state, so only freely moving
  /// ones get locomotion clips here.
  /// </summary>
  struct Filter
  {
    public readonly int Length;
    public readonly ComponentDataArray<PlayerInput> PlayerInputs;
    public readonly ComponentDataArray<Velocity> Velocities;
    public ComponentArray<AnimatorComponent> Animators;
    public ComponentDataArray<Grounded> Groundeds;
    public ComponentDataArray<GroundDistanceData> Distances;

    public ComponentDataArray<GravityDirection> GravityDirection;
    public ComponentArray<Transform> Transforms;

    public SubtractiveComponent<Dashing> Dashers;
    public SubtractiveComponent<Blasting> Blasters;
    public SubtractiveComponent<Fireballing> _fb;
    public SubtractiveComponent<Staggered> _staggered;
    public SubtractiveComponent<Exhausted> _e;
    public SubtractiveComponent<Blocking> _b;
    public SubtractiveComponent<AttackCharging> _c;
    public SubtractiveComponent<PlayerStaticAttack> _at;
    public SubtractiveComponent<SpecialCharging> _sc;
    public SubtractiveComponent<HitLocked> _locked;
    public SubtractiveComponent<Teching> _techers;
    public SubtractiveComponent<DodgeRolling> _dodgeRollers;
  }

  [Inject] Filter _data;

  /// <summary>
  /// Exhausted grounded players; unlike the airborne ExhaustedFilter below, this one drops only
  /// staggered and blasting entities.
  /// </summary>
  struct GroundedExhaustedFilter
  {
    public readonly int Length;
    public ComponentArray<AnimatorComponent> Animators;
    public ComponentDataArray<Velocity> Velocities;
    public ComponentDataArray<Grounded> Groundeds;
    public SubtractiveComponent<Staggered> _staggered;
    public SubtractiveComponent<Blasting> _blasters;
    public ComponentArray<Transform> Transforms;
    public ComponentDataArray<Exhausted> ExhaustedPlayers;
  }
  [Inject] GroundedExhaustedFilter _groundExhausted;

  /// <summary>
  /// Exhausted players that are not grounded, hit-locked, blasting or staggered.
  /// </summary>
  struct ExhaustedFilter
  {
    public readonly int Length;
    public EntityArray Entities;
    public ComponentArray<AnimatorComponent> Animators;
    public ComponentDataArray<PlayerInput> Player;
    public ComponentDataArray<Velocity> Velocities;
    public ComponentDataArray<Exhausted> ExhaustedPlayers;

    public SubtractiveComponent<Grounded> Groundeds;
    public SubtractiveComponent<HitLocked> Locked;
    public SubtractiveComponent<Blasting> Blasters;
    public SubtractiveComponent<Staggered> _staggered;
  }
  [Inject] ExhaustedFilter _exhausted;

  struct SpecialChargingFilter
  {
    public readonly int Length;
    public ComponentArray<AnimatorComponent> Animators;
    public ComponentDataArray<SpecialCharging> Chargers;
    public SubtractiveComponent<Staggered> _staggered;
    public ComponentDataArray<Grounded> Groundeds;
  }
  [Inject] SpecialChargingFilter _specialChargers;

  struct ChargingFilter
  {
    public readonly int Length;
    public ComponentArray<AnimatorComponent> Animators;
    public ComponentDataArray<AttackCharging> Chargers;
    public SubtractiveComponent<Staggered> _staggered;

    public ComponentDataArray<Grounded> Groundeds;
  }
  [Inject] ChargingFilter _chargers;

  /// <summary>
  /// Hit-locked staggers are left to HitStunnedFilter, and dodge rollers are skipped.
  /// </summary>
  struct StaggeredFilter
  {
    public readonly int Length;
    public EntityArray Entities;
    public ComponentArray<AnimatorComponent> Animators;
    public ComponentDataArray<PlayerInput> Player;
    public ComponentDataArray<Velocity> Velocities;
    public ComponentDataArray<Staggered> Staggered;

    public SubtractiveComponent<HitLocked> Locked;

    public SubtractiveComponent<DodgeRolling> _rollers;
  }
  [Inject] StaggeredFilter _staggers;

  struct BlockingFilter
  {
    public readonly int Length;
    public ComponentArray<AnimatorComponent> Animators;
    public ComponentDataArray<Blocking> Blockers;
    public SubtractiveComponent<Staggered> _staggered;
    public SubtractiveComponent<HitLocked> _locked;
    public SubtractiveComponent<Grabbing> _grabbers;
    public ComponentDataArray<Grounded> Groundeds;
  }
  [Inject] BlockingFilter _blockers;

  /// <summary>
  /// Players that are both staggered and hit-locked; these get HitStunned instead of a stagger
  /// clip.
  /// </summary>
  struct HitStunnedFilter
  {
    public readonly int Length;
    public EntityArray Entities;
    public ComponentDataArray<PlayerInput> Player;
    public ComponentArray<AnimatorComponent> Animators;
    public ComponentDataArray<Staggered> Staggered;
    public ComponentDataArray<HitLocked> Locked;

  }
  [Inject] HitStunnedFilter _hitStunned;

  struct JumpFilter
  {
    public readonly int Length;
    public EntityArray Entities;

    public ComponentDataArray<Grounded> GroundedJumpers;
    public ComponentArray<AnimatorComponent> Animators;
    public ComponentDataArray<WillJump> PreJumpers;

    public SubtractiveComponent<HitLocked> Locked;
  }
  [Inject] JumpFilter _jumpers;

  struct TechingFilter
  {
    public readonly int Length;
    public ComponentArray<AnimatorComponent> Animators;
    public ComponentDataArray<Teching> Techers;
    public SubtractiveComponent<Staggered> _staggered;
  }
  [Inject] TechingFilter _techers;

  struct ThrowningFilter
  {
    public readonly int Length;
    public EntityArray Entities;
    public ComponentArray<AnimatorComponent> Animators;
    public ComponentDataArray<Grabbing> Grabbers;
    public ComponentDataArray<HitLocked> Locked;
  }
  [Inject] ThrowningFilter _throwers;

  protected override void OnUpdate()
  {
    float time = UnityEngine.Time.time;
    EntityManager entityManager = World.Active.GetOrCreateManager<EntityManager>();
    for (int i = 0; i < _data.Length; ++i)
    {
      float2 grav = _data.GravityDirection[i].Value;
      Vector2 grav2D = grav;

      // Up leans 30% of the way from the anti-gravity direction toward the ground normal: gravity
      // (0,-1) and normal (0.6,0.8) give (0.18,0.94), used as a direction.
      _data.Transforms[i].up = Vector3.Lerp(-grav2D, _data.Groundeds[i].normal, 0.3f);

      // A landing at impact speed -5 or below holds the Land clip for 0.325 s after LandedAt;
      // GroundedPlayerInputSystem ignores movement input under the same condition.
      if (_data.Groundeds[i].impactSpeed <= -5)
      {
        float timeToLessenLand = time - _data.Groundeds[i].LandedAt;
        if (timeToLessenLand < 0.325f)
        {
          _data.Animators[i].anim.Play("Land");
          continue;
        }
      }

      if (Mathf.Abs(_data.PlayerInputs[i].movement.x) > 0)
      {
        // Mathf.Sign returns 1 for zero, so input -1 against velocity 0 plays Turn, while input 1
        // against velocity 0 plays Run.
        if (Mathf.Sign(_data.PlayerInputs[i].movement.x) != Mathf.Sign(_data.Velocities[i].x))
        {
          _data.Animators[i].anim.Play("Turn");
          continue;
        }
        _data.Animators[i].anim.Play("Run");
      }
      else
      {
        // With no input, math.sign of 0 is 0, so any slide faster than 0.1 either way plays Land.
        if (math.sign(_data.PlayerInputs[i].movement.x) != math.sign(_data.Velocities[i].x))
        {
          if (Mathf.Abs(_data.Velocities[i].x) > 0.1f)
          {
            _data.Animators[i].anim.Play("Land");
            continue;
          }
        }
        _data.Animators[i].anim.Play("GroundIdle");
      }
    }

    // Blockers are grounded and not staggered, hit-locked or grabbing; Blocking is replayed every
    // frame without a current-clip check.
    for (int i = 0; i < _blockers.Length; ++i)
    {
      _blockers.Animators[i].anim.Play("Blocking");
    }

    for (int i = 0; i < _groundExhausted.Length; ++i)
    {
      var velocity = _groundExhausted.Velocities[i];

      // This lean is weaker than the locomotion one and starts from world up rather than from the
      // gravity direction.
      _groundExhausted.Transforms[i].up = Vector3.Lerp(Vector3.up, _groundExhausted.Groundeds[i].normal, 0.1f);
      // Halves horizontal velocity every frame the entity stays exhausted on the ground, so 8
      // becomes 4, then 2.
      velocity.x *= 0.5f;
      _groundExhausted.Velocities[i] = velocity;
      _groundExhausted.Animators[i].anim.Play("GroundExhausted");
    }

    for (int i = 0; i < _hitStunned.Length; ++i)
    {
      // Play is called only when the current clip's name differs, so an entity already showing
      // HitStunned is not sent Play again each frame; the later checked loops work the same way.
      if (_hitStunned.Animators[i].anim.CurrentClip.name != "HitStunned")
      {
        _hitStunned.Animators[i].anim.Play("HitStunned");
        continue;
      }
    }

    for (int i = 0; i < _throwers.Length; ++i)
    {
      if (_throwers.Animators[i].anim.CurrentClip.name != "Throwing")
      {
        _throwers.Animators[i].anim.Play("Throwing");
        continue;
      }
    }

    for (int i = 0; i < _staggers.Length; ++i)
    {
      // Grounded staggers get GroundStagger every frame without the clip check; airborne ones get
      // Staggered.
      if (entityManager.HasComponent<Grounded>(_staggers.Entities[i]))
      {
        _staggers.Animators[i].anim.Play("GroundStagger");
        continue;
      }
      if (_staggers.Animators[i].anim.CurrentClip.name != "Staggered")
      {
        _staggers.Animators[i].anim.Play("Staggered");
        continue;
      }
    }

    for (int i = 0; i < _exhausted.Length; ++i)
    {
      // Airborne exhausted players reuse the HitStunned clip, played every frame.
      _exhausted.Animators[i].anim.Play("HitStunned");
    }

    for (int i = 0; i < _chargers.Length; ++i)
    {
      if (_chargers.Animators[i].anim.CurrentClip.name != "Charge")
      {
        _chargers.Animators[i].anim.Play("Charge");
        continue;
      }
    }

    for (int i = 0; i < _techers.Length; ++i)
    {
      if (_techers.Animators[i].anim.CurrentClip.name != "Teching")
      {
        _techers.Animators[i].anim.Play("Teching");
        continue;
      }
    }

    for (int i = 0; i < _specialChargers.Length; ++i)
    {
      // The first 0.5 s of a special charge plays PreBlastCharge, then BlastCharge: with StartedAt
      // 10.0, time 10.3 gives PreBlastCharge and time 10.6 gives BlastCharge.
      float timeCharged = time - _specialChargers.Chargers[i].StartedAt;
      if (timeCharged >= 0.5f)
      {
        if (_specialChargers.Animators[i].anim.CurrentClip.name != "BlastCharge")
        {
          _specialChargers.Animators[i].anim.Play("BlastCharge");
          continue;
        }
      }
      else
      {
        if (_specialChargers.Animators[i].anim.CurrentClip.name != "PreBlastCharge")
        {
          _specialChargers.Animators[i].anim.Play("PreBlastCharge");
          continue;
        }
      }
    }

    // WillJump entities on the ground and not hit-locked get PreJump, and since this is the final
    // loop its Play call comes after any earlier one for that entity this frame.
    for (int i = 0; i < _jumpers.Length; ++i)
    {
      _jumpers.Animators[i].anim.Play("PreJump");
    }
  }
}
