// Stand-in for InControl's devices: pads the host attaches, whose controls it sets; each frame compares with the last.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InControl {
    public enum InputControlType {
        None, LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight, RightStickUp, RightStickDown, RightStickLeft, RightStickRight,
        DPadUp = 11, DPadDown, DPadLeft, DPadRight, LeftTrigger, RightTrigger, LeftBumper, RightBumper,
        Action1, Action2, Action3, Action4, Command
    }

    public class InputControl {
        internal float target, last;
        public float Value { get; private set; }
        public bool IsPressed { get { return Value != 0f; } }
        public bool WasPressed { get { return Value != 0f && last == 0f; } }
        public bool HasChanged { get { return Value != last; } }

        internal void Update() {
            last = Value;
            Value = target;
        }
    }

    public class TwoAxisInputControl {
        readonly InputControl left, right, down, up;

        internal TwoAxisInputControl(InputControl left, InputControl right, InputControl down, InputControl up) {
            this.left = left;
            this.right = right;
            this.down = down;
            this.up = up;
        }

        public Vector2 Value { get { return new Vector2(right.Value - left.Value, up.Value - down.Value); } }
        public bool HasChanged { get { return left.HasChanged || right.HasChanged || down.HasChanged || up.HasChanged; } }
    }

    public class InputDevice {
        public static readonly InputDevice Null = new InputDevice("None");
        readonly InputControl[] controls = new InputControl[(int)InputControlType.Command + 1];

        public string Name { get; }
        public TwoAxisInputControl LeftStick { get; }
        public TwoAxisInputControl RightStick { get; }
        public TwoAxisInputControl DPad { get; }

        public InputDevice(string name) {
            Name = name;
            for (int i = 0; i < controls.Length; i++) controls[i] = new InputControl();
            LeftStick = new TwoAxisInputControl(GetControl(InputControlType.LeftStickLeft), GetControl(InputControlType.LeftStickRight),
                GetControl(InputControlType.LeftStickDown), GetControl(InputControlType.LeftStickUp));
            RightStick = new TwoAxisInputControl(GetControl(InputControlType.RightStickLeft), GetControl(InputControlType.RightStickRight),
                GetControl(InputControlType.RightStickDown), GetControl(InputControlType.RightStickUp));
            DPad = new TwoAxisInputControl(GetControl(InputControlType.DPadLeft), GetControl(InputControlType.DPadRight),
                GetControl(InputControlType.DPadDown), GetControl(InputControlType.DPadUp));
        }

        public InputControl GetControl(InputControlType type) { return controls[(int)type]; }
        public InputControl LeftBumper { get { return GetControl(InputControlType.LeftBumper); } }
        public InputControl RightBumper { get { return GetControl(InputControlType.RightBumper); } }
        public InputControl LeftTrigger { get { return GetControl(InputControlType.LeftTrigger); } }
        public InputControl RightTrigger { get { return GetControl(InputControlType.RightTrigger); } }
        public InputControl Action1 { get { return GetControl(InputControlType.Action1); } }
        public InputControl Action2 { get { return GetControl(InputControlType.Action2); } }
        public InputControl Action3 { get { return GetControl(InputControlType.Action3); } }
        public InputControl Action4 { get { return GetControl(InputControlType.Action4); } }
        public InputControl Command { get { return GetControl(InputControlType.Command); } }

        // The host's side: the control's value from the next frame on (1 = pressed, 0 = released).
        public void SetControl(InputControlType type, float value) {
            GetControl(type).target = value;
        }

        public void Vibrate(float intensity) { Vibrate(intensity, intensity); }
        public void Vibrate(float leftMotor, float rightMotor) { }
        public void StopVibration() { Vibrate(0f); }

        // Returns true when a control was pushed this frame.
        internal bool Update() {
            bool used = false;
            foreach (InputControl control in controls) {
                control.Update();
                used |= control.HasChanged && control.IsPressed;
            }
            return used;
        }
    }

    public static class InputManager {
        static readonly List<InputDevice> devices = new List<InputDevice>();
        public static IReadOnlyList<InputDevice> Devices { get { return devices; } }
        public static InputDevice ActiveDevice { get; private set; } = InputDevice.Null;
        public static event Action<InputDevice> OnDeviceAttached;
        public static event Action<InputDevice> OnDeviceDetached;

        // Hooked once; Engine.Reset keeps the hook and the devices (the host detaches its pads itself).
        static InputManager() { Engine.FrameStarted += Update; }

        public static void AttachDevice(InputDevice device) {
            devices.Add(device);
            OnDeviceAttached?.Invoke(device);
        }

        public static void DetachDevice(InputDevice device) {
            devices.Remove(device);
            if (ActiveDevice == device) ActiveDevice = InputDevice.Null;
            OnDeviceDetached?.Invoke(device);
        }

        static void Update() {
            foreach (InputDevice device in devices) {
                if (device.Update()) ActiveDevice = device;
            }
        }
    }
}
