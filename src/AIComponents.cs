/*
 * Holds ECS data for AI players: a current state with target entity and cooldown, a disposition
 * enum whose zero value is NotAI, and a PlayerInput wrapper.
 */
using Unity.Entities;
using UnityEngine;

public struct AIPlayerComponent : IComponentData
{
	public enum AIState
	{
		Idle, Chase, Attack, Defend, Flee
	}
	public AIState currentState;
	public Entity target;
	public float CoolDown;
	
}
public enum AIDisposition
{
	NotAI = 0,
	Default = -1,
	Dumb = -2,
	Helpless = -3
}

[System.Serializable]
public struct AIInput : IComponentData
{
	public PlayerInput Value;
}
