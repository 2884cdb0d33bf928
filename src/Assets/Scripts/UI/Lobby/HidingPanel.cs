/*
 * Slides a UI panel vertically between anchored position zero and an offset of its own height
 * times moveScalar, using DOTween tweens on the RectTransform. Start puts it at the hidden offset
 * unless startvisible is set. Show reactivates the object and tweens it back to zero. Hide either
 * jumps to the offset at once or tweens there after hideDelay, deactivating the object when it
 * arrives. Both calls first kill running tweens on the RectTransform, and they switch the optional
 * CanvasGroup's interaction and raycast blocking on or off to match.
 */
using DG.Tweening;
using UnityEngine;

namespace com.lordelix.TIAD.UI
{
    /// <summary>
    /// A UI container that slides in and out of view
    /// </summary>
    public class HidingPanel : MonoBehaviour
    {
        private RectTransform rectTransform = null;

        [SerializeField]
        private float moveScalar = 1.0f;

        [SerializeField]
        private CanvasGroup canvasGroup = null;

        [SerializeField]
        private float moveTime = 0.5f;

        [SerializeField]
        private float hideDelay = 0.0f;

        [SerializeField]
        private bool startvisible = false;

        private RectTransform LocalRectTransform { get { if(rectTransform == null) { rectTransform = GetComponent<RectTransform>(); } return rectTransform; } }

        Vector3 showPos = Vector3.zero;

        /// <summary>
        /// The offset is the panel's height times moveScalar, e.g. a height of 200 with moveScalar
        /// 1 gives (0, 200, 0). A negative moveScalar hides it downward instead.
        /// </summary>
        Vector3 HidePos { get { return new Vector3(0, LocalRectTransform.rect.height * moveScalar, 0); } }

        void Start()
        {
            rectTransform = GetComponent<RectTransform>();
            if(!startvisible) {
                rectTransform.anchoredPosition = HidePos;
            }
        }

        public void Show()
        {
            DG.Tweening.DOTween.Kill(rectTransform);
            gameObject.SetActive(true);
            LocalRectTransform.DOAnchorPos(showPos, moveTime);

            if(canvasGroup != null) { 
                canvasGroup.interactable = true;
                canvasGroup.blocksRaycasts = true;
            }
        }

        public void Hide(bool instant = false)
        {
            DG.Tweening.DOTween.Kill(rectTransform);
            if(instant) {
                LocalRectTransform.anchoredPosition = HidePos;
                gameObject.SetActive(false);
            } else {
                LocalRectTransform.DOAnchorPos(HidePos, moveTime).SetDelay(hideDelay).OnComplete(() =>
                {
                    gameObject.SetActive(false);
                });
            }

            if(canvasGroup != null) { 
                canvasGroup.interactable = false;
                canvasGroup.blocksRaycasts = false;
            }
        }
    }
}
