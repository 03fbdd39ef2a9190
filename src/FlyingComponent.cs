/*
 * Wraps the Flying data so a GameObject can carry it as a component.
 */
using UnityEngine;

public class FlyingComponent : ComponentDataWrapper<Flying>
{
}
