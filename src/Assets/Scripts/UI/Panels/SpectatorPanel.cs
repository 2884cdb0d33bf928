// The "spectating, waiting for the next round" message for a player without an avatar.
using UnityEngine;

namespace com.lordelix.TIAD.UI {
    public class SpectatorPanel : MonoBehaviour {
        private static SpectatorPanel instance;

        [SerializeField] private GameObject waitingText;
        private bool showing, tempDisabled;

        void Awake() {
            instance = this;
            Set(false, false);
        }

        public static void ShowWaitingText() {
            Set(true, instance != null && instance.tempDisabled);
        }

        public static void Hide() {
            Set(false, instance != null && instance.tempDisabled);
        }

        public static void SetTempDisable(bool disable) {
            Set(instance != null && instance.showing, disable);
        }

        private static void Set(bool showing, bool tempDisabled) {
            if (instance != null) {
                instance.showing = showing;
                instance.tempDisabled = tempDisabled;
                instance.waitingText.SetActive(showing && !tempDisabled);
            }
        }
    }
}
