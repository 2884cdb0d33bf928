// Shown while a trap's placement ghost is out: the place and rotate keys (Config.User.Keys), or a local pad player's own pad
// (its PlayerInputActions), send the ghost to the build states.
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD.UI
{
    public class TrapPositioningPanel : MonoBehaviour
    {
        private NetTrapPlacement player;
        private BuildPlacementObject buildObject;
        private PlayerInputActions padActions; // a local pad player's; null reads the keys

        public void Show(NetTrapPlacement player, BuildPlacementObject buildObject)
        {
            this.player = player;
            this.buildObject = buildObject;
            LocalPlayerInputs.InputMap map = GameController.IsLocalMultiplayer ? LocalPlayerInputs.GetDeviceMapForPlayer(player.gameObject) : null;
            padActions = map != null && !map.IsKeyboard ? map.InputActions : null;
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        // LateUpdate: the build state's Update has moved the ghost to the pointer this frame.
        private void LateUpdate()
        {
            KeyConfig keys = Config.User.Keys;
            if (buildObject == null || !GameInput.ControlsActive)
            {
                return;
            }
            GameObject receiver = GameController.Instance.gameObject;
            if (padActions != null ? GameInput.GetInControlActionDown(GameInput.ButtonAction.PlaceTrap, padActions)
                    : (Input.GetKeyDown(keys.PlaceTrap) && !GameInput.IsPointerOverUI(0)) || Input.GetKeyDown(keys.PlaceTrapAlt))
            {
                Vector3 position = buildObject.transform.position;
                Quaternion rotation = buildObject.transform.rotation;
                ExecuteEvents.Execute<IBuildGameStateEventsHandler>(receiver, null, (x, y) => x.OnPlaceTrap(player, position, rotation));
            }
            else if (padActions != null ? GameInput.GetInControlActionDown(GameInput.ButtonAction.RotateTrap, padActions)
                    : Input.GetKeyDown(keys.RotateTrap) || Input.GetKeyDown(keys.RotateTrapAlt))
            {
                ExecuteEvents.Execute<IBuildGameStateEventsHandler>(receiver, null, (x, y) => x.OnRotateTrap(true, player));
            }
            else if (padActions != null ? GameInput.GetInControlActionDown(GameInput.ButtonAction.RotateTrapCounter, padActions)
                    : Input.GetKeyDown(keys.RotateTrapCounter) || Input.GetKeyDown(keys.RotateTrapCounterAlt))
            {
                ExecuteEvents.Execute<IBuildGameStateEventsHandler>(receiver, null, (x, y) => x.OnRotateTrap(false, player));
            }
        }
    }
}
