using UnityEngine;

/// <summary>
/// Marks an enemy body for the enemy animation and bounce systems.
/// </summary>
public class EnemyAI : MonoBehaviour
{
}
