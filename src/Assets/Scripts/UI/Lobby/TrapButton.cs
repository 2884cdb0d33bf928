using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace com.lordelix.TIAD.UI
{
    /// <summary>
    /// Controls the button selection for the local player
    /// </summary>
    public class TrapButton : MonoBehaviour
    {
        [SerializeField]
        private UnityEngine.UI.Image icon = null;

        [SerializeField]
        private UnityEngine.UI.Image background = null;

        [SerializeField]
        private GameObject textBackground = null;

        [SerializeField]
        private UnityEngine.UI.Text text = null;

        TrapData trap;

        private Vector3 smallScale = new Vector3(0.75f,0.75f,0.75f);

        private float deselectedIconAnchorMinY = 0.075f;

        private float selectedIconAnchorMinY = 0.3686692f;

        public TrapData AssociatedTrap { get { return trap; } }

        [SerializeField]
        private Color highlightedColour;

        [SerializeField]
        private UnityEngine.UI.Text numberText = null;

        public System.Action<TrapButton> OnClickedAction;

        Color normalColour;

        bool selected = false;

        private NetTrapPlacement attachedTrapPlacement;

        /// <summary>
        /// Sets data associated with the Button
        /// </summary>
        public void SetTrap(TrapData trap, Color colour, int number, NetTrapPlacement player)
        {
            this.trap = trap;
            this.attachedTrapPlacement = player;
            text.text = LocalisationManager.GetLocalisedString(trap.TrapName).ToUpper();
            // Kept so OnDeselect can restore the background after it fades to white.
            normalColour = background.color = colour;
            // Replaces the inspector value on every call, so the icon highlight uses the same
            // colour as the background.
            highlightedColour = colour;
            icon.sprite = trap.Icon;
            numberText.text = number.ToString();
            // Starts in the deselected layout: 0.75 scale, label hidden and icon lowered.
            transform.localScale = smallScale;
            text.gameObject.SetActive(false);
            icon.rectTransform.anchorMin = new Vector2(icon.rectTransform.anchorMin.x, deselectedIconAnchorMinY);
            if(textBackground != null) {
                textBackground.SetActive(false);
            }
        }

        /// <summary>
        /// Runs only when not already selected, so repeated clicks do not re-send the callback,
        /// sound or select event; only OnDeselect clears the flag.
        /// </summary>
        public void OnClicked()
        {
            if(!selected) {
                // The listener runs before selected is set, so an OnDeselect call on this button
                // from inside it does nothing.
                if(OnClickedAction != null) { OnClickedAction(this); }
                UISoundsManager.Instance.PlaySound(UISoundsManager.SoundType.SelectTrap);
                ExecuteEvents.Execute<IBuildGameStateEventsHandler>(GameController.Instance.gameObject, null, (x,y)=>x.OnSelectTrap(trap, attachedTrapPlacement));
                selected = true;
                icon.DOKill(false);
                icon.rectTransform.DOKill(false);
                icon.rectTransform.localScale = Vector3.one;
                icon.DOColor(highlightedColour, 0.25f);
                transform.DOKill(false);
                transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack);
                // This pulse loops forever; OnDeselect must kill the icon's rectTransform tweens
                // and reset its scale, or it keeps pulsing.
                icon.rectTransform.DOScale(1.125f, 0.875f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);

                background.DOColor(Color.white, 0.25f);
                numberText.DOKill(false);
                text.DOKill(false);
                numberText.DOColor(Color.black, 0.25f);
                text.DOColor(Color.white, 0.25f);
                if(textBackground != null) {
                    textBackground.SetActive(true);
                }
                text.gameObject.SetActive(true);
                // Raises the icon's lower anchor to leave room for the label shown below it; x is
                // kept.
                icon.rectTransform.anchorMin = new Vector2(icon.rectTransform.anchorMin.x, selectedIconAnchorMinY);
            }
        }

        public void OnDeselect()
        {
            if(selected) {
                selected = false;
                icon.DOKill(false);
                icon.rectTransform.DOKill(false);
                text.DOKill(false);
                numberText.DOKill(false);
                transform.DOKill(false);

                background.DOColor(normalColour, 0.25f);
                numberText.DOColor(Color.white, 0.25f);
                icon.DOColor(Color.white, 0.25f);
                text.DOColor(Color.white, 0.25f);
                // Snaps back to full size after the kill, because the pulse may have stopped
                // part-way between 1 and 1.125.
                icon.rectTransform.localScale = Vector3.one;
                transform.DOKill(false);
                transform.DOScale(smallScale, 0.25f).SetEase(Ease.OutBack);
                if(textBackground != null) {
                    textBackground.SetActive(false);
                }
                text.gameObject.SetActive(false);
                icon.rectTransform.anchorMin = new Vector2(icon.rectTransform.anchorMin.x, deselectedIconAnchorMinY);
            }
        }
    }
}
