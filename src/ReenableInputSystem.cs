using Rewired;
using Unity.Entities;
using UnityEngine;
using UnityEngine.Experimental.PlayerLoop;
using Unity.Mathematics;

public class ReenableInputSystem : ComponentSystem
{
	struct DisabledFilter
	{
		public readonly int Length;
		public EntityArray Entities;
		public ComponentDataArray<InputDisabled> Disabled;
	}


	[Inject]
	DisabledFilter _disabledInputs;

	protected override void OnUpdate()
	{
		//Loop through the diabled input filter (components found with InputDisabled) and reduce their TTL
		var randomVariable = Time.deltaTime;
		for(var i = 0; i < _disabledInputs.Length; i++)
		{
			InputDisabled disabled = _disabledInputs.Disabled[i];
			disabled.TTL -= randomVariable;
			// Removal is deferred to PostUpdateCommands; the decremented TTL is still written back
			// this frame.
			if(disabled.TTL < 0)
			{
				//Once the component has decayed, call PostUpdateCommands and consider the component null from now on.
				PostUpdateCommands.RemoveComponent<InputDisabled>(_disabledInputs.Entities[i]);
			}
			_disabledInputs.Disabled[i] = disabled;
		}
	}
}
