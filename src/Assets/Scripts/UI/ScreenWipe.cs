using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
	/// <summary>
	/// The full-screen wipe between states and scenes: a CanvasGroup that fades in to cover the game (with a message)
	/// and fades out to show it.
	/// </summary>
	public class ScreenWipe : MonoBehaviour
	{
		public enum WipeMessageType
		{
			None,
			Loading,
			Returning,
			ReturningToHost,
			LocalMultiplayer,
			OnlineMultiplayer,
			RETURNING_TO_MENU,
			LEAVING_CHALLENGE
		}

		private static ScreenWipe instance;

		public static ScreenWipe Instance
		{
			get { return instance; }
		}

		[SerializeField]
		private CanvasGroup canvasGroup;

		[SerializeField]
		private Text messageText;

		[SerializeField]
		private float wipeTime = 0.4f;

		/// <summary>
		/// True while the game is shown, false while the wipe covers it.
		/// </summary>
		public bool ScreenIsVisible { get; private set; }

		private void Awake()
		{
			instance = this;
		}

		/// <summary>
		/// The wipe starts at the call; the returned coroutine lasts until it is done.
		/// </summary>
		public IEnumerator ShowScreen()
		{
			return Wipe(true, WipeMessageType.None);
		}

		public IEnumerator HideScreen(WipeMessageType message)
		{
			return Wipe(false, message);
		}

		public IEnumerator FullWipe()
		{
			yield return HideScreen(WipeMessageType.None);
			yield return ShowScreen();
		}

		private IEnumerator Wipe(bool show, WipeMessageType message)
		{
			ScreenIsVisible = show;
			if (!show)
			{
				// Message keys are snake case: ReturningToHost and RETURNING_TO_MENU give returning_to_host, returning_to_menu.
				messageText.text = message == WipeMessageType.None ? string.Empty : LocalisationManager.GetLocalisedString(
					"screen_wipe_" + LocalisationManager.ToKey(message));
			}
			canvasGroup.blocksRaycasts = !show;
			canvasGroup.DOKill();
			canvasGroup.DOFade(show ? 0f : 1f, wipeTime);
			return WaitForWipe();
		}

		private IEnumerator WaitForWipe()
		{
			yield return new WaitForSeconds(wipeTime);
		}
	}
}
