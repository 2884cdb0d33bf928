// The pause menu's help page; Back or the menu button closes it.
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD {
    public class HelpPage : MonoBehaviour {
        [SerializeField] private Button backButton;

        public bool IsShowing { get { return gameObject.activeSelf; } }

        void Awake() {
            backButton.onClick.AddListener(() => SetShowingHelp(false));
        }

        public void SetShowingHelp(bool showing) {
            gameObject.SetActive(showing);
        }

        // After the pause panel's Update, so the same press does not close the pause menu too.
        void LateUpdate() {
            if (GameInput.MenuWasPressed()) {
                SetShowingHelp(false);
            }
        }
    }
}
