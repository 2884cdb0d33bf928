// A button hint that names the key or the pad button, as the player it belongs to plays.
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD.UI {
    public class UIButtonPrompt : MonoBehaviour {
        [SerializeField] private Text text;
        [SerializeField] private string keyboardLabel;
        [SerializeField] private string padLabel;

        public LocalPlayerInputs.InputMap AttachedPlayerInputMap { get; set; }

        void Update() {
            bool pad = AttachedPlayerInputMap != null ? !AttachedPlayerInputMap.IsKeyboard : GameInput.UsingPad;
            text.text = pad ? padLabel : keyboardLabel;
        }
    }
}
