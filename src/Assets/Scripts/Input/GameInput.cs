using System;
using System.Collections.Generic;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// The game's input layer: actions read from the keys of Config.User.Keys and the active pad, a player's action set, the pointer.
    /// </summary>
    public static class GameInput
    {
        public enum ButtonAction
        {
            None,
            MoveForward,
            MoveBackward,
            MoveLeft,
            MoveRight,
            RotateLeft,
            RotateRight,
            GiveUp,
            Ready,
            NextTrap,
            PreviousTrap,
            CancelTrapPlacement,
            ShowCharacterCustomise,
            Screenshot,
            PlaceTrap,
            RotateTrap,
            RotateTrapCounter
        }

        /// <summary>
        /// The pad control of each action (sticks are read apart).
        /// </summary>
        public static readonly Dictionary<ButtonAction, InputControlType> PadControls = new Dictionary<ButtonAction, InputControlType>
        {
            { ButtonAction.MoveForward, InputControlType.DPadUp },
            { ButtonAction.MoveBackward, InputControlType.DPadDown },
            { ButtonAction.MoveLeft, InputControlType.DPadLeft },
            { ButtonAction.MoveRight, InputControlType.DPadRight },
            { ButtonAction.Ready, InputControlType.Action1 },
            { ButtonAction.CancelTrapPlacement, InputControlType.Action2 },
            { ButtonAction.ShowCharacterCustomise, InputControlType.Action3 },
            { ButtonAction.GiveUp, InputControlType.Action4 },
            { ButtonAction.PreviousTrap, InputControlType.LeftBumper },
            { ButtonAction.NextTrap, InputControlType.RightBumper },
            { ButtonAction.PlaceTrap, InputControlType.Action3 },
            { ButtonAction.RotateTrap, InputControlType.RightTrigger },
            { ButtonAction.RotateTrapCounter, InputControlType.LeftTrigger }
        };

        static bool usingPad;

        public static event Action<bool> OnInputDeviceChanged;

        public static bool UsingPad
        {
            get { return usingPad; }
            set
            {
                if (value != usingPad)
                {
                    usingPad = value;
                    if (OnInputDeviceChanged != null) OnInputDeviceChanged(value);
                }
            }
        }

        public static bool ControlsActive { get; private set; } = true;

        public static void EnableInput() { ControlsActive = true; }

        public static void DisableInput() { ControlsActive = false; }

        public static KeyCode[] GetKeys(ButtonAction action)
        {
            KeyConfig keys = Config.User.Keys;
            switch (action)
            {
                case ButtonAction.MoveForward: return new[] { keys.ForwardKey, keys.ForwardKeyAlt };
                case ButtonAction.MoveBackward: return new[] { keys.BackwardKey, keys.BackwardKeyAlt };
                case ButtonAction.MoveLeft: return new[] { keys.LeftKey, keys.LeftKeyAlt };
                case ButtonAction.MoveRight: return new[] { keys.RightKey, keys.RightKeyAlt };
                case ButtonAction.RotateLeft: return new[] { keys.RotateLeftKey, keys.RotateLeftKeyAlt };
                case ButtonAction.RotateRight: return new[] { keys.RotateRightKey, keys.RotateRightKeyAlt };
                case ButtonAction.GiveUp: return new[] { keys.GiveUp };
                case ButtonAction.Ready: return new[] { keys.ReadyUp };
                case ButtonAction.NextTrap: return new[] { keys.SelectNextTrap };
                case ButtonAction.PreviousTrap: return new[] { keys.SelectPreviousTrap };
                case ButtonAction.CancelTrapPlacement: return new[] { keys.CancelTrap, keys.CancelTrapAlt };
                case ButtonAction.ShowCharacterCustomise: return new[] { keys.CharacterCustomise };
                case ButtonAction.Screenshot: return new[] { keys.Screenshot };
                default: return new KeyCode[0];
            }
        }

        static bool Read(ButtonAction action, bool down)
        {
            if (!ControlsActive) return false;
            foreach (KeyCode key in GetKeys(action))
            {
                if (down ? Input.GetKeyDown(key) : Input.GetKey(key)) return true;
            }
            InputControlType type;
            if (!PadControls.TryGetValue(action, out type)) return false;
            InputControl control = InputManager.ActiveDevice.GetControl(type);
            return down ? control.WasPressed : control.IsPressed;
        }

        public static bool GetButtonAction(ButtonAction action) { return Read(action, false); }

        public static bool GetButtonActionDown(ButtonAction action) { return Read(action, true); }

        public static bool GetInControlAction(ButtonAction action, PlayerInputActions actions)
        {
            PlayerAction playerAction;
            return ControlsActive && actions.Actions.TryGetValue(action, out playerAction) && playerAction.IsPressed;
        }

        public static bool GetInControlActionDown(ButtonAction action, PlayerInputActions actions)
        {
            PlayerAction playerAction;
            return ControlsActive && actions.Actions.TryGetValue(action, out playerAction) && playerAction.WasPressed;
        }

        public static Vector2 GetLeftStickRawVector(PlayerInputActions actions = null)
        {
            if (!ControlsActive) return Vector2.zero;
            return actions != null ? actions.LeftStick.Value : InputManager.ActiveDevice.LeftStick.Value;
        }

        public static Vector2 GetRightStickRawVector()
        {
            return ControlsActive ? InputManager.ActiveDevice.RightStick.Value : Vector2.zero;
        }

        public static Vector2 GetDPadVector(PlayerInputActions actions = null)
        {
            if (!ControlsActive) return Vector2.zero;
            return actions != null ? actions.DPad.Value : InputManager.ActiveDevice.DPad.Value;
        }

        /// <summary>
        /// Pointer 0 is the mouse (no touches are read); mouseButton picks its button.
        /// </summary>
        public static Vector3 GetPointerPosition(int pointer) { return Input.mousePosition; }

        public static bool GetPointerDown(int pointer, int mouseButton = 0) { return Input.GetMouseButtonDown(mouseButton); }

        public static bool GetPointerUp(int pointer, int mouseButton = 0) { return Input.GetMouseButtonUp(mouseButton); }

        public static bool IsPointerOverUI(int pointer)
        {
            return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
        }

        public static bool MenuWasPressed()
        {
            return Input.GetKeyDown(KeyCode.Escape) || InputManager.ActiveDevice.Command.WasPressed;
        }
    }
}
