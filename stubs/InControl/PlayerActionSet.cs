// Stand-in for InControl's action sets: named actions bound to keys and to controls of one device (or the active one).
using UnityEngine;
using System.Collections.Generic;

namespace InControl {
    public class PlayerActionSet {
        public InputDevice Device { get; set; }

        protected PlayerAction CreatePlayerAction(string name) { return new PlayerAction(name, this); }

        protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY) {
            return new PlayerTwoAxisAction(negativeX, positiveX, negativeY, positiveY);
        }
    }

    public class PlayerAction {
        readonly PlayerActionSet owner;
        readonly List<KeyCode> keys = new List<KeyCode>();
        readonly List<InputControlType> controls = new List<InputControlType>();
        public string Name { get; }

        internal PlayerAction(string name, PlayerActionSet owner) {
            Name = name;
            this.owner = owner;
        }

        public void AddDefaultBinding(KeyCode key) { keys.Add(key); }
        public void AddDefaultBinding(InputControlType control) { controls.Add(control); }

        // This frame's value, or the last frame's.
        float Read(bool last) {
            float value = 0f;
            foreach (KeyCode key in keys) {
                if (last ? Input.HeldLastFrame(key) : Input.GetKey(key)) value = 1f;
            }
            InputDevice device = owner.Device ?? InputManager.ActiveDevice;
            foreach (InputControlType type in controls) {
                InputControl control = device.GetControl(type);
                value = Mathf.Max(value, last ? control.last : control.Value);
            }
            return value;
        }

        public float Value { get { return Read(false); } }
        public bool IsPressed { get { return Value != 0f; } }
        public bool WasPressed { get { return Value != 0f && Read(true) == 0f; } }
    }

    public class PlayerTwoAxisAction {
        readonly PlayerAction negativeX, positiveX, negativeY, positiveY;

        internal PlayerTwoAxisAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY) {
            this.negativeX = negativeX;
            this.positiveX = positiveX;
            this.negativeY = negativeY;
            this.positiveY = positiveY;
        }

        public Vector2 Value { get { return new Vector2(positiveX.Value - negativeX.Value, positiveY.Value - negativeY.Value); } }
    }
}
