/*
 * Instantiates a prefab at a position with no rotation and returns the copy.
 */
using UnityEngine;
using Unity.Entities;

public static class BadguySpawnSystem 
{
	public static GameObject SpawnAt(Vector3 position, GameObject prefab) 
	{
		return Object.Instantiate (prefab, position, Quaternion.identity);
	}
}
