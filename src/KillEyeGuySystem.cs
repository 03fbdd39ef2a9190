using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;

/// <summary>
/// An eye enemy out of stamina dies: its death effect spawns where it was, and its entity and
/// GameObject are destroyed.
/// </summary>
public class KillEyeGuySystem : ComponentSystem
{
	struct Data
	{
		public readonly int Length;
		public EntityArray Entities;
		public GameObjectArray GameObjects;
		public ComponentArray<TargetTracker> Trackers;
		public ComponentDataArray<Stamina> Staminas;
		public ComponentDataArray<Position2D> Positions;
	}

	[Inject] Data _data;

	protected override void OnUpdate()
	{
		var deaths = new List<EyeGuyDeathSpawnData>();
		for (int i = 0; i < _data.Length; i++)
		{
			if (_data.Staminas[i].currentStamina > 0f)
			{
				continue;
			}

			var pos = _data.Positions[i].Value;
			deaths.Add(new EyeGuyDeathSpawnData
			{
				position = new Vector3(pos.x, pos.y, 0f),
				normal = Vector3.up,
				strength = 1f
			});
			PostUpdateCommands.DestroyEntity(_data.Entities[i]);
			Object.Destroy(_data.GameObjects[i]);
		}

		// Spawned after the loop, so the new attack entities don't change the arrays being read.
		foreach (var death in deaths)
		{
			EyeGuyDeathSpawn.Spawn(death);
		}
	}
}
