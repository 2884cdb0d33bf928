/*
 * Turns a local player's button, stick and touch input into move requests for the
 * ICharacterMoveHandler on the same GameObject, and vibrates that player's controller on death and
 * coin pickup. Update reads input only when this client has game authority, input is enabled and
 * the window is focused. With HoldToMove, held directions are timestamped in actionList, and one
 * move is sent whenever the movement callbacks show the character neither moving nor jumping.
 * Otherwise each press sends a request at once. Game-state callbacks toggle InputEnabled, and a
 * per-player input map, when set, selects which device is read and vibrated.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using InControl;

namespace com.lordelix.TIAD
{
    public class PlayerInput : Photon.PunBehaviour, ICharacterStateHandler, ICharacterEnableInputHandler, ICharacterMoveListenerHandler, IPickupCollectionHandler, ICharacterFreezeHandler
    {
        private PlayerGiveup giveup;

		private LocalPlayerInputs.InputMap deviceMap; // Only used for local multiplayer.

        /// <summary>
        /// Starts false, so nothing is read until a game-state callback or EnableInput turns input
        /// on.
        /// </summary>
        bool inputEnabled = false;
        /// <summary>
        /// Set by MovementStarted and cleared by MovementFinished; hold mode sends no request while
        /// it or jumping is true.
        /// </summary>
        bool moving = false;
        bool jumping = false;
        bool focused = true;
        /// <summary>
        /// Direction sent by the last hold-mode move; GetMostRecentAction prefers a different one
        /// and MovementRequestFailed drops it from actionList.
        /// </summary>
        GameInput.ButtonAction previousAction;

        /// <summary>
        /// Each direction seen held in hold mode, mapped to the Time.time it was last seen; entries
        /// stay until a jump, respawn or failed request removes them.
        /// </summary>
        Dictionary<GameInput.ButtonAction, float> actionList = new Dictionary<GameInput.ButtonAction, float>();
        
        PlayerInputActions CurrentInputActions
        {
            get
            {
                // Null without a local-multiplayer map, in which case GetAction and GetActionDown
                // use the global GameInput queries.
                return deviceMap != null ? deviceMap.InputActions : null;
            } 
        } 
		
        /// <summary>
        /// Seconds during which a released direction still counts as a recent press in hold mode.
        /// </summary>
        float validButtonPressTime = 0.1f;

        public void SetInputMap(LocalPlayerInputs.InputMap inputMap)
        {
            deviceMap = inputMap;
        }
        
        public bool InputEnabled
        {
            get
            {
                return inputEnabled;
            }
            set
            {
                // The mobile panel and touch reset react only to an actual change and only on the
                // client with game authority; the stored flag is updated either way.
                if (value != inputEnabled)
                {
                    if (this.HasGameAuthority())
                    {
                        // Enable touch controls
                        if (Application.isMobilePlatform)
                        {
                            if (value == true)
                            {
                                MobileControlsPanel.Show();
                            }
                            else
                            {
                                MobileControlsPanel.Hide();
                            }
                        }

                        // Reset touch controls
                        if (value == true)
                        {
                            TouchDirectionalInput.ResetTouch();
                        }
                    }
                }
                
                inputEnabled = value;
            }
        }

        void Start()
        {
            giveup = GetComponent<PlayerGiveup>();
        }

        void OnDestroy()
        {
            // Stops any vibration still running when the player object is destroyed.
            StopVibration();
        }
        
        /// <summary>
        /// Losing focus stops input reading at once; regaining it waits 0.1 s before Update reads
        /// input again.
        /// </summary>
        IEnumerator OnApplicationFocus(bool focus)
        {
			if (focus == false)
			{
				if (focused)
				{
					focused = false;
				}
			}
            else
            {
                yield return new WaitForSeconds(0.1f);
                focused = true;
            }
        }
        
        void Update()
        {
            if (this.HasGameAuthority() == false)
            {
                return;
            }
                
            if (inputEnabled == false)
            {
                return;
            }
            
            if (focused == false)
            {
                return;
            }

            ButtonInput();
        }

        /// <summary>
        /// Counts the raw left stick only past 0.75 on an axis, e.g. (0.8, 0.1) is MoveRight; a
        /// stick past the threshold on both axes counts as two directions.
        /// </summary>
        bool CheckAnalogStick(GameInput.ButtonAction action)
        {
            Vector2 vector = GameInput.GetLeftStickRawVector(CurrentInputActions);
            
            switch (action)
            {
                case GameInput.ButtonAction.MoveForward:
                    return vector.y > 0.75f;
                case GameInput.ButtonAction.MoveBackward:
                    return vector.y < -0.75f;
                case GameInput.ButtonAction.MoveLeft:
                    return vector.x < -0.75f;
                case GameInput.ButtonAction.MoveRight:
                    return vector.x > 0.75f;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The stick test is level-based, so while the stick stays pushed this reports true every
        /// frame, not just on the frame it crosses 0.75.
        /// </summary>
        bool GetActionDown(GameInput.ButtonAction action)
        {
            if (CheckAnalogStick(action))
            {
                return true;
            }
            
            // Without a per-player map the global button query is used; with one, only that
            // player's InControl actions.
            if (deviceMap == null)
            {
                return GameInput.GetButtonActionDown(action);
            }
            return GameInput.GetInControlActionDown(action, CurrentInputActions);
        }

        bool GetAction(GameInput.ButtonAction action)
        {
            if (CheckAnalogStick(action))
            {
                return true;
            }
            
            if (deviceMap == null)
            {
                return GameInput.GetButtonAction(action);
            }
            return GameInput.GetInControlAction(action, CurrentInputActions);
        }

        void AddToActionList(GameInput.ButtonAction action)
        {
            if (actionList.ContainsKey(action))
            {
                actionList[action] = Time.time;
            }
            else
            {
                actionList.Add(action, Time.time);
            }
        }

        /// <summary>
        /// Collects directions still held or seen within the window, then returns the first that
        /// differs from previousAction, else the newest accepted. A recent entry is accepted only
        /// if newer than the last accepted one in enumeration order. E.g. holding Forward and Right
        /// with previousAction Forward returns Right, and the next move returns Forward, so two
        /// held directions alternate.
        /// </summary>
        GameInput.ButtonAction GetMostRecentAction()
        {
            float lastInputTime = 0;
            GameInput.ButtonAction finalAction = GameInput.ButtonAction.None;
            List<GameInput.ButtonAction> validActions = new List<GameInput.ButtonAction>();

            foreach (KeyValuePair<GameInput.ButtonAction, float> pair in actionList)
            {
                if ((pair.Value > lastInputTime && Time.time - pair.Value < validButtonPressTime) || GetAction(pair.Key))
                {
                    validActions.Add(pair.Key);
                    lastInputTime = pair.Value;
                    finalAction = pair.Key;
                }
            }

            foreach (GameInput.ButtonAction action in validActions)
            {
                if (action != previousAction)
                {
                    return action;
                }
            }
            
            return finalAction;
        }

        /// <summary>
        /// Looks only at the newest timestamp: true if that direction was seen within
        /// validButtonPressTime or is still held, so a released tap stays usable for 0.1 s.
        /// </summary>
        bool IsMostRecentActionValid()
        {
            float lastInputTime = 0;
            GameInput.ButtonAction finalAction = GameInput.ButtonAction.None;

            foreach (KeyValuePair<GameInput.ButtonAction, float> pair in actionList)
            {
                if (pair.Value > lastInputTime)
                {
                    lastInputTime = pair.Value;
                    finalAction = pair.Key;
                }
            }

            return Time.time - lastInputTime < validButtonPressTime || GetAction(finalAction);
        }

        void ButtonInput()
        {
            // Hold mode records every currently held direction, then sends at most one move this
            // frame.
            if (Config.User.Misc.HoldToMove)
            {
                if (GetAction(GameInput.ButtonAction.MoveForward))
                {
                    AddToActionList(GameInput.ButtonAction.MoveForward);
                }
                if (GetAction(GameInput.ButtonAction.MoveRight))
                {
                    AddToActionList(GameInput.ButtonAction.MoveRight);
                }
                if (GetAction(GameInput.ButtonAction.MoveLeft))
                {
                    AddToActionList(GameInput.ButtonAction.MoveLeft);
                }
                if (GetAction(GameInput.ButtonAction.MoveBackward))
                {
                    AddToActionList(GameInput.ButtonAction.MoveBackward);
                }

                // The && short-circuits, so the validity scan runs only on a non-empty list while
                // the character is idle on the ground.
                bool moveCharacter = actionList.Count > 0 && moving == false && jumping == false && IsMostRecentActionValid();

                if (moveCharacter)
                {
                    GameInput.ButtonAction action = GetMostRecentAction();

                    switch (action)
                    {
                        case GameInput.ButtonAction.MoveForward:
                            ExecuteEvents.Execute<ICharacterMoveHandler>(
                                                                         gameObject,
                                                                         null,
                                                                         (x, y) => x.RequestMove(CharacterMoveDirection.Forward)
                                                                        );
                            break;
                        case GameInput.ButtonAction.MoveRight:
                            ExecuteEvents.Execute<ICharacterMoveHandler>(
                                                                         gameObject,
                                                                         null,
                                                                         (x, y) => x.RequestMove(CharacterMoveDirection.Right)
                                                                        );
                            break;
                        case GameInput.ButtonAction.MoveLeft:
                            ExecuteEvents.Execute<ICharacterMoveHandler>(
                                                                         gameObject,
                                                                         null,
                                                                         (x, y) => x.RequestMove(CharacterMoveDirection.Left)
                                                                        );
                            break;
                        case GameInput.ButtonAction.MoveBackward:
                            ExecuteEvents.Execute<ICharacterMoveHandler>(
                                                                         gameObject,
                                                                         null,
                                                                         (x, y) => x.RequestMove(CharacterMoveDirection.Backward)
                                                                        );
                            break;
                    }

                    previousAction = action;
                }
            }
            else
            {
                // Tap mode sends a request for each direction pressed this frame, so several can
                // go out at once; the moving and jumping flags are not consulted here.
                if (GetActionDown(GameInput.ButtonAction.MoveForward))
                {
                    ExecuteEvents.Execute<ICharacterMoveHandler>(
                        gameObject,
                        null,
                        (x, y) => x.RequestMove(CharacterMoveDirection.Forward)
                    );
                }

                if (GetActionDown(GameInput.ButtonAction.MoveRight))
                {
                    ExecuteEvents.Execute<ICharacterMoveHandler>(
                        gameObject,
                        null,
                        (x, y) => x.RequestMove(CharacterMoveDirection.Right)
                    );
                }

                if (GetActionDown(GameInput.ButtonAction.MoveLeft))
                {
                    ExecuteEvents.Execute<ICharacterMoveHandler>(
                        gameObject,
                        null,
                        (x, y) => x.RequestMove(CharacterMoveDirection.Left)
                    );
                }

                if (GetActionDown(GameInput.ButtonAction.MoveBackward))
                {
                    ExecuteEvents.Execute<ICharacterMoveHandler>(
                        gameObject,
                        null,
                        (x, y) => x.RequestMove(CharacterMoveDirection.Backward)
                    );
                }
            }

            // Give-up progress is checked on every frame input is read, in either mode.
            CheckForGiveup();
        }

        public void OnRespawn()
        {
            if (GameController.Instance != null)
            {
                // Input returns to the game's default state only when a GameController exists.
                InputEnabled = GameController.Instance.DefaultInputState;
            }

            TouchDirectionalInput.ResetTouch();

            // Hold-mode entries from before the death are discarded so no stale direction moves
            // the respawned character.
            actionList.Clear();
            
            moving = false;
        }

        public void OnKill()
        {
            InputEnabled = false;

            // Only the owning client vibrates on death.
            if (photonView.isMine == true)
            {
                StartCoroutine(OnKilledVibratePattern());
            }
        }

        public void OnGameStart()
        {
            InputEnabled = true;
        }

        public void OnGameEnd()
        {
            InputEnabled = false;
        }

        public void OnReachedGoal(GoalTrigger goal)
        {
            InputEnabled = false;
        }

        public void OnProjectileHit()
        {
        }

        public void OnSetInvincible(bool invincible)
        {
        }

        public void OnLocalPlayerProjectileHit(bool blockable)
        {
        }

        public void OnLocalPlayerFall()
        {
        }

        public void OnRemotePlayerFall()
        {
        }

        public void EnableInput(bool enabled)
        {
            InputEnabled = enabled;
        }

        public void IdleTick()
        {
        }

        public void MovementStarted()
        {
            moving = true;
        }

        public void JumpingStarted()
        {
            // Directions held before the jump are forgotten, so hold mode needs them seen again
            // after landing.
            actionList.Clear();
            jumping = true;
        }

        public void MovementFinished()
        {
            moving = false;
            jumping = false;
        }

        public void MovementRequestFailed()
        {
            // Drops the blocked direction so its old timestamp cannot pick it again; if it is
            // still held, ButtonInput re-adds it next frame.
            actionList.Remove(previousAction);
        }

        public void OnPickedupCoin(GameObject coin)
        {
            StartCoroutine(OnCollectCoinVibrate());
        }

        /// <summary>
        /// Vibrates at full strength every frame until about 0.25 s of scaled game time has passed,
        /// then stops.
        /// </summary>
        IEnumerator OnKilledVibratePattern()
        {
            float time = 0;

            while (time < 0.25f)
            {
                time += Time.deltaTime;

                TryVibrate(1f);

                yield return new WaitForEndOfFrame();
            }

            StopVibration();
        }

        /// <summary>
        /// Same per-frame pattern as the death vibration, for about 0.15 s.
        /// </summary>
        IEnumerator OnCollectCoinVibrate()
        {
            float time = 0;

            while (time < 0.15f)
            {
                time += Time.deltaTime;

                TryVibrate(1f);

                yield return new WaitForEndOfFrame();
            }

            StopVibration();
        }

        private void TryVibrate(float amount)
        {
            var device = GetDevice();
            if (device != null)
            {
                device.Vibrate(amount);
            }
        }

        private void StopVibration()
        {
			var device = GetDevice();
            if (device != null)
            {
                device.StopVibration();
            }
        }
		
        /// <summary>
        /// Defaults to InControl's active device. With per-player actions, a keyboard map yields
        /// null so nothing vibrates, and actions bound to a device use that device instead.
        /// </summary>
        InputDevice GetDevice()
        {
			InputDevice device = InControl.InputManager.ActiveDevice;

            if (CurrentInputActions != null)
            {
                if (deviceMap != null && deviceMap.IsKeyboard)
                {
                    return null;
                }

                if (CurrentInputActions.Device != null)
                {
                    device = CurrentInputActions.Device;
                }
            }
			
			return device;
		}

        public void CharacterUnfreezeAnimation()
        {
            // Clears moving and jumping so hold-mode input resumes after a freeze.
            MovementFinished();
        }

        public void CharacterFreezeAnimation()
        {
        }

        void CheckForGiveup()
        {
            if (giveup != null && GetAction(GameInput.ButtonAction.GiveUp))
            {
                giveup.AddGiveupProgress();
            }
        }
    }
}
