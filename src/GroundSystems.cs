using Unity.Entities;
using UnityEngine;
using CalnoNex.Ground;
using CalnoNex.Input;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

/// <summary>
/// Runs after velocities are applied, so the recorded impact speed is this frame's vertical
/// velocity.
/// </summary>
[UpdateAfter(typeof(RigidbodyVelocitySystem))]
public class GroundPlayerSystem : JobComponentSystem
{
	struct GroundPlayerJob : IJobParallelFor
	{
		[ReadOnly]
		public EntityArray Entities;
		[ReadOnly]
		public ComponentDataArray<Velocity> Velocities;
		[ReadOnly]
		public ComponentDataArray<GroundDistanceData> Distances;
		public EntityCommandBuffer.Concurrent EntityCommandBuffer;

		public float CurrentTime;

		public void Execute(int index)
		{
			// Only distances from 0 up to groundableHeight count as landed; negative values mean
			// no ground was found.
			if(Distances[index].distance > Distances[index].groundableHeight || Distances[index].distance < 0.0f)
			{
				return;
			}

			// The add is recorded in the barrier's buffer and played back later, so Grounded does
			// not appear during this job.
			EntityCommandBuffer.AddComponent(
				index, Entities[index], 
				new Grounded {
					LandedAt = CurrentTime, 
					normal = Distances[index].normal, 
					impactSpeed = Velocities[index].y
				}
			);
		}
	}

	[Inject] 
	Data _data;

	[Inject] 
	GroundPlayerBarrier _barrier;

	protected override JobHandle OnUpdate(JobHandle inputDeps)
	{
		var time = Time.time;
		var job = new GroundPlayerJob
		{
			Entities = _data.Entities,
			EntityCommandBuffer = _barrier.CreateCommandBuffer().ToConcurrent(),

			Distances = _data.Distances,
			Velocities = _data.Velocities,
			CurrentTime = time
		};
		// Batches of 64 entities per worker.
		var jobHandle = job.Schedule(_data.Length, 64, inputDeps);
		return jobHandle;
	}

	struct Data
	{
		public readonly int Length;
		public EntityArray Entities;
		public ComponentDataArray<GroundDistanceData> Distances;
		public ComponentDataArray<Velocity> Velocities;
		/// <summary>
		/// Entities already grounded, input-disabled or dashing are excluded, so landing is
		/// recorded once per touchdown and never mid-dash.
		/// </summary>
		public SubtractiveComponent<Grounded> Groundeds;
		public SubtractiveComponent<InputDisabled> DisabledInputs;
		public SubtractiveComponent<Dashing> _d;
	}
}

public class GroundPlayerBarrier : BarrierSystem 
{}

/// <summary>
/// Measures the ground under each entity with a ray from its position along its gravity on
/// groundLayer, less the coming step's fall: distance, normal and groundHeight (the surface's
/// height against gravity), or distance -1 when no ground is found.
/// </summary>
[UpdateAfter(typeof(PhyisicsSumulationSystem))]
public class GroundDistanceSystem : ComponentSystem
{
	struct Data
	{
		public readonly int Length;
		public ComponentDataArray<Position2D> Positions;
		public ComponentDataArray<GravityDirection> Gravities;
		public ComponentDataArray<GroundDistanceData> Distances;
		public ComponentDataArray<Velocity> Velocities;
	}

	[Inject]
	Data _data;

	protected override void OnUpdate()
	{
		for (int i = 0; i < _data.Length; i++)
		{
			var d = _data.Distances[i];
			Vector2 origin = _data.Positions[i].Value;
			Vector2 down = ((Vector2)_data.Gravities[i].Value).normalized;
			var hit = Physics2D.Raycast(origin, down, Mathf.Infinity, d.groundLayer);
			if (hit.collider != null)
			{
				// Measured where the coming step will carry the body, so a fall that meets the
				// ground in that step still lands with its speed.
				var fall = Mathf.Max(0f, Vector2.Dot(_data.Velocities[i].Value, down)) * Time.fixedDeltaTime;
				d.distance = Mathf.Max(0f, hit.distance - fall);
				d.normal = hit.normal;
				d.groundHeight = Vector2.Dot(hit.point, -down);
			}
			else
			{
				d.distance = -1f;
			}
			_data.Distances[i] = d;
		}
	}
}

/// <summary>
/// The mirror of GroundPlayerSystem: Grounded goes once the ground is out of reach.
/// </summary>
[UpdateAfter(typeof(GroundDistanceSystem))]
public class UngroundPlayerSystem : ComponentSystem
{
	struct Data
	{
		public readonly int Length;
		public EntityArray Entities;
		public ComponentDataArray<GroundDistanceData> Distances;
		public ComponentDataArray<Grounded> Groundeds;
	}

	[Inject]
	Data _data;

	protected override void OnUpdate()
	{
		for (int i = 0; i < _data.Length; i++)
		{
			var d = _data.Distances[i];
			if (d.distance < 0f || d.distance > d.groundableHeight)
			{
				PostUpdateCommands.RemoveComponent<Grounded>(_data.Entities[i]);
			}
		}
	}
}
