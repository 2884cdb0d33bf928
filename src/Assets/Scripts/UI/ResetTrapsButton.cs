using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
	public class ResetTrapsButton : MonoBehaviour
	{
		private Vector3 showPos = Vector3.zero;

		private Vector3 HidePos
		{
			get
			{
				var rt = transform as RectTransform;
				return new Vector3 (rt.rect.width * 2, 0f, 0f);
			}
		}
		
		private bool active = false;

		protected void Start()
		{
			if (!GameController.Instance.IsChallengeMode && !GameController.IsInLevelEditor)
			{
				Destroy(gameObject);
				return;
			}

			// setup callbacks
			GetComponent<Button>().onClick.AddListener(OnButtonClicked);

			// start at the hidden position (used in animations)
			(transform as RectTransform).anchoredPosition = HidePos;

			// by default, this object should be hidden by default, we'll manage this from the challenge mode UI
			gameObject.SetActive (false);
		}

		private void OnButtonClicked()
		{
			if (active)
			{
				// fire of an event for buildstate to handle
				ExecuteEvents.Execute<IBuildGameStateEventsHandler>(GameController.Instance.gameObject, null, (x, y) => x.ResetTrapsChallengeMode());
			}
		}

		public void Show()
		{
			gameObject.SetActive(true);
			
			// set our object to active so the button responds
			active = true;
			
			// swiping animation
			DOTween.Kill(transform as RectTransform);
			(transform as RectTransform).DOAnchorPos(showPos, 0.5f);
		}

		public void Hide()
		{
			// set our object to inactive
			active = false;
			
			DOTween.Kill(transform as RectTransform);
			(transform as RectTransform).DOAnchorPos(HidePos, 0.5f).OnComplete(() =>
			{
				// deactivate this gameobject when the animation is complete
				gameObject.SetActive(false);
			});
		}

		protected void Update()
		{
			if (active && GameInput.GetButtonActionDown(GameInput.ButtonAction.ShowCharacterCustomise))
			{
				OnButtonClicked();
			}
		}
	}
}
