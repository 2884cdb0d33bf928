/*
 * Binds a UI button to one trap type: SetTrap fills the icon and optional label from that trap's
 * data, and clicks report the type to the caller's callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD.UI
{
    public class ChallengeEditorTrapButton : MonoBehaviour
    {
        [SerializeField]
        private Image trapIcon;
        [SerializeField]
        private Text trapText;
        [SerializeField]
        private Button button;


        Action<TrapDefines.TrapType> OnClickedCallback;
        TrapDefines.TrapType type;


        public void SetTrap(TrapDefines.TrapType type, Action<TrapDefines.TrapType> clickedCallback)
        {
            this.type = type;
            this.OnClickedCallback = clickedCallback; 

            trapIcon.sprite = TrapDefines.GetTrapData(type).Icon;

            // The text label is optional, so a button with no Text still gets its icon.
            if(trapText != null)
            {
                trapText.text = LocalisationManager.GetLocalisedString(TrapDefines.GetTrapData(type).TrapName);
            }

            button.onClick.AddListener(OnButtonClicked);
        }

        private void OnButtonClicked()
        {
            // Reports the type stored by SetTrap to the callback stored with it.
            OnClickedCallback(type);
        }

    }
}
