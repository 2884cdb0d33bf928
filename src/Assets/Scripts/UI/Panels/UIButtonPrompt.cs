// A button hint that names the key or the pad button, as the player it belongs to plays.
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD.UI {
    public class UIButtonPrompt : MonoBehaviour {
        [SerializeField] private Text text;
        [SerializeField] private string keyboardLabel;
        [SerializeField] private string padLabel;

        private LocalPlayerInputs.InputMap attachedPlayerInputMap;

        public LocalPlayerInputs.InputMap AttachedPlayerInputMap {
            get { return attachedPlayerInputMap; }
            set {
                attachedPlayerInputMap = value;
                if (isActiveAndEnabled) {
                    UpdateLabel();
                }
            }
        }

        void OnEnable() {
            GameInput.OnInputDeviceChanged += OnInputDeviceChanged;
            UpdateLabel();
        }

        void OnDisable() {
            GameInput.OnInputDeviceChanged -= OnInputDeviceChanged;
        }

        private void OnInputDeviceChanged(bool usingPad) {
            UpdateLabel();
        }

        private void UpdateLabel() {
            bool pad = AttachedPlayerInputMap != null ? !AttachedPlayerInputMap.IsKeyboard : GameInput.UsingPad;
            text.text = pad ? padLabel : keyboardLabel;
        }
    }
}
