/*
 * Moves a trap back and forth between startPosition and endPosition with a DOTween yoyo loop once
 * the game starts, and keeps clients in step over Photon. The server broadcasts its tween position
 * by RPC at short random intervals, and clients snap to it when they drift by netSnapThreshold or
 * more. The serialized stream carries the endpoints and the active flag, so clients start, stop or
 * reset the motion themselves.
 */
using UnityEngine;
using DG.Tweening;

namespace com.lordelix.TIAD
{
	public class BouncePath : BaseTrap
	{
		public override bool DontDestroy { get { return true; } }
		public Vector3 startPosition = Vector3.zero;
		public Vector3 endPosition = Vector3.zero;

		[SerializeField]
		private float time = 0;
		[SerializeField]
		private Ease easeType = Ease.InOutSine;
		[SerializeField]
		private float netSnapThreshold = 0.01f;

		private bool active = false;

		private float resyncTimer = .5F;
		private Tween tween;
		void Update()
		{
			if (tween != null && active)
			{
				// One full yoyo cycle lasts time * 2 seconds, and wrapping fullPosition back into
				// that range keeps the value sent to clients bounded; for example, with time 3 a
				// position of 6.4 becomes 0.4.
				if (tween.fullPosition > time * 2.0f)
				{
					tween.fullPosition -= time * 2.0f;
				}

				if (this.isServer()) 
				{
					resyncTimer -= Time.deltaTime;
					if (resyncTimer < 0) {
						float clientPosFloat = tween.fullPosition;
						photonView.RPC("RpcReSync", PhotonTargets.All, clientPosFloat);
						resyncTimer = UnityEngine.Random.Range (0.25f, 0.5f);
					}
				}
			}

		}
		[PunRPC]
		private void RpcReSync (float serverValue) {

			if (tween == null)
				return;
			float clientPosFloat = tween.fullPosition;

			if (Mathf.Abs (serverValue - clientPosFloat) >= netSnapThreshold) {
				tween.fullPosition = serverValue;
			}
		}

		protected override void TrapReset()
		{
			base.TrapReset();
			DOTween.Kill(transform, false);
			transform.position = startPosition;
			active = false;

		}
		protected override void TrapGameStart()
		{
			base.TrapGameStart();
			StartTween();

			active = true;
		}

		private void StartTween()
		{
			// A zero vector for either endpoint counts as unset, so no tween is created.
			if (startPosition == Vector3.zero || endPosition == Vector3.zero)
				return;
			transform.position = startPosition;
			tween = transform.DOMove(endPosition, time, false).SetLoops(-1, LoopType.Yoyo).SetEase(easeType);
		}
		public override void OnDisableTrap()
		{
			DOTween.Kill(transform, false);
		}
		public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			base.OnPhotonSerializeView(stream, info);
			if (stream.isWriting)
			{
				stream.SendNext(startPosition);
				stream.SendNext(endPosition);
				stream.SendNext(active);
			}
			else
			{
				startPosition = (Vector3)stream.ReceiveNext();
				endPosition = (Vector3)stream.ReceiveNext();
				bool newActive = (bool)stream.ReceiveNext();
				if (newActive != active) {
					active = newActive;
					DOTween.Kill(transform, false);
					if (active)
						StartTween();
				}
				if (!active)
					transform.position = startPosition;
			}
		}
	}

}
