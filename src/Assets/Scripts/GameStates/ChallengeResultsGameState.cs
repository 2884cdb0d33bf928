/*
 * Runs the end-of-challenge screen. On entry it starts the end-game music, shows and fills the
 * score panel with the challenge results, and records whether another challenge level follows the
 * current one. The player picks a path through buttons or input. Retry wipes the screen and
 * requests the Build state. Next level advances the stored level and requests LevelGeneration when
 * one exists; otherwise it hides the screen with a loading message and leaves the room after two
 * seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
    public class ChallengeResultsGameState : BaseGameState, IChallengeModeGameEvents
    {
        [SerializeField]
        private ChallengeScorePanel scorePanel;
        /// <summary>
        /// Set by the first retry or next-level choice so later clicks or presses are ignored;
        /// EnterState clears it for the next visit.
        /// </summary>
        private bool exited;
        /// <summary>
        /// Computed once on entry from the current level, so OnNextLevel only reads this flag.
        /// </summary>
        private bool hasNextLevel;

        protected override GameController.GameState StateType
        {
            get { return GameController.GameState.ChallengeModeEnd; }
        }

        protected override float TimeLimit
        {
            get { return -1f; }
        }

        protected override void EnterState()
        {
            base.EnterState();
            MusicController.PlayTheme(MusicController.MusicThemes.EndGame, -1f);
            scorePanel.Show();
            ChallengeScorePanel.ChallengeResultsData result = GameController.Instance.GetChallengeResults();
            scorePanel.SetData(result);
            exited = false;
            hasNextLevel = Config.ChallengeLevels.HasNextLevel(CurrentChallengeData.CurrentLevel);
        }

        protected override void ExitState()
        {
            base.ExitState();
            scorePanel.Hide();
        }

        public void OnRetry()
        {
            if (exited)
            {
                return;
            }
            exited = true;
            // Cancels any coroutines still running on this component before the chosen transition
            // starts.
            StopAllCoroutines();
            StartCoroutine(RetryCoroutine());
        }

        private IEnumerator RetryCoroutine()
        {
            StartCoroutine(ScreenWipe.Instance.FullWipe());
            // The state change waits 0.4 seconds after the wipe starts.
            yield return new WaitForSeconds(0.4f);
            ExecuteEvents.Execute<IGameStateChangeRequestHandler>(this.gameObject, null, (x, y) =>
            {
                x.EnterState(GameController.GameState.Build);
            });
        }

        public void OnNextLevel()
        {
            if (exited)
            {
                return;
            }
            exited = true;
            StopAllCoroutines();
            if (hasNextLevel)
            {
                StartCoroutine(NextLevelCoroutine());
            }
            else
            {
                StartCoroutine(ExitCoroutine());
            }
        }

        private IEnumerator ExitCoroutine()
        {
            StartCoroutine(ScreenWipe.Instance.HideScreen(ScreenWipe.WipeMessageType.Loading));
            yield return new WaitForSeconds(2f);
            TIADPhotonManager.Instance.DisconnectFromRoom();
        }

        private IEnumerator NextLevelCoroutine()
        {
            StartCoroutine(ScreenWipe.Instance.FullWipe());
            yield return new WaitForSeconds(0.4f);
            // The level is updated before the state request is sent, so anything handling that
            // request sees the new level.
            CurrentChallengeData.SetChallengeLevel(Config.ChallengeLevels.GetNextLevel(CurrentChallengeData.CurrentLevel));
            ExecuteEvents.Execute<IGameStateChangeRequestHandler>(this.gameObject, null, (x, y) =>
            {
                x.EnterState(GameController.GameState.LevelGeneration);
            });
        }

        protected override void Update()
        {
            base.Update();
            // If both buttons go down in one frame, OnRetry runs first and sets exited, so
            // OnNextLevel returns without acting.
            if (this.ActiveState && !exited)
            {
                if (GameInput.GetButtonActionDown(GameInput.ButtonAction.ShowCharacterCustomise))
                {
                    OnRetry();
                }
                if (GameInput.GetButtonActionDown(GameInput.ButtonAction.Ready))
                {
                    OnNextLevel();
                }
            }
        }

    }
}
