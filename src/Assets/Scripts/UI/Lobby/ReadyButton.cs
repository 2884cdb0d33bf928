/*
 * A ready/done/skip button that slides in from the right, shows a tick or cross, and on each press
 * passes the pressing player to GameController through one of three event handler interfaces
 * chosen by Mode. Show(mode) resets the ready state, sets the label and starts a looping glow and
 * a popup coroutine. Hide and HideInstantly slide the button out and deactivate it. Presses come
 * from the Button click in online play, and from Update polling the Ready action for the local
 * player or for each local-multiplayer player. OnDone lets other code mark the button finished.
 * readyState and animated are shared between Show, OnDone, Animate and PressedFinishedButton.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using System;

namespace com.lordelix.TIAD.UI
{
    public class ReadyButton : MonoBehaviour
    {
        [SerializeField]
        private RectTransform scaleContainer = null;

        [SerializeField]
        private Image tickImage = null;

        [SerializeField]
        private Image fillImage = null;

        [SerializeField]
        private Text countdownText = null;

        [SerializeField]
        private Sprite tickSprite = null;

        [SerializeField]
        private Sprite crossSprite = null;

        [SerializeField]
        private GameObject controllerButton = null;

        [SerializeField]
        private RectTransform glow = null;

        [SerializeField]
        private RectTransform popup = null;

        private RectTransform rectTransform = null;

        [SerializeField]
        private Button finishedButton = null;

        [SerializeField]
        private Text finishedButtonText = null;

        /// <summary>
        /// When true, each press toggles readyState and swaps the icon between tick and cross. Show
        /// forces true for Trap and false for Replay, so Lobby and None keep the inspector value.
        /// </summary>
        [SerializeField]
        private bool reversible = false;

        /// <summary>
        /// Limits a non-reversible button to one tick animation per Show.
        /// </summary>
        private bool animated = false;

        private bool readyState = false;

        public enum Mode
        {
            None,
            Trap,
            Replay,
            Lobby
        }

        Mode buttonMode = Mode.None;

        [SerializeField]
        private float hideDelay = 1.0f;

        Vector3 showPos = Vector3.zero;

        /// <summary>
        /// Two widths right of the anchored origin, e.g. a width of 150 gives (300, 0, 0), so the
        /// button sits fully off its shown spot.
        /// </summary>
        Vector3 HidePos { get { return new Vector3(rectTransform.rect.width * 2, 0, 0); } }

        void Start()
        {
            GetComponent<Button>().onClick.AddListener(OnClicked);
            rectTransform = GetComponent<RectTransform>();
            // The button starts off-screen and inactive, so it stays hidden until the first Show.
            rectTransform.anchoredPosition = HidePos;
            gameObject.SetActive(false);
        }

        public void Show(Mode mode)
        {
            switch(mode) {
                case Mode.Trap:
                    reversible = true;
                    break;
                case Mode.Replay:
                    reversible = false;
                    break;
            }
            buttonMode = mode;
            animated = false;
            readyState = false;
            // A non-reversible button starts with a white tick that Animate turns green. A
            // reversible one starts with a red cross, meaning not ready yet.
            if(!reversible) {
                tickImage.color = Color.white;
                tickImage.sprite = tickSprite;
            } else {
                tickImage.color = Color.red;
                tickImage.sprite = crossSprite;
            }

            if(buttonMode == Mode.Trap) {
                finishedButtonText.text = LocalisationManager.GetLocalisedString("ready_button_done");
            } else if(buttonMode == Mode.Replay) {
                finishedButtonText.text = LocalisationManager.GetLocalisedString("ready_button_skip");
            } else if(buttonMode == Mode.Lobby) {
                finishedButtonText.text = LocalisationManager.GetLocalisedString("ready_button_ready");
            }

            DOTween.Kill(glow);
            glow.localScale = Vector3.one;
            // A loop count of -1 with Yoyo repeats forever, pulsing the glow between unit scale
            // and (1.05, 1.08). The earlier Kill and scale reset stop repeated Show calls from
            // stacking loops.
            glow.DOScale(new Vector3(1.05f, 1.08f, 1.0f), 0.75f).SetLoops(-1, LoopType.Yoyo);

            finishedButton.interactable = true;
            gameObject.SetActive(true);
            DOTween.Kill(rectTransform);
            rectTransform.DOAnchorPos(showPos, 0.5f);
            // Stops any earlier Popup loop so repeated Show calls run only one.
            StopAllCoroutines();
            if(popup != null) {
                StartCoroutine(Popup());
            }
        }

        private IEnumerator Popup()
        {
            // Each cycle waits 2 s, bounces the popup open, leaves it for 10 s, bounces it shut,
            // then waits 8 s, so the popup reappears every 20 s.
            while (true) {
                yield return new WaitForSeconds(2.0f);
                popup.DOScaleY(1.0f, 0.4f).SetEase(Ease.OutBounce);
                yield return new WaitForSeconds(10.0f);
                popup.DOScaleY(0.0f, 0.4f).SetEase(Ease.InBounce);
                yield return new WaitForSeconds(8.0f);
            }
        }

        public void Hide()
        {
            // Stops the popup loop and shrinks the popup over 1 s, then slides the button out
            // after hideDelay and deactivates it on completion.
            StopAllCoroutines();
            DOTween.Kill(popup);
            if(popup != null) { popup.DOScaleY(0.0f, 1.0f).SetEase(Ease.InBounce); }
            DOTween.Kill(rectTransform);
            rectTransform.DOAnchorPos(HidePos, 0.5f).SetDelay(hideDelay).OnComplete(() =>
            {
                gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// Not immediate: it skips hideDelay and shrinks the popup in 0.25 s, but the 0.5 s slide
        /// still runs before deactivation.
        /// </summary>
        public void HideInstantly()
        {
            StopAllCoroutines();
            if(popup != null) { popup.DOScaleY(0.0f, 0.25f).SetEase(Ease.InBounce); }
            rectTransform.DOAnchorPos(HidePos, 0.5f).OnComplete(() =>
            {
                gameObject.SetActive(false);
            });
        }

        public void OnDone(bool force = false)
        {
            if(force) { readyState = true; }
            // For a one-shot or forced finish, the label changes to the waiting text and the
            // button is disabled. Because Update's online path checks interactable, this also
            // stops keyboard and controller presses.
            if(!reversible || force) {
                finishedButtonText.text = LocalisationManager.GetLocalisedString("ready_button_waiting_for_others");
                finishedButton.interactable = false;
            }
            Animate();
        }

        private void Animate()
        {
            // Non-reversible buttons animate once per Show, while reversible ones animate on every
            // toggle. The icon turns green when ready or one-shot, and red otherwise.
            if(!animated || reversible) {
                if(reversible) {
                    tickImage.sprite = readyState ? tickSprite : crossSprite;
                }
                animated = true;
                // DOKill(true) completes any running punch first, so the new punch starts from the
                // resting scale.
                tickImage.transform.DOKill(true);
                tickImage.DOColor(readyState || !reversible ? Color.green : Color.red, 0.5f);
                tickImage.transform.DOPunchScale(new Vector3(1.25f, 1.25f, 1.25f), 0.45f, 4, 1);
            }
        }

        public void OnClicked()
        {
            // Only online clicks are handled here. In local multiplayer, Update polls each
            // player's input instead.
            if(!GameController.IsLocalMultiplayer) {
                PressedFinishedButton(NetPlayer.GetLocalNetPlayer());
            }
        }

        public void PressedFinishedButton(NetPlayer player)
        {
            // In local multiplayer, presses from several players share one button, so its tick
            // state is left alone and only the pulse and event fire.
            if(!GameController.IsLocalMultiplayer) {
                if(reversible) { readyState = !readyState; }
                Animate();
            }
            scaleContainer.localScale = Vector3.one;
            scaleContainer.DOScale(1.05f, 0.1f).SetLoops(2, LoopType.Yoyo);
            // Mode.None sends no event. Trap passes the player's NetTrapPlacement component rather
            // than the player.
            if(buttonMode == Mode.Trap) {
                ExecuteEvents.Execute<IBuildGameStateEventsHandler>(GameController.Instance.gameObject, null, (x,y) => x.OnReadyButtonPressed(player.gameObject.GetComponent<NetTrapPlacement>()));
            } else if(buttonMode == Mode.Replay) {
                ExecuteEvents.Execute<IReplayReadyEventHandler>(GameController.Instance.gameObject, null, (x,y) => x.OnPlayerSkip(player));
            } else if(buttonMode == Mode.Lobby) {
                ExecuteEvents.Execute<ILobbyReadyEventHandler>(GameController.Instance.gameObject, null, (x,y) => x.OnPlayerReady(player));
            }
        }

        void Update()
        {
            if(GameController.IsLocalMultiplayer) {
                foreach (KeyValuePair<GameObject, LocalPlayerInputs.InputMap> kvp in LocalPlayerInputs.GetPlayerMap()) {
                     // This path does not check interactable. Every player whose input reports
                     // Ready down this frame triggers a press.
                     if(GameInput.GetInControlActionDown(GameInput.ButtonAction.Ready, kvp.Value.InputActions))
                     {
                         PressedFinishedButton(kvp.Key.GetComponent<NetPlayer>());
                     }
                }
            } else {
                if(finishedButton.interactable && GameInput.GetButtonActionDown(GameInput.ButtonAction.Ready))
                {
                    PressedFinishedButton(NetPlayer.GetLocalNetPlayer());
                }
            }
        }

        public void SetNewFill(float percent, bool instant = false)
        {
            // Passing false stops a running fill tween without jumping it to its end value, so the
            // new tween starts from the current fill.
            DOTween.Kill(fillImage, false);
            if(instant) {
                fillImage.fillAmount = percent;
            } else {
                // A tween is skipped when the fill already equals the target.
                if(fillImage.fillAmount != percent) {
                    fillImage.DOFillAmount(percent, 0.25f);
                }
            }
        }
        public void SetCountdownText(string text)
        {
            // The text changes only when it differs. The scale bounce plays for non-empty text
            // only, so clearing the countdown does not pulse.
            if(!countdownText.text.Equals(text)) {
                if(!text.Equals(string.Empty)) {
                    countdownText.transform.localScale = Vector3.one;
                    countdownText.transform.DOScale(1.05f, 0.1f).SetLoops(2, LoopType.Yoyo);
                }
                countdownText.text = text;
            }
        }
    }
}
