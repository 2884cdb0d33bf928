// One local player's slot in the pause menu's controller reassignment: who it is and which device pressed its button.
using InControl;
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD {
    public class ReassignControllerUIPanel : MonoBehaviour {
        [SerializeField] private Text playerText;
        [SerializeField] private Text statusText;

        private GameObject player;
        private InputDevice device;
        private bool assigned, keyboard;

        public bool HasBeenAssigned { get { return assigned; } }
        public bool IsValid { get { return player != null; } }
        public bool Keyboard { get { return keyboard; } }
        public GameObject GetTargetPlayer { get { return player; } }
        public InputDevice GetTargetInputDevice { get { return device; } }

        public void SetPlayer(GameObject target) {
            player = target;
            device = null;
            assigned = keyboard = false;
            gameObject.SetActive(target != null);
            if (target != null) {
                playerText.text = target.name;
                statusText.text = "Press your button";
            }
        }

        public void SetKeyboard() {
            assigned = keyboard = true;
            statusText.text = "Keyboard";
        }

        public void SetAssigned(InputDevice newDevice) {
            device = newDevice;
            assigned = true;
            statusText.text = newDevice.Name;
        }
    }
}
