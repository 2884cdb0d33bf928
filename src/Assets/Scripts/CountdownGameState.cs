/*
 * Shows the countdown before a round: on entry it switches the music theme to none, fades the
 * countdown panel in with a punch-scaled "get ready" text and a sound at pitch 1.2. After 1.5
 * seconds it shows "go", plays the sound at pitch 1.8 and fades the panel out over one second,
 * then deactivates it. The 1.5-second time limit matches the coroutine's wait.
 */
using com.lordelix.TIAD.UI;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;

namespace com.lordelix.TIAD
{
	public class CountdownGameState : BaseGameState
	{
		[SerializeField] private CanvasGroup countdownCanvasGroup;
		[SerializeField] private Text countdownText;
		[SerializeField] private AudioSource audioSource;

		protected override GameController.GameState StateType
		{
			get { return GameController.GameState.Countdown; }
		}

		protected override float TimeLimit
		{
			get {return 1.5f; }
		}

		protected void Start()
		{
			// The panel starts invisible and inactive until EnterState fades it in.
			countdownCanvasGroup.alpha = 0f;
			countdownCanvasGroup.gameObject.SetActive(false);
		}

		protected override void EnterState()
		{
			base.EnterState();

			MusicController.PlayTheme(MusicController.MusicThemes.None, -1f, false);

			countdownCanvasGroup.gameObject.SetActive(true);
			countdownCanvasGroup.DOFade(1f, 0.5f);

			audioSource.pitch = 1.2f;
			audioSource.Play();

			countdownText.text = LocalisationManager.GetLocalisedString("game_countdown_get_ready");
			countdownText.transform.DOPunchScale(new Vector3(1.175f, 1.175f, 1.175f), 0.5f, 10, 0.5f);

			StartCoroutine(Countdown());
		}

		private IEnumerator Countdown()
		{
			yield return new WaitForSeconds(1.5f);

			countdownText.text = LocalisationManager.GetLocalisedString("game_countdown_go");
			countdownText.transform.DOPunchScale(new Vector3(1.175f, 1.175f, 1.175f), 0.5f, 10, 0.5f);
			countdownCanvasGroup.DOFade(0f, 1f).OnComplete(() =>
			{
				countdownCanvasGroup.gameObject.SetActive(false);
			});

			audioSource.pitch = 1.8f;
			audioSource.Play();
		}
	}
}
