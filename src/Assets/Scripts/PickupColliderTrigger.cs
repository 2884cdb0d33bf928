/*
 * A trap-based pickup that only the server collects, when a living, spawned player character's
 * rigidbody enters its trigger. The server notifies every client by RPC with the collector's view
 * id. Each client hides the tutorial object and sends OnCollected to this object's pickup
 * handlers. A trap reset sends OnResetPickup, which clears the collected flag through this class's
 * own handler.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
	public class PickupColliderTrigger : BaseTrap, IPickupHandler, IPickupResetHandler
	{
		private bool collected;
		private bool initialCollect = true;
		[SerializeField]
		private GameObject tutorialObject;

		public void OnCollected(GameObject collector){}

		public void OnResetPickup()
		{
			collected = false;
		}

		private void OnEnable()
		{
			collected = false;
		}

		private void OnTriggerEnter(Collider collider)
		{
			if (collected)
			{
				return;
			}

			if (this.isServer())
			{
				GameObject gameObjectCheck = collider.attachedRigidbody != null ? collider.attachedRigidbody.gameObject : null;
				if (gameObjectCheck != null && Tags.IsPlayerCharacter(gameObjectCheck))
				{
					CharacterMovement character = gameObjectCheck.GetComponent<CharacterMovement>();
					if (character != null && !character.Dead && character.Spawned)
					{
						// Set on the server only, so repeated trigger entries are ignored until
						// reset.
						collected = true;
						if (initialCollect)
						{
							// initialCollect is never set back to true, so the pickup is
							// registered with the removal manager only once.
							initialCollect = false;
							TrapRemovalManager.Instance.AddRemovedTrap(this);
						}
						photonView.RPC("RpcClientPickup", PhotonTargets.All, gameObjectCheck.GetComponent<PhotonView>().viewID);

						ExecuteEvents.Execute<IPickupCollectionHandler>(collider.attachedRigidbody.gameObject, null, (x, y) => x.OnPickedupCoin(gameObject));
					}
				}
			}
		}

		[PunRPC]
		private void RpcClientPickup(int collector)
		{
			if (tutorialObject != null)
			{
				tutorialObject.SetActive(false);
			}

			PhotonView view = PhotonView.Find(collector);

			ExecuteEvents.Execute<IPickupHandler>(gameObject, null, (x, y) => x.OnCollected(view.gameObject));
		}

		protected override void TrapReset()
		{
			base.TrapReset();

			ExecuteEvents.Execute<IPickupResetHandler>(gameObject, null, (x, y) => x.OnResetPickup());
		}
	}
}
