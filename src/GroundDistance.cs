/*
 * Wraps GroundDistanceData so a GameObject can carry it as a component.
 */
using Unity.Burst.CompilerServices;
using UnityEngine;

[System.Serializable]
public class GroundDistance : ComponentDataWrapper<GroundDistanceData>
{

}
