/*
 * Shows the Photon round-trip time every frame. Unless alwaysShow is set, a ping above 125 flashes
 * it to full opacity, after which it fades out over four seconds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
	public class PingIndicator : MonoBehaviour
	{
		[SerializeField]
		private Text textPingValue;

		[SerializeField]
		private bool alwaysShow;

		private CanvasGroup canvasGroup;

		public static PingIndicator Instance
		{
			get;
			private set;
		}

		public void Start()
		{
			Instance = this;
			canvasGroup = GetComponent<CanvasGroup>();
		}

		public void UpdateValue(int ping)
		{
			textPingValue.text = ping.ToString();
			if (!alwaysShow && ping > 125)
			{
				canvasGroup.alpha = 1f;
			}
		}

		private void Update()
		{
			if (PhotonNetwork.offlineMode)
			{
				// Offline mode deactivates the object, which stops later Update calls.
				base.gameObject.SetActive(false);
			}
			UpdateValue(PhotonNetwork.networkingPeer.RoundTripTime);
			if (!alwaysShow && canvasGroup.alpha > 0f)
			{
				canvasGroup.alpha -= Time.deltaTime * 0.25f;
				canvasGroup.alpha = Mathf.Clamp01(canvasGroup.alpha);
			}
		}
	}
}
