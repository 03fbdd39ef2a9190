/*
 * Drives AI players by writing a PlayerInput into each one's AIInput every frame. First, each AI
 * hit this frame takes its attacker as target, if that entity still exists and has Stamina, and
 * gets a new random cooldown. Then each AI that is not input-disabled or hit-locked either holds
 * its last input while its cooldown runs or, once the cooldown expires, makes a new decision. That
 * decision covers whether to jump, where to move, and which of attack, block and special to use,
 * based on target distance, stamina and random rolls. Input is read from PlayerInputs but written
 * only to Inputs.
 */
using Unity.Burst.CompilerServices;
using Unity.Collections;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine.Playables;
using UnityEngine.SocialPlatforms;
using Rewired;
using Unity.Rendering;
using SonicBloom.Koreo;
using Random = UnityEngine.Random;
using Math = Unity.Mathematics.math;

/// <summary>
/// Lets AIInput data sit on a GameObject as a component.
/// </summary>
public class AUInputComponent : ComponentDataWrapper<AIInput>
{

    
}

public class StupidAISystem : ComponentSystem
{
    [Inject] private AIPlayersFilter _aiPlayers;
    [Inject] private LocalPlayers _localPlayers;
    [Inject] private VengeanceFilter _vengeanceSeekers;

    private struct AIPlayersFilter
    {
        public readonly int Length;

        public EntityArray Entities;
        public ComponentDataArray<AIInput> Inputs;
        public ComponentDataArray<PlayerInput> PlayerInputs;
        public ComponentArray<CapsuleCollider2D> Colliders;
        public ComponentDataArray<Position2D> Positions;
        public ComponentDataArray<AIPlayerComponent> Brains;
        public ComponentDataArray<Stamina> Staminas;
        public SubtractiveComponent<InputDisabled> CantMove;
        public SubtractiveComponent<HitLocked> Locked;
    }
    
    struct LocalPlayers
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<Stamina> Staminas;
    }

    struct VengeanceFilter
    {
        public readonly int Length;
        public ComponentDataArray<AIPlayerComponent> Brains;
        public ComponentDataArray<AttackLanded> Attackers;
    }
    
    protected override void OnUpdate()
    {
        var manager = World.Active.GetOrCreateManager<EntityManager>();
        for (int i = 0; i < _vengeanceSeekers.Length; i++)
        {
            var brain = _vengeanceSeekers.Brains[i];
            if (manager.Exists(_vengeanceSeekers.Attackers[i].attacker))
            {
                if(manager.HasComponent<Stamina>(_vengeanceSeekers.Attackers[i].attacker))
                    brain.target = _vengeanceSeekers.Attackers[i].attacker;
            }

            // The cooldown is reset even when the attacker no longer exists, so a hit AI delays
            // its next decision by 0.05 to 0.5 s.
            brain.CoolDown = Random.Range(0.05f, 0.5f);
            _vengeanceSeekers.Brains[i] = brain;
        }
        for (int i = 0; i < _aiPlayers.Length; i++)
        {
            var brain = _aiPlayers.Brains[i];
            var input = _aiPlayers.PlayerInputs[i];
            // A uniform point on the unit sphere has each coordinate uniform on -1 to 1. So x >
            // 0.5 is a 25% roll, and x > 0.8 or y > 0.8 is a 10% roll. All three come from one
            // point, so they are not independent.
            float3 humanity = Random.onUnitSphere;
            brain.CoolDown -= Time.deltaTime;
            // When the cooldown runs out, it restarts and a decision is made this same frame. The
            // else branch is the waiting path.
            if (brain.CoolDown <= 0)
            {
                brain.CoolDown = Random.Range(0.05f, 0.5f);
                _aiPlayers.Brains[i] = brain;
            }
            else
            {
                // While waiting, a button pressed at the last decision turns to Held on the next
                // waiting frame. Attack, block and special also stop movement while this happens.
                if (input.attackButtonState.state == PlayerInput.ButtonState.State.Pressed)
                {
                    input.movement = Vector2.zero;
                    input.attackButtonState.state = PlayerInput.ButtonState.State.Held;
                }
                
                if (input.blockButtonState.state == PlayerInput.ButtonState.State.Pressed)
                {
                    input.movement = Vector2.zero;
                    input.blockButtonState.state = PlayerInput.ButtonState.State.Held;
                }
                
                if (input.specialButtonState.state == PlayerInput.ButtonState.State.Pressed)
                {
                    input.movement = Vector2.zero;
                    input.specialButtonState.state = PlayerInput.ButtonState.State.Held;
                }
                
                if (input.jumpButtonState.state == PlayerInput.ButtonState.State.Pressed)
                    input.jumpButtonState.state = PlayerInput.ButtonState.State.Held;
                _aiPlayers.Brains[i] = brain;
                _aiPlayers.Inputs[i] = new AIInput {Value = input};
                continue;
            }

            // Jump is pressed on a 25% roll when the AI can recover. It is also pressed when its
            // first contact normal lies more than about 75.5 degrees from straight up, as on walls
            // or ceilings.
            ContactPoint2D[] contacts = new ContactPoint2D[1];
            if (manager.HasComponent<CanRecover>(_aiPlayers.Entities[i]) && humanity.x > 0.5f)
            {
                input.jumpButtonState = new PlayerInput.ButtonState {state = PlayerInput.ButtonState.State.Pressed};
            }
            else if (_aiPlayers.Colliders[i].GetContacts(contacts) > 0 && Vector2.Dot(contacts[0].normal,Vector2.up) < 0.25f)
            {
                input.jumpButtonState = new PlayerInput.ButtonState {state = PlayerInput.ButtonState.State.Pressed};
            }
            else
            {
                input.jumpButtonState = new PlayerInput.ButtonState {state = PlayerInput.ButtonState.State.Null};
            }

            Vector2 target = Vector2.zero;
            if (manager.Exists(brain.target))
            {
                var tpos = manager.GetComponentData<Position2D>(brain.target);
                var tvel = manager.GetComponentData<Velocity>(brain.target);
                // When CRBootstrap.Settings.AIDifficulty = 0
                // We want our braveous friends to miss a lot
                // They're brave not deadly
                // When CRBootstrap.Settings.AIDifficulty = 1
                // Aim with deadly precision
                
                float boredness = (1f - CRBootstrap.Settings.AIDifficulty) * 10f; // miss up to 10 units off
                // The aim leads the target by its velocity over the cooldown: velocity (4,0) with
                // cooldown 0.25 puts it 1 unit ahead. Difficulty 0.7 gives a random miss of up to
                // 3 units.
                target = (Vector2) tpos.Value + Random.insideUnitCircle * boredness + tvel.asVector2() * brain.CoolDown;
            }
            else if (_localPlayers.Length > 1)
            {
                // With more than one local player this loop ends once it draws a player other than
                // itself. It runs until then, and the AI aims at that player's position this frame.
                while (!manager.Exists(brain.target))
                {
                    // Random.Range with ints excludes the upper bound, so any index from 0 to
                    // Length - 1 can come up.
                    var newTarget = _localPlayers.Entities[Random.Range(0, _localPlayers.Length)];
                    if (newTarget != _aiPlayers.Entities[i])
                    {
                        brain.target = newTarget;
                        break;
                    }
                }
                target = (Vector2) manager.GetComponentData<Position2D>(brain.target).Value;
            }
            else
            {
                // && binds before ||, so this jumps in two cases. One is when attack or special
                // was held with jump released; the other is a 5% z roll.
                if (input.jumpButtonState.state == PlayerInput.ButtonState.State.Null
                    && (input.attackButtonState.state == PlayerInput.ButtonState.State.Held
                    || input.specialButtonState.state == PlayerInput.ButtonState.State.Held) || humanity.z > .9f)
                {
                    input.attackButtonState.state = PlayerInput.ButtonState.State.Null;
                    input.specialButtonState.state = PlayerInput.ButtonState.State.Null;
                    input.jumpButtonState.state = PlayerInput.ButtonState.State.Pressed;
                }
                
                target = _aiPlayers.Positions[i].Value;
                // With no target and at most one Stamina entity, the AI stands still.
                input.movement = Vector2.zero;
                _aiPlayers.Brains[i] = brain;
                _aiPlayers.Inputs[i] = new AIInput {Value = input};
                continue;
            }
            
            float targetDistance = Vector2.Distance(target, _aiPlayers.Positions[i].Value);
            // This is a unit vector toward the target. Unity returns zero for a vector too short
            // to normalize.
            input.movement = (target - (Vector2) _aiPlayers.Positions[i].Value).normalized;
            // When 10 units or more away, or on a 10% roll, special toggles between Held and Null
            // at each decision, and attack and block are cleared.
            if (targetDistance >= 10f || humanity.x > .8f)
            {
                input.blockButtonState.state = PlayerInput.ButtonState.State.Null;
                if (input.specialButtonState.state == PlayerInput.ButtonState.State.Null)
                    input.specialButtonState.state = PlayerInput.ButtonState.State.Held;
                else
                {
                    // This reads the stored brain, which still holds the target from before this
                    // frame if one was just picked above.
                    if(!manager.Exists(_aiPlayers.Brains[i].target))
                        input.jumpButtonState.state = PlayerInput.ButtonState.State.Pressed;
                    input.specialButtonState.state = PlayerInput.ButtonState.State.Null;
                }

                input.attackButtonState.state = PlayerInput.ButtonState.State.Null;
            }
            else if (targetDistance <= 2f && humanity.y > .8f)
            {
                input.blockButtonState.state = PlayerInput.ButtonState.State.Pressed;
                input.specialButtonState.state = PlayerInput.ButtonState.State.Null;
                input.attackButtonState.state = PlayerInput.ButtonState.State.Null;
            }
            else
            {
                input.blockButtonState.state = PlayerInput.ButtonState.State.Null;
                input.specialButtonState.state = PlayerInput.ButtonState.State.Null;
                
                // At middle range, with a target and more than 40 stamina, attack alternates
                // between Held and Null at each decision. At 40 stamina or less, attack stays
                // released.
                if (manager.Exists(_aiPlayers.Brains[i].target) && _aiPlayers.Staminas[i].currentStamina > 40f)
                {
                    if (input.attackButtonState.state != PlayerInput.ButtonState.State.Held &&
                        input.attackButtonState.state != PlayerInput.ButtonState.State.Pressed)
                    {
                        input.attackButtonState.state = PlayerInput.ButtonState.State.Held;
                    }
                    else
                    {
                        input.attackButtonState.state = PlayerInput.ButtonState.State.Null;
                    }
                }
                else
                {
                    input.attackButtonState.state = PlayerInput.ButtonState.State.Null;
                }
            }

            // A dashing target, on a 10% z roll, makes the AI hold block, overriding the choice
            // made above.
            if (manager.HasComponent<Dashing>(brain.target) && humanity.z > .8f)
            {
                input.blockButtonState.state = PlayerInput.ButtonState.State.Held;
                input.specialButtonState.state = PlayerInput.ButtonState.State.Null;
                input.attackButtonState.state = PlayerInput.ButtonState.State.Null;
            }
            _aiPlayers.Brains[i] = brain;
            _aiPlayers.Inputs[i] = new AIInput {Value = input};
        }
    }
}
