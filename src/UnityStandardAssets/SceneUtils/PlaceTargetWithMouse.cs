/*
 * On a left click, raycasts from the main camera through the cursor. It moves this object
 * surfaceOffset off the hit surface along its normal and sends SetTarget with this transform to
 * setTargetOn when one is assigned.
 */
using UnityEngine;

namespace UnityStandardAssets.SceneUtils
{
	public class PlaceTargetWithMouse : MonoBehaviour
	{
		public GameObject setTargetOn;
		public float surfaceOffset = 1.5f;
		
		void Update ()
		{
			if (Input.GetMouseButtonDown (0)) {
				Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
				
				RaycastHit hit;
				if (Physics.Raycast (ray, out hit)) {
					transform.position = hit.point + hit.normal * surfaceOffset;
					if (setTargetOn != null) {
						setTargetOn.SendMessage ("SetTarget", transform);
					}
				}
			}
		}
	}
}
