/*
 * Base behaviour for one game state: it reacts to state changes reported by the game controller,
 * runs an elapsed timer for that state and ends the state when a time limit passes. OnStateEntered
 * and OnStateLeft check the reported state against StateType and then call EnterState or
 * ExitState. Update counts time only while the controller's active state equals StateType. The
 * master client, or an offline game, sends the timer to all clients once per whole second through
 * an RPC and is the only one that calls TimerExpired. OnSyncTimer overwrites the local timer with
 * a received value.
 */
using UnityEngine;
using UnityEngine.Networking;
using Photon;
using com.lordelix.TIAD.UI;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
    [NetworkSettings(channel = 0)]
    public abstract class BaseGameState : PunBehaviour, IGameStateChangedHandler
    {
        protected abstract GameController.GameState StateType { get; }
        protected bool disabledTimer;

        [SerializeField]
        private bool showTimer;
        [SerializeField]
        private float showTimerWhenSecondsRemain;
        protected float timer;
        private float previousTimer;

        /// <summary>
        /// A value of -1 means no limit, and any value of zero or less turns off syncing, the timer
        /// display, the music pitch change and expiry.
        /// </summary>
        protected virtual float TimeLimit { get { return -1f; } }

        protected bool ActiveState
        {
            get { return GameController.Instance != null && GameController.Instance.GetActiveState() == StateType; }
        }

        public float GetTime()
        {
            return timer;
        }

        public void OnSyncTimer(float timer, GameController.GameState state)
        {
            // Syncs that name another state, or that arrive while this state is not active, are
            // dropped so they cannot overwrite this state's timer.
            if (ActiveState && state == StateType)
            {
                this.timer = timer;
            }
        }

        public void OnStateEntered(GameController.GameState newState)
        {
            if (newState == StateType)
            {
                EnterState();
            }
        }

        public void OnStateLeft(GameController.GameState leftState)
        {
            if (leftState == StateType)
            {
                ExitState();
            }
        }

        protected virtual void EnterState()
        {
            GIFRecord.RestartRecording();

            disabledTimer = false;
            timer = 0.0f;
            if (TimeLimit > 0.0f)
            {
                // The panel is shown at once when the timer is always shown or when the limit is
                // already below the threshold, for example a limit of 8 with a threshold of 10.
                if ((showTimer && showTimerWhenSecondsRemain <= 0.0f) || TimeLimit < showTimerWhenSecondsRemain)
                {
                    TimerPanel.Instance.Show();
                }
            }
        }

        protected virtual void Update()
        {
            if (ActiveState)
            {
                if (!disabledTimer)
                {
                    timer += Time.deltaTime;
                }

                if (TimeLimit > 0.0f)
                {
                    if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
                    {
                        // Only a change in the whole-second part sends an RPC, for example 2.98
                        // then 3.01 gives 2 and 3.
                        if ((int)timer != (int)previousTimer)
                        {
                            photonView.RPC("RpcSyncTimer", PhotonTargets.All, timer, StateType);
                        }
                    }

                    if (showTimer)
                    {
                        TimerPanel.Instance.SetTimeValue(timer, TimeLimit);
                    }

                    if (showTimerWhenSecondsRemain > 0.0f)
                    {
                        float previousRemain = TimeLimit - previousTimer;
                        float currentRemain = TimeLimit - timer;
                        // This is true only on the frame the remaining time drops to the threshold
                        // or below, for example 10.02 then 9.99 with a threshold of 10.
                        if (currentRemain <= showTimerWhenSecondsRemain && previousRemain > showTimerWhenSecondsRemain)
                        {
                            // pitch the music
                            float pitch = 0.35f;
                            if (MusicController.Instance != null)
                            {
                                MusicController.Instance.IncreasePitch(pitch);
                            }

                            TimerPanel.Instance.Show();
                        }
                    }

                    // This edge test makes expiry fire once, not on every frame after the limit.
                    if (timer >= TimeLimit && previousTimer < TimeLimit)
                    {
                        if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
                        {
                            TimerExpired();
                        }
                    }
                }

                // The value is stored last so the next frame compares against this frame's timer.
                previousTimer = timer;
            }
        }

        protected virtual void TimerExpired()
        {
            if (ActiveState)
            {
                // MoveToNextState is invoked on IGameStateChangeRequestHandler components on this
                // same game object.
                ExecuteEvents.Execute<IGameStateChangeRequestHandler>(gameObject, null, (x, y) => x.MoveToNextState());
            }
        }

        protected virtual void ExitState()
        {
            if (showTimer)
            {
                TimerPanel.Instance.Hide();
            }
        }
    }
}
