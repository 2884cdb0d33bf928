/*
 * Fires a trap when locally owned characters enter this trigger volume, and releases it when the
 * last one leaves. OnTriggerEnter adds qualifying characters to a shared list and may fire the
 * trap at once. OnTriggerStay fires it again while characters remain inside and at least one is
 * off cooldown, and OnTriggerExit removes them. Per-character cooldowns are timestamps keyed by
 * character. Nothing is added until OnTrapGameStart sets triggerEnabled, and both it and
 * OnResetTrap empty the list and the cooldowns.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
	public class TriggerArea : Photon.PunBehaviour, ITrapEventHandler
	{
		public List<CharacterMovement> ContainedCharacters
		{
			get { return characters; }

		}
		[SerializeField]
		private BaseTrap triggerTrap;

		[SerializeField]
		private bool allowDead;

		[SerializeField]
		private Transform lineOfSightTransform;

		[SerializeField]
		private bool perCharacterCooldown;
		[SerializeField]
		private float cooldownTime;

		private bool triggerEnabled;

		[SerializeField]
		private bool recordInteractionWithPlayerStats;


		private List<CharacterMovement> characters = new List<CharacterMovement>();
		/// <summary>
		/// Maps each character to the Time.time of its last firing; entries are written only when
		/// perCharacterCooldown is on.
		/// </summary>
		private Dictionary<CharacterMovement, float> characterTimes = new Dictionary<CharacterMovement, float>();

		void OnTriggerEnter(Collider other)
		{
			if (!triggerEnabled)
				return;

			// Only colliders with an attached rigidbody count, and the character is looked up on
			// the rigidbody's object rather than the collider's.
			if (other.attachedRigidbody == null) return;
			if (Tags.IsCharacter(other.attachedRigidbody.gameObject))
			{
				CharacterMovement character = other.attachedRigidbody.gameObject.GetComponent<CharacterMovement>();
				// Only characters whose photonView reports isMine are tracked.
				if (character != null && character.photonView.isMine)
				{
					if (!character.Dead || allowDead)
					{
						// The character is recorded even when the trap does not fire now, so
						// OnTriggerStay can fire it later.
						characters.Add(character);
						if (triggerTrap != null && triggerTrap.CanTrigger() && LineofSightCheck(character.transform) && !CharacterOnCooldown(character))
						{
							triggerTrap.Trigger();
							StoreCharacterCooldown(character);
							if (recordInteractionWithPlayerStats)
							{
								ExecuteEvents.Execute<ICharacterSetLastTrapOwner>(character.gameObject, null, (x, y) => x.SetLastTrapOwner(triggerTrap));
							}
						}

						//used only for kill traps sometimes
						if (triggerTrap == null && recordInteractionWithPlayerStats)
						{
							// With no trap assigned, the nearest BaseTrap on this object or a
							// parent is recorded as the character's last trap owner instead.
							var parentTrap = GetComponentInParent<BaseTrap>();
							if (parentTrap)
							{
								ExecuteEvents.Execute<ICharacterSetLastTrapOwner>(character.gameObject, null, (x, y) => x.SetLastTrapOwner(parentTrap));
							}
						}
					}
				}
			}
		}
		private bool LineofSightCheck(Transform target)
		{
			if (lineOfSightTransform == null)
				return true;

			Vector3 dir = target.position - lineOfSightTransform.position;
			// Any hit on the Wall or WallTrap layers between the origin and the target blocks the
			// trigger; trigger colliders are ignored by the ray.
			if (Physics.Raycast(lineOfSightTransform.position, dir.normalized, dir.magnitude, Layers.GetLayerMask(Layers.Wall) | Layers.GetLayerMask(Layers.WallTrap), QueryTriggerInteraction.Ignore))
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		void OnTriggerStay()
		{
			if (characters.Count > 0 && triggerTrap != null && triggerTrap.CanTrigger())
			{
				bool shouldTrigger = false;
				// everyoneOnCooldown flips to false once any contained character is off cooldown.
				// The loop stops early only after a living, visible character has been found and
				// some character so far was off cooldown.
				bool everyoneOnCooldown = true;
				foreach (CharacterMovement c in characters)
				{
					if (!CharacterOnCooldown(c))
					{
						everyoneOnCooldown = false;
					}
					if (!c.Dead && LineofSightCheck(c.transform))
					{
						shouldTrigger = true;
						if (!everyoneOnCooldown)
							break;
					}
				}

				// With allowDead set, the trap fires even if no character is alive and visible.
				// Firing restarts the cooldown of every contained character: if A is free and B
				// fired 1 s ago with cooldownTime 2, B's timer restarts too.
				if (shouldTrigger || allowDead)
				{
					if (!everyoneOnCooldown)
					{
						foreach (CharacterMovement c in characters)
						{
							StoreCharacterCooldown(c);
						}
						triggerTrap.Trigger();
					}
				}
			}
		}

		void OnTriggerExit(Collider other)
		{
			if (other.attachedRigidbody == null) return;
			if (Tags.IsCharacter(other.attachedRigidbody.gameObject))
			{
				CharacterMovement character = other.attachedRigidbody.gameObject.GetComponent<CharacterMovement>();
				if (character.photonView.isMine)
				{
					characters.Remove(character);
					// UnTrigger runs only when the list empties, so the trap stays triggered while
					// anyone remains inside.
					if (characters.Count == 0 && triggerTrap != null)
					{
						triggerTrap.UnTrigger();
					}

					//used only for kill traps sometimes
					if (triggerTrap == null)
					{
						var parentTrap = GetComponentInParent<BaseTrap>();
						if (parentTrap)
						{
							ExecuteEvents.Execute<ICharacterSetLastTrapOwner>(character.gameObject, null, (x, y) => x.UnsetLastTrapOwner(parentTrap));
						}
					}
				}
			}
		}

		private void StoreCharacterCooldown(CharacterMovement character)
		{
			if (!perCharacterCooldown)
				return;
			if (characterTimes.ContainsKey(character))
			{
				characterTimes[character] = Time.time;
			}
			else
			{
				characterTimes.Add(character, Time.time);
			}
		}

		private bool CharacterOnCooldown(CharacterMovement character)
		{
			if (!perCharacterCooldown)
				return false;
			if (characterTimes.ContainsKey(character))
			{
				// For example, fired at 10.0 with cooldownTime 3: at 12.5, 2.5 < 3 keeps it on
				// cooldown; at 13.0 it is free.
				float timePassed = Time.time - characterTimes[character];
				return timePassed < cooldownTime;
			}
			return false;
		}

		private void ResetCooldowns()
		{
			characterTimes.Clear();
		}

		#region ITrapEventHandler implementation

		public void OnTrapGameStart()
		{
			characters.Clear();
			ResetCooldowns();
			triggerEnabled = true;
			// The list is cleared before the collider is toggled, so only characters that report a
			// new enter are tracked afterwards.
			GetComponent<Collider>().enabled = false;
			GetComponent<Collider>().enabled = true;
		}

		public void OnResetTrap()
		{
			characters.Clear();
			ResetCooldowns();
			triggerEnabled = false;
			GetComponent<Collider>().enabled = false;
			GetComponent<Collider>().enabled = true;
		}

		#endregion

		#region ITrapEventHandler implementation
		public void RemoveTrap(bool replaceFloor = false, bool animate = true)
		{
		}

		public void OnDisableTrap()
		{
			// Only new entries are blocked; OnTriggerStay and OnTriggerExit still act on
			// characters already in the list.
			this.triggerEnabled = false;
		}

		#endregion

		#region ITrapEventHandler implementation
		public void DisableBomb()
		{
		}

		public void HideTrapForRemoval(bool animate = true)
		{
		}
		#endregion
	}
}
