using Unity.Entities;
using UnityEngine;

/// <summary>
/// Moves dashing fighters along their dash at a speed set by how long the attack was held, and
/// ends the dash when its TTL runs out.
/// </summary>
[UpdateInGroup(typeof(DashingGroup))]
public class DashingSystem : ComponentSystem
{
	struct Data
	{
		public readonly int Length;
		public EntityArray Entities;
		public ComponentDataArray<Dashing> Dashers;
		public ComponentDataArray<Velocity> Velocities;
		public SubtractiveComponent<HitLocked> _locked;
	}

	[Inject] Data _data;

	/// <summary>
	/// 10 plus 20 per second held: 15 units per second at 0.25 s, 40 at 1.5 s.
	/// </summary>
	public static float speedFor(Dashing dash)
	{
		return 10f + 20f * dash.HeldTime;
	}

	protected override void OnUpdate()
	{
		for (int i = 0; i < _data.Length; i++)
		{
			var dash = _data.Dashers[i];
			// A dash already ended elsewhere (TTL 0 or below) keeps the velocity it was given.
			if (dash.TTL > 0f)
			{
				_data.Velocities[i] = new Velocity(dash.dashDirection * speedFor(dash));
			}
			dash.TTL -= Time.deltaTime;
			if (dash.TTL <= 0f)
			{
				PostUpdateCommands.RemoveComponent<Dashing>(_data.Entities[i]);
			}
			_data.Dashers[i] = dash;
		}
	}
}
