using System.Collections.Generic;
using InControl;
using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// The game's per-player InControl action set: the actions a local player uses, bound to the keyboard or to one pad.
    /// </summary>
    public class PlayerInputActions : PlayerActionSet
    {
        public readonly Dictionary<GameInput.ButtonAction, PlayerAction> Actions = new Dictionary<GameInput.ButtonAction, PlayerAction>();
        public readonly PlayerTwoAxisAction LeftStick;
        public readonly PlayerTwoAxisAction DPad;

        static readonly GameInput.ButtonAction[] used =
        {
            GameInput.ButtonAction.MoveForward, GameInput.ButtonAction.MoveBackward, GameInput.ButtonAction.MoveLeft,
            GameInput.ButtonAction.MoveRight, GameInput.ButtonAction.GiveUp, GameInput.ButtonAction.Ready,
            GameInput.ButtonAction.NextTrap, GameInput.ButtonAction.PreviousTrap, GameInput.ButtonAction.PlaceTrap,
            GameInput.ButtonAction.RotateTrap, GameInput.ButtonAction.RotateTrapCounter
        };

        /// <summary>
        /// A keyboard set binds the keys of Config.User.Keys; a pad set binds that pad's controls and stick.
        /// </summary>
        public PlayerInputActions(InputDevice pad)
        {
            Device = pad;
            foreach (GameInput.ButtonAction action in used)
            {
                PlayerAction playerAction = CreatePlayerAction(action.ToString());
                InputControlType control;
                if (pad == null)
                {
                    foreach (KeyCode key in GameInput.GetKeys(action)) playerAction.AddDefaultBinding(key);
                }
                else if (GameInput.PadControls.TryGetValue(action, out control))
                {
                    playerAction.AddDefaultBinding(control);
                }
                Actions.Add(action, playerAction);
            }
            DPad = CreateTwoAxisPlayerAction(Actions[GameInput.ButtonAction.MoveLeft], Actions[GameInput.ButtonAction.MoveRight],
                Actions[GameInput.ButtonAction.MoveBackward], Actions[GameInput.ButtonAction.MoveForward]);
            LeftStick = CreateTwoAxisPlayerAction(StickAction(InputControlType.LeftStickLeft), StickAction(InputControlType.LeftStickRight),
                StickAction(InputControlType.LeftStickDown), StickAction(InputControlType.LeftStickUp));
        }

        PlayerAction StickAction(InputControlType control)
        {
            PlayerAction playerAction = CreatePlayerAction(control.ToString());
            if (Device != null) playerAction.AddDefaultBinding(control);
            return playerAction;
        }
    }
}
