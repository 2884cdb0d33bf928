/*
 * Stores a KeyCode for each bound action, with primary and alternate keys for movement, rotation
 * and trap controls.
 */
using UnityEngine;

namespace com.lordelix.TIAD {
    [System.Serializable]
    public class KeyConfig
    {
        public KeyCode RotateLeftKey = KeyCode.Q;
        public KeyCode RotateRightKey = KeyCode.E;
        public KeyCode ForwardKey = KeyCode.W;
        public KeyCode BackwardKey = KeyCode.S;
        public KeyCode LeftKey = KeyCode.A;
        public KeyCode RightKey = KeyCode.D;
        public KeyCode ForwardKeyAlt = KeyCode.UpArrow;
        public KeyCode BackwardKeyAlt = KeyCode.DownArrow;
        public KeyCode LeftKeyAlt = KeyCode.LeftArrow;
        public KeyCode RightKeyAlt = KeyCode.RightArrow;
        public KeyCode GIFRecord = KeyCode.F1;
		public KeyCode Screenshot = KeyCode.F2;
		/// <summary>
		/// Mouse buttons are KeyCode values too, so mouse and keyboard bindings share one field
		/// type.
		/// </summary>
		public KeyCode PlaceTrap = KeyCode.Mouse0;
		public KeyCode CancelTrap = KeyCode.Backspace;
		public KeyCode PlaceTrapAlt = KeyCode.Space;
		public KeyCode RotateTrap = KeyCode.Mouse1;
		public KeyCode RotateTrapCounter = KeyCode.F;
		public KeyCode RotateTrapAlt = KeyCode.Z;
		public KeyCode RotateTrapCounterAlt = KeyCode.X;
		public KeyCode SelectNextTrap = KeyCode.Tab;
		/// <summary>
		/// A field with no initializer defaults to KeyCode.None, so that action has no binding
		/// until one is set.
		/// </summary>
		public KeyCode SelectPreviousTrap;
		public KeyCode ReadyUp = KeyCode.R;
		public KeyCode CharacterCustomise = KeyCode.X;
		public KeyCode RotateLeftKeyAlt;
		public KeyCode RotateRightKeyAlt;
		public KeyCode CancelTrapAlt;
		public KeyCode GiveUp = KeyCode.G;
    }
}
