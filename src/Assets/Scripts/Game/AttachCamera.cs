/*
 * Relays a character's lifecycle events to the camera handlers on the main camera object through
 * ExecuteEvents, so the camera needs no reference to the character. Game start and respawn attach
 * the camera to this character. A kill asks the camera to detach if it was following it, and
 * projectile hits request a limited number of shakes. Customising switches the camera to a fixed
 * viewpoint and back. Attach, detach and shake are sent only when HasGameAuthority returns true,
 * and attach and shake are skipped in replay state.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
	public class AttachCamera : Photon.PunBehaviour, ICharacterStateHandler, ICharacterCustomise
	{
		[SerializeField]
		private Transform characterFocusTransform;
		/// <summary>
		/// Shakes since the last respawn; OnProjectileHit stops once this reaches shakeMax, so with
		/// 3 only the first three hits of a life shake.
		/// </summary>
		private int shakeCount;
		private int shakeMax = 3;

		public void OnGameStart()
		{
			if (this.HasGameAuthority() && !GameController.Instance.IsReplayState())
			{
				ExecuteEvents.Execute<ICameraAttachHandler>(Camera.main.gameObject, null, delegate(ICameraAttachHandler x, BaseEventData y)
				{
					x.AttachToTarget(gameObject, false);
				});
			}
		}

		public void OnGameEnd()
		{
		}

		public void OnKill()
		{
			if (this.HasGameAuthority())
			{
				ExecuteEvents.Execute<ICameraAttachHandler>(Camera.main.gameObject, null, delegate(ICameraAttachHandler x, BaseEventData y)
				{
					x.CheckForDeathDetach(gameObject);
				});
			}
		}

		public void OnRespawn()
		{
			if (this.HasGameAuthority() && !GameController.Instance.IsReplayState())
			{
				shakeCount = 0;
				ExecuteEvents.Execute<ICameraAttachHandler>(Camera.main.gameObject, null, delegate(ICameraAttachHandler x, BaseEventData y)
				{
					x.AttachToTarget(gameObject, false);
				});
			}
		}

		public void OnReachedGoal(GoalTrigger goal)
		{
		}

		public void OnProjectileHit()
		{
			if (this.HasGameAuthority() && shakeCount < shakeMax && !GameController.Instance.IsReplayState())
			{
				CameraShake();
			}
		}

		public void OnSetInvincible(bool invincible)
		{
		}

		public void OnLocalPlayerProjectileHit(bool blockable)
		{
		}

		public void OnLocalPlayerFall()
		{
		}

		public void OnRemotePlayerFall()
		{
		}

		private void CameraShake()
		{
			shakeCount++;
			ExecuteEvents.Execute<ICameraEffectsHandler>(Camera.main.gameObject, null, delegate(ICameraEffectsHandler x, BaseEventData y)
			{
				x.CameraShake();
			});
		}

		public void SetCustomising(bool enabled)
		{
			if (enabled)
			{
				ExecuteEvents.Execute<ICameraAttachHandler>(Camera.main.gameObject, null, delegate(ICameraAttachHandler x, BaseEventData y)
				{
					x.SetLookFromTransform(characterFocusTransform);
				});
			}
			else
			{
				ExecuteEvents.Execute<ICameraAttachHandler>(Camera.main.gameObject, null, delegate(ICameraAttachHandler x, BaseEventData y)
				{
					x.SetLookFromTransform(null);
				});
			}
		}
	}
}
