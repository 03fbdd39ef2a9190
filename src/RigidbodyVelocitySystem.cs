using Unity.Entities;
using UnityEngine;

/// <summary>
/// Hands each entity's Velocity to its Rigidbody2D before the physics step.
/// </summary>
public class RigidbodyVelocitySystem : ComponentSystem
{
	struct Data
	{
		public readonly int Length;
		public ComponentArray<Rigidbody2D> Bodies;
		public ComponentDataArray<Velocity> Velocities;
	}

	[Inject] Data _data;

	protected override void OnUpdate()
	{
		for (int i = 0; i < _data.Length; i++)
		{
			_data.Bodies[i].velocity = _data.Velocities[i].Value;
		}
	}
}
