using UnityEngine;
using InControl;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Determine whether the player is using keyboard and mouse or a controller.
    /// </summary>
    public class GameInputUpdater : MonoBehaviour
    {
        bool usingController = false;
        Vector3 previousMousePos = Vector2.zero;

        bool UsingController
        {
            set
            {
                usingController = value;
                
                // Keep the control icons updated.
                GameInput.UsingPad = usingController;
            }
        }
		
        void Update()
        {
            if (GameController.Instance != null && GameController.IsLocalMultiplayer && Time.timeScale > 0.1f)
            {
                UsingController = true;
                return;
            }
            bool controllerInputDetected = false;
            bool keyboardInputDetected = false;

            // Check for controller input.
            if (InControl.InputManager.ActiveDevice != null)
            {
                for (int i = 0; i < 11; i++)
                {
                    InputControlType inputType = (InputControlType) ((int)InputControlType.DPadUp + i);
							
                    if (InControl.InputManager.ActiveDevice.GetControl(inputType).HasChanged)
                    {
                        controllerInputDetected = true;
                        break;
                    }
                }

                if (InControl.InputManager.ActiveDevice.LeftStick.HasChanged ||
                    InControl.InputManager.ActiveDevice.RightStick.HasChanged)
                {
                    controllerInputDetected = true;
                }

                if (InControl.InputManager.ActiveDevice.LeftBumper.HasChanged ||
                    InControl.InputManager.ActiveDevice.RightBumper.HasChanged ||
                    InControl.InputManager.ActiveDevice.LeftTrigger.HasChanged ||
                    InControl.InputManager.ActiveDevice.RightTrigger.HasChanged ||
                    InControl.InputManager.ActiveDevice.Action1.HasChanged ||
                    InControl.InputManager.ActiveDevice.Action2.HasChanged ||
                    InControl.InputManager.ActiveDevice.Action3.HasChanged ||
                    InControl.InputManager.ActiveDevice.Action4.HasChanged ||
                    InControl.InputManager.ActiveDevice.DPad.HasChanged)
                {
                    controllerInputDetected = true;
                }
            }

            // Check for keyboard input.
            for (int i = 0; i < 26; i++)
            {
                KeyCode key = (KeyCode) ((int)KeyCode.A + i);
		
                if (Input.GetKey(key))
                {
                    keyboardInputDetected = true;
                    break;
                }
            }

            // Mouse movement is a slightly more relaxed standard.
            if ((Input.mousePosition - previousMousePos).sqrMagnitude > 1)
            {
                keyboardInputDetected = true;
            }
            previousMousePos = Input.mousePosition;

            // In the case where both keyboard and controller inputs are detected simultaneously,
            // don't bother to make a change to the current behavior.
            if (controllerInputDetected && keyboardInputDetected)
            {
                return;
            }
					
            // Don't constantly set the value if it's already the desired value.
            if (controllerInputDetected && !usingController)
            {
                UsingController = true;
            }
			
            if (keyboardInputDetected && usingController)
            {
                UsingController = false;
            }
        }
    }
}
