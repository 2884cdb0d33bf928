// Shown while a trap's placement ghost is out: the place and rotate keys (Config.User.Keys) send the ghost to the build states.
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD.UI {
    public class TrapPositioningPanel : MonoBehaviour {
        private NetTrapPlacement player;
        private BuildPlacementObject buildObject;

        public void Show(NetTrapPlacement player, BuildPlacementObject buildObject) {
            this.player = player;
            this.buildObject = buildObject;
            gameObject.SetActive(true);
        }

        public void Hide() {
            gameObject.SetActive(false);
        }

        // LateUpdate: the build state's Update has moved the ghost to the pointer this frame.
        private void LateUpdate() {
            KeyConfig keys = Config.User.Keys;
            if (buildObject == null || !GameInput.ControlsActive) {
                return;
            }
            GameObject receiver = GameController.Instance.gameObject;
            if ((Input.GetKeyDown(keys.PlaceTrap) && !GameInput.IsPointerOverUI(0)) || Input.GetKeyDown(keys.PlaceTrapAlt)) {
                Vector3 position = buildObject.transform.position;
                Quaternion rotation = buildObject.transform.rotation;
                ExecuteEvents.Execute<IBuildGameStateEventsHandler>(receiver, null, (x, y) => x.OnPlaceTrap(player, position, rotation));
            } else if (Input.GetKeyDown(keys.RotateTrap) || Input.GetKeyDown(keys.RotateTrapAlt)) {
                ExecuteEvents.Execute<IBuildGameStateEventsHandler>(receiver, null, (x, y) => x.OnRotateTrap(true, player));
            } else if (Input.GetKeyDown(keys.RotateTrapCounter) || Input.GetKeyDown(keys.RotateTrapCounterAlt)) {
                ExecuteEvents.Execute<IBuildGameStateEventsHandler>(receiver, null, (x, y) => x.OnRotateTrap(false, player));
            }
        }
    }
}
