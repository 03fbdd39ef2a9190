/*
 * Keeps blocking and grabbing state up to date each frame. A blocker drains stamina while
 * blocking. Its block ends when the button is released, when it becomes exhausted while not
 * staggered, or when it is staggered. A grabber that is not hit-locked produces a grab attack
 * every frame until its TTL runs out. A hit-locked grabber has its TTL zeroed. The grab attacks
 * are collected during the loops and handed to PlayerAttackSpawnSystem.Grab at the end.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

public class PlayerBlockingSystem : ComponentSystem
{
    struct UnblockFilter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<PlayerInput> Inputs;
        public ComponentDataArray<Stamina> Staminas;
        public ComponentDataArray<Blocking> Blockers;
    }    
    
    struct ExhaustedBlockers
    {
        public readonly int Length;
        public EntityArray Entities;
        
        public SubtractiveComponent<Staggered> _staggered;
        public ComponentDataArray<Exhausted> Exhausteds;
        
        public ComponentDataArray<Blocking> Blockers;
    }    
    
    struct GrabbingFilter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<PlayerInput> Inputs;
        public ComponentDataArray<Position2D> Positions;
        public ComponentDataArray<Grabbing    > Grabs;
        
        public SubtractiveComponent<HitLocked> _locked;
    }    
    
    struct StaggeredBlockers
    {
        public readonly int Length;
        public EntityArray Entities;
        
        public ComponentDataArray<Staggered> Staggers;
        public ComponentDataArray<Blocking> Blockers;
    }   
    
    struct SuccessfulGrabs
    {
        public readonly int Length;
        public EntityArray Entities;
        
        public ComponentDataArray<Grabbing    > Grabs;
        public ComponentDataArray<HitLocked    > _locked;
    }

    [Inject] private UnblockFilter _unblock;
    [Inject] private ExhaustedBlockers _exhausted;
    [Inject] private GrabbingFilter _grabbers;
    [Inject] private StaggeredBlockers _staggeredBlockers;
    [Inject] private SuccessfulGrabs _successfulGrabs;
    
    
    protected override void OnUpdate()
    {
        var grabSpawns = new List<PlayerAttackSpawnData>();
        
        for (int i = 0; i < _unblock.Length; i++)
        {
            var s = _unblock.Staminas[i];
            // Drains 40 stamina per second times the usage rate, about 0.67 per frame at rate 1
            // and 60 fps. It applies even on the frame the block is released.
            s.currentStamina -= 40f * Time.deltaTime * CRBootstrap.Settings.AbilityStaminaUsageRate;
            _unblock.Staminas[i] = s;
            var input = _unblock.Inputs[i];
            // Blocking continues while the button is Pressed or Held; Released or Null ends it.
            if (input.blockButtonState.state != PlayerInput.ButtonState.State.Released 
                && input.blockButtonState.state != PlayerInput.ButtonState.State.Null)
            {
                continue;
            }

            PostUpdateCommands.RemoveComponent<Blocking>(_unblock.Entities[i]);
        }  
        
        // Exhausted blockers that are not staggered lose Blocking here; staggered blockers lose it
        // in the next loop.
        for (int i = 0; i < _exhausted.Length; i++)
        {
            PostUpdateCommands.RemoveComponent<Blocking>(_exhausted.Entities[i]);
        }
        
        for (int i = 0; i < _staggeredBlockers.Length; i++)
        {
            PostUpdateCommands.RemoveComponent<Blocking>(_staggeredBlockers.Entities[i]);
        }

        for (int i = 0; i < _grabbers.Length; i++)
        {
            // The grab attack is centred on the grabber with radius 1 and damage 40, aimed along
            // the last stick direction.
            var attack = new PlayerAttackSpawnData {
                position = (Vector2)_grabbers.Positions[i].Value,
                Damage = 40f,
                direction = _grabbers.Inputs[i].lastDirection,
                originator = _grabbers.Entities[i],
                Radius = 1f,
            };

            var grab = _grabbers.Grabs[i];
            // TTL counts down by frame time. With TTL 0.08 and 0.0167 s frames, it is left with
            // 0.063, 0.047, 0.030 and 0.013, which spawns four grab attacks. On the fifth frame it
            // goes below zero and Grabbing is removed instead.
            grab.TTL -= Time.deltaTime;
            if (grab.TTL <= 0f)
            {
                PostUpdateCommands.RemoveComponent<Grabbing>(_grabbers.Entities[i]);
            }
            else
            {
                grabSpawns.Add(attack);
            }
            _grabbers.Grabs[i] = grab;
        }
        
        // A hit-locked grabber is excluded from _grabbers, so its TTL is zeroed here. Once the
        // lock lifts, the next countdown removes Grabbing at once.
        for (int i = 0; i < _successfulGrabs.Length; i++)
        {
            var g = _successfulGrabs.Grabs[i];
            g.TTL = 0f;
            _successfulGrabs.Grabs[i] = g;
        }

        // Grab attacks are spawned only after every loop has finished reading the injected arrays.
        foreach (var grabSpawn in grabSpawns)
        {
            PlayerAttackSpawnSystem.Grab(grabSpawn);
        }
    }
}
