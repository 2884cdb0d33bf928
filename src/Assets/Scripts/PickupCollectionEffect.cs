/*
 * On collection, plays a sound for a collector with game authority and records where the pickup
 * was. It then tweens the pickup upward and shrinks it away. A reset restores the saved position
 * and the 0.15 scale.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
	public class PickupCollectionEffect : MonoBehaviour, IPickupHandler, IPickupResetHandler
	{
		[SerializeField]
		private AudioSource collectSound;

		private Transform localTransform;

		private Vector3? resetPosition;

		// Use this for initialization
		private void Start()
		{
			localTransform = GetComponent<Transform>();
		}

		private void OnEnable()
		{
			localTransform = GetComponent<Transform>();
			localTransform.localScale = new Vector3(0.15f, 0.15f, 0.15f);
		}

		public void OnCollected(GameObject collector)
		{
			CharacterMovement localCharacter = collector.GetComponent<CharacterMovement>();

			if (localCharacter.HasGameAuthority() && collectSound != null)
			{
				collectSound.Play();
			}

			if (!GameController.Instance.IsReplayState())
			{
				// Not overwritten during replay, so a reset returns the pickup to the position
				// saved in live play.
				resetPosition = localTransform.position;
			}

			Sequence seq = DOTween.Sequence();
			seq.Append(localTransform.DOBlendableMoveBy(new Vector3(0, 2, 0), 0.75f).SetEase(Ease.OutBounce));
			// The shrink starts 0.25 s into the 0.75 s rise, so the whole effect lasts 1 s.
			seq.Insert(0.25f, localTransform.DOScale(0, 0.75f));
		}

		public void OnResetPickup()
		{
			// Nothing happens unless a position was saved; clearing it makes a second reset a
			// no-op.
			if (resetPosition != null)
			{
				localTransform.localScale = new Vector3(0.15f, 0.15f, 0.15f);
				localTransform.position = (Vector3) resetPosition;
				resetPosition = null;
			}
		}
	}
}
