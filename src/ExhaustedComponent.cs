/*
 * Wraps the Exhausted data so a GameObject can carry it as a component.
 */
using UnityEngine;

public class ExhaustedComponent : ComponentDataWrapper<Exhausted>
{
}
