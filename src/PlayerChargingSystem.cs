/*
 * Starts an action from button input for entities that are idle. An entity is matched only while
 * it has none of the blocking, charging, exhausted, staggered or grabbing states. Attack is
 * checked before special, and special before block. A fresh block press starts a short Grabbing,
 * and a held block button starts Blocking. Because any added state removes the entity from the
 * filter, each charge is added once, and StartedAt keeps the time of its first frame.
 */
using System.Runtime.CompilerServices;
using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;
using UnityEngine.Serialization;

[UpdateInGroup(typeof(DashingGroup))]
public class PlayerChargingSystem : ComponentSystem
{
    struct Data
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<PlayerInput> PlayerInputs;
        public ComponentArray<Transform> Transforms;
        public SubtractiveComponent<Blocking> _blockers;
        public SubtractiveComponent<AttackCharging> _attack;
        public SubtractiveComponent<SpecialCharging> _special;
        public SubtractiveComponent<Exhausted> _exhausteds;
        public SubtractiveComponent<Staggered> _staggered;
        public SubtractiveComponent<Grabbing> _grabbers;
    }
    
    [Inject] private EntityManager em;
    
    [Inject] private Data _data;
    
    protected override void OnUpdate()
    {
        float time = Time.time;

        for (int i = 0; i < _data.Length; i++)
        {
            var pI = _data.PlayerInputs[i];
            
            // The continue statements give attack priority over special and special over block, so
            // one pass adds at most one component.
            if (pI.attackButtonState.state == PlayerInput.ButtonState.State.Pressed 
                || pI.attackButtonState.state == PlayerInput.ButtonState.State.Held)
            {
                PostUpdateCommands.AddComponent(_data.Entities[i], new AttackCharging
                {
                    StartedAt = time
                });
                
                continue;
            }
            
            
            if (pI.specialButtonState.state == PlayerInput.ButtonState.State.Pressed 
                || pI.specialButtonState.state == PlayerInput.ButtonState.State.Held)
            {
                PostUpdateCommands.AddComponent(_data.Entities[i], new SpecialCharging
                {
                    StartedAt = time
                });
                continue;
            }
            
            
            // Released or Null on the block button leaves the entity idle.
            if (pI.blockButtonState.state != PlayerInput.ButtonState.State.Pressed 
                && pI.blockButtonState.state != PlayerInput.ButtonState.State.Held)
            {
                continue;
            }

            // A fresh press becomes a grab lasting four fixed steps, 0.08 s at a fixedDeltaTime of
            // 0.02. While Grabbing exists the entity is filtered out, so if the button is still
            // held afterwards, a later pass adds Blocking.
            if (pI.blockButtonState.state == PlayerInput.ButtonState.State.Pressed)
            {
                PostUpdateCommands.AddComponent(_data.Entities[i], new Grabbing()
                {
                    TTL = Time.fixedDeltaTime * 4f ,
                });                    
            }
            else
            {
                PostUpdateCommands.AddComponent(_data.Entities[i], new Blocking
                {
                    StartedAt = time
                });
            }
        }
    }
}
