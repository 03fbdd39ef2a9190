/*
 * Each frame, turns every entity that has a transform, AttackCharging and GravityDirection, and is
 * not dashing, blasting, due to blast or grabbing, so that its up axis points against its gravity.
 */
using Rewired;
using SonicBloom.Koreo;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

public class ChargingSystem : ComponentSystem
{
    [Inject] private Filter _data;

    private struct Filter
    {
        public readonly int Length;
        public ComponentArray<Transform> Transforms;
        public ComponentDataArray<AttackCharging> Chargers;
        public ComponentDataArray<GravityDirection> Gravity;
        public SubtractiveComponent<Dashing> _dashers;
        public SubtractiveComponent<Blasting> _blasters;
        public SubtractiveComponent<ShouldBlast> _;
        public SubtractiveComponent<Grabbing> _g;
    }
    protected override void OnUpdate()
    {

        for (int i = 0; i < _data.Length; i++)
        {
            // Gravity (0,-1) gives up (0,1), which is the identity rotation. Forward stays on z,
            // so the turn stays in the 2D plane.
            _data.Transforms[i].rotation = Quaternion.LookRotation(Vector3.forward, -(Vector2) _data.Gravity[i].Value);
        }
    }
}
