/*
 * Server-side trigger zone that tells characters about triggerTrap through
 * ICharacterSetLastTrapOwner events. On entry a living character gets DisableReset, plus
 * SetLastTrapOwner when registerAsKillTrap is set. On exit it gets EnableReset, plus
 * UnsetLastTrapOwner under the same flag. Only colliders with an attached rigidbody whose object
 * is tagged as a character are handled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
	public class DangerTrackArea : Photon.PunBehaviour
	{
		[SerializeField]
		private BaseTrap triggerTrap;
		[SerializeField]
		private bool registerAsKillTrap;

		void OnTriggerEnter(Collider other)
		{
			if (this.isServer())
			{
				if (other.attachedRigidbody == null) return;
				if (Tags.IsCharacter(other.attachedRigidbody.gameObject))
				{
					CharacterMovement character = other.attachedRigidbody.gameObject.GetComponent<CharacterMovement>();

					if (character != null)
					{
						// Dead characters are skipped on entry only; the exit events are sent
						// regardless.
						if (!character.Dead && triggerTrap != null)
						{
							if (registerAsKillTrap)
							{
								ExecuteEvents.Execute<ICharacterSetLastTrapOwner>(character.gameObject, null, (x, y) => x.SetLastTrapOwner(triggerTrap));
							}

							ExecuteEvents.Execute<ICharacterSetLastTrapOwner>(character.gameObject, null, (x, y) => x.DisableReset(triggerTrap));
						}
					}
				}
			}
		}

		void OnTriggerExit(Collider other)
		{
			if (this.isServer())
			{
				if (other.attachedRigidbody == null) return;
				if (Tags.IsCharacter(other.attachedRigidbody.gameObject))
				{
					CharacterMovement character = other.attachedRigidbody.gameObject.GetComponent<CharacterMovement>();

					if (triggerTrap != null)
					{
						if (registerAsKillTrap)
						{
							ExecuteEvents.Execute<ICharacterSetLastTrapOwner>(character.gameObject, null, (x, y) => x.UnsetLastTrapOwner(triggerTrap));
						}

						ExecuteEvents.Execute<ICharacterSetLastTrapOwner>(character.gameObject, null, (x, y) => x.EnableReset(triggerTrap));
					}
				}
			}
		}
	}
}
