/*
 * Checks for a wall under this object, or, with inverted set, for the absence of one. The first
 * ray ignores triggers and sees only walls. When it misses in inverted mode, a second ray against
 * the floor layer, which does hit triggers, applies BaseFloor.CanBuildOn if it finds one;
 * otherwise the result stays true.
 */
using System.Linq;
using UnityEngine;

namespace com.lordelix.TIAD
{
	public class WallAreaCheck : BaseAreaCheck
	{
		[SerializeField]
		private bool inverted;

		public override bool InternalPerformCheck()
		{
			bool valid = (inverted) ? true : false;  //false = not wall, true = is wall


			float checkDistance = 20.0f;

			Vector3 pos = transform.position;
			pos.y += checkDistance - 1;

			Ray ray = new Ray(pos, Vector3.down);
			RaycastHit hit;

			LayerMask mask = Layers.GetLayerMask(Layers.Wall);
			if (Physics.Raycast(ray, out hit, checkDistance, mask, QueryTriggerInteraction.Ignore))
			{
				if (hit.collider.gameObject.layer == LayerMask.NameToLayer(Layers.Wall))
				{
					valid = (inverted) ? false: true;
				}
			}
			else if (inverted)
			{ 
				//also check doors
				//doors have wall triggers, so switch away from the wall layer
				mask = Layers.GetLayerMask(Layers.Floor);
				if (Physics.Raycast(ray, out hit, checkDistance, mask, QueryTriggerInteraction.Collide))
				{
					BaseFloor baseFloor = hit.collider.gameObject.GetComponent<BaseFloor>();
					if (baseFloor != null)
					{ 
						valid = (baseFloor.CanBuildOn);
					}
				}
			}

			return valid;
		}

	}
}
