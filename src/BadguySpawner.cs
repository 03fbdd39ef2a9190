/*
 * Data for BadguySpawnerSystem: how many more prefab copies to spawn around center.
 */
using UnityEngine;

public class BadguySpawner : MonoBehaviour
{
	[SerializeField]
	public int amount;
	public Vector2 center;
	public GameObject prefab;
}
