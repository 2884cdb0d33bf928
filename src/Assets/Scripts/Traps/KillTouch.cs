/*
 * Kills what touches this object. Solid collisions always reach OnTouchedObject, while trigger
 * contacts reach it only when allowTrigger is set and only for objects with a CharacterMovement in
 * their parents. The kill runs only where the touched object's PhotonView has game authority. It
 * credits the parent BaseTrap as last trap owner, then sends the hit and an optional squash or
 * dismember.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
	public class KillTouch : MonoBehaviour
	{
		public bool Active = true;
		[SerializeField]
		private bool killNPCs = true;

		[SerializeField]
		private bool crushPlayers;
		[SerializeField]
		private bool dismemberPlayers;

		[SerializeField]
		private bool allowTrigger;

		protected void OnTriggerEnter(Collider collider)
		{
			if (!allowTrigger)
				return;
			CharacterMovement character = collider.gameObject.GetComponentInParent<CharacterMovement>();
			if (character != null)
			{
				OnTouchedObject(character.gameObject);
			}
		}

		protected void OnCollisionEnter(Collision collision)
		{
			OnTouchedObject(collision.gameObject);
		}

		protected virtual void OnTouchedObject(GameObject collidedObject)
		{
			if (!Active)
				return;

			if (!killNPCs && Tags.IsNPC(collidedObject))
				return;

			PhotonView view = collidedObject.GetComponent<PhotonView>();
			if (view != null && view.HasGameAuthority())
			{
				var trap = GetComponentInParent<BaseTrap>();
				if (trap != null)
				{
					ExecuteEvents.Execute<ICharacterSetLastTrapOwner>(collidedObject, null, (x, y) => x.SetLastTrapOwner(trap));
				}

				ExecuteEvents.Execute<ICharacterStateHandler>(collidedObject, null, (x, y) => x.OnLocalPlayerProjectileHit(false));

				// Crushing wins when both flags are set; with neither set, only the hit is sent.
				if (crushPlayers)
					ExecuteEvents.Execute<ICharacterSquashHandler>(collidedObject, null, (x, y) => x.SquashCharacter());
				else if (dismemberPlayers)
					ExecuteEvents.Execute<ICharacterDismemberHandler>(collidedObject, null, (x, y) => x.DismemberCharacter());
			}
		}
	}
}
