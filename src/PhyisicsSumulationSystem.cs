using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Steps 2D physics once per frame (not while paused), then reads each body's velocity and
/// position back into Velocity and Position2D. It runs before the running input, whose velocity
/// would otherwise be overwritten by the step before it was ever applied.
/// </summary>
[UpdateAfter(typeof(RigidbodyVelocitySystem))]
[UpdateBefore(typeof(GroundedPlayerInputSystem))]
public class PhyisicsSumulationSystem : ComponentSystem
{
	struct Data
	{
		public readonly int Length;
		public ComponentArray<Rigidbody2D> Bodies;
		public ComponentArray<Transform> Transforms;
		public ComponentDataArray<Velocity> Velocities;
		public ComponentDataArray<Position2D> Positions;
	}

	[Inject] Data _data;

	protected override void OnUpdate()
	{
		if (Time.timeScale > 0f)
		{
			Physics2D.Simulate(Time.fixedDeltaTime);
		}
		for (int i = 0; i < _data.Length; i++)
		{
			_data.Velocities[i] = new Velocity(_data.Bodies[i].velocity);
			var p = _data.Transforms[i].position;
			_data.Positions[i] = new Position2D { Value = new float2(p.x, p.y) };
		}
	}
}
