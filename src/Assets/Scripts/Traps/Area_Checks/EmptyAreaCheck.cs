/*
 * Casts a ray down from 19 units above this object, 20 units long, against the floor and wall
 * layers. A miss counts as empty and valid. A BaseFloor hit is valid if it can be built on or
 * ignoreCanBuildOnFlag is set. Any other hit is valid only on the floor layer.
 */
using UnityEngine;

namespace com.lordelix.TIAD
{
	public class EmptyAreaCheck : BaseAreaCheck
	{
		[SerializeField]
		private bool ignoreCanBuildOnFlag;
		public override bool InternalPerformCheck()
		{
			bool valid = true;//true = is empty

			float checkDistance = 20.0f;

			Vector3 pos = transform.position;
			pos.y += checkDistance - 1;

			Ray ray = new Ray(pos, Vector3.down);
			RaycastHit hit;

			LayerMask mask = Layers.GetLayerMask(Layers.Floor) | Layers.GetLayerMask(Layers.Wall);
			if (Physics.Raycast(ray, out hit, checkDistance, mask, QueryTriggerInteraction.Collide))
			{
				BaseFloor baseFloor = hit.collider.gameObject.GetComponent<BaseFloor>();
				if (baseFloor != null)
				{
					valid = (baseFloor.CanBuildOn || ignoreCanBuildOnFlag);
				}
				else
				{
					valid = (hit.collider.gameObject.layer == LayerMask.NameToLayer(Layers.Floor));
				}
			}
			return valid;
		}

	}
}
