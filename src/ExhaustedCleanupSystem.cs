/*
 * Lets exhausted entities recover stamina and leave the Exhausted state. Grounded ones gain
 * stamina every frame, while airborne ones gain it only in frames where their ContactGatherer
 * reports a contact. Exhausted is removed, deferred to after the update, once stamina rises above
 * 0.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

public class ExhaustedCleanupSystem : ComponentSystem
{
    [Inject] private ExhaustedTouching _contacting;
    [Inject] private Filter _data;
    private struct ExhaustedTouching
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<Exhausted> Exhausteds;
        public ComponentDataArray<Stamina> Staminas;
        public ComponentArray<ContactGatherer> Contacts;
        public SubtractiveComponent<Grounded> _grounded;
    }

    private struct Filter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<Exhausted> Exhausteds;
        public ComponentDataArray<Stamina> Staminas;
        public ComponentDataArray<Grounded> Groundeds;
    }
    
    protected override void OnUpdate()
    {
        for (int i = 0; i < _data.Length; i++)
        {
            var stam = _data.Staminas[i];
            // Stamina below 0 climbs by one per second, so -0.5 clears after a little over half a
            // second.
            stam.currentStamina += Time.deltaTime;
            if (stam.currentStamina > 0)
            {
                PostUpdateCommands.RemoveComponent<Exhausted>(_data.Entities[i]);
            }
            // Staminas hands out a copy of the struct, so the change must be written back.
            _data.Staminas[i] = stam;
        }
        // Grounded entities recovered above, so only airborne ones recover by touching.
        for (int i = 0; i < _contacting.Length; i++)
        {
            // Frames without a contact add nothing.
            if (_contacting.Contacts[i].frameContactCount < 1)
                continue;
            
            var stam = _contacting.Staminas[i];
            stam.currentStamina += Time.deltaTime;
            if (stam.currentStamina > 0)
            {
                PostUpdateCommands.RemoveComponent<Exhausted>(_contacting.Entities[i]);
            }
            _contacting.Staminas[i] = stam;
        }
    }
}
