/*
 * Runs after RigidbodyVelocitySystem and steers the horizontal velocity of free grounded players
 * toward their input, then refreshes the Grounded normal that GroundedAnimatorSystem uses to tilt
 * players. Players in any listed action, hit or jump state are left out of the steering pass.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Experimental.PlayerLoop;
using CRash.ECS;
using CRash.ECS.Rigidbodies;
using CRash.Fabric;
using CRash.ECS.Attacks;
using Unity.Transforms;

/// <summary>
/// Update Velocity of grounded player entities from their movement input,
/// and copy the ground normal onto the Grounded component.
/// </summary>
[UpdateAfter(typeof(RigidbodyVelocitySystem))]
public class GroundedPlayerInputSystem : ComponentSystem
{
  struct Filter
  {
    public readonly int Length;
    public ComponentDataArray<PlayerInput> PlayerInputs;
    public ComponentDataArray<Position2D> Positions;
    public ComponentDataArray<Velocity> Velocities;
    public ComponentDataArray<GroundDistanceData> Distances;
    public ComponentDataArray<Grounded> Groundeds;

    public SubtractiveComponent<Dashing> _Dashers;
    public SubtractiveComponent<Staggered> Staggers;
    public SubtractiveComponent<AttackCharging> _Chargers;
    public SubtractiveComponent<SpecialCharging> _Schargers;
    public SubtractiveComponent<AttackLanded> _landedAttack;
    public SubtractiveComponent<HitLocked> _locked;
    public SubtractiveComponent<Blasting> _Blasters;
    public SubtractiveComponent<Fireballing> _fb;
    public SubtractiveComponent<Jumping> _Jumpers;
    public SubtractiveComponent<WillJump> _preJump;
    public SubtractiveComponent<Exhausted> _Exhausteds;
    public SubtractiveComponent<Blocking> _blockers;
    public SubtractiveComponent<Teching> _techers;

  }

  [Inject] private Filter _filter;

  struct GroundHeightMax
  {
    public readonly int Length;
    public ComponentDataArray<GroundDistanceData> Distances;
    public ComponentDataArray<Position2D> Positions;
    public SubtractiveComponent<Staggered> _staggers;
    public SubtractiveComponent<HitLocked> _locked;
    public SubtractiveComponent<Exhausted> _exhausted;

    public ComponentArray<Transform> Transforms;
  }

  [Inject] private GroundHeightMax _toKeepAbove;

  struct GroundNormalFilter
  {
    public readonly int Length;
    public ComponentDataArray<Grounded> Groundeds;
    public ComponentDataArray<GroundDistanceData> Checks;
    public SubtractiveComponent<AwaitingInput> PreSpawn;

  }
  [Inject] private GroundNormalFilter _toUpdate;

  protected override void OnUpdate()
  {
    float dt = Time.fixedDeltaTime;
    for (int i = 0; i < _filter.Length; ++i)
    {
      var velocity = _filter.Velocities[i];

      float2 directionVector = 0;
      float time = UnityEngine.Time.time;
      // Right after a hard landing (impact speed -5 or below and under 0.325 s since LandedAt),
      // input is ignored and the zero vector is used, matching the Land clip window in
      // GroundedAnimatorSystem.
      if (_filter.Groundeds[i].impactSpeed > -5 || time - _filter.Groundeds[i].LandedAt >= 0.325f)
      {
        directionVector = _filter.PlayerInputs[i].movement;
      }

      //yes this bad.
      directionVector.y = 0;

      if (Mathf.Abs(directionVector.x) > 0)
      {
        // Moves a fraction dt*5 of the way toward input times 10: with dt 0.02 and input 1 from
        // rest, velocity becomes 1, then 1.9.
        velocity.x = Mathf.Lerp(velocity.x, directionVector.x * 10, dt * 5);
      }
      else
      {
        // Without input, speed halves on each pass, so 6 becomes 3 and then 1.5.
        velocity.x *= 0.5f;
      }

      // Keeps speed within plus or minus 10 even if velocity arrived above that.
      velocity.x = Mathf.Clamp(velocity.x, -10, 10);
      // Downward velocity is cleared while grounded, but upward velocity is kept.
      velocity.y = math.max(velocity.y, 0);
      _filter.Velocities[i] = velocity;
    }

    for (int i = 0; i < _toKeepAbove.Length; ++i)
    {
    }

    // Copies the ground check's normal onto Grounded for every grounded entity not awaiting input,
    // whatever its other states.
    for (int i = 0; i < _toUpdate.Length; ++i)
    {
      var g = _toUpdate.Groundeds[i];
      g.normal = (_toUpdate.Checks[i]).normal;
      _toUpdate.Groundeds[i] = g;
    }
  }
}
