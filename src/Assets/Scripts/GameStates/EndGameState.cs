/*
 * Runs the end-of-match sequence. Entering the state swaps to a dedicated end camera, moves each
 * player onto a podium slot and records a PodiumData entry per player in playerPodiums; only the
 * master or offline mode sets the positions. EndSequence then drives a fixed timeline. DoWinner
 * runs on every client, while only the master sends the RPCs that re-enable input, show the stats
 * panel and wipe the screen, and it then returns everyone to the lobby. DoWinner and
 * RpcShowEndGameStats both read playerPodiums, so EnterState must fill it before the coroutine
 * reaches them.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using com.lordelix.TIAD.UI;
using com.lordelix.TIAD.statistics;

namespace com.lordelix.TIAD
{
    public class EndGameState : BaseGameState
    {
        [SerializeField]
        private Camera endCamera;
        [SerializeField]
        private Transform endCameraStatsPos;
        [SerializeField]
        private Transform[] playerPositions;
        [SerializeField]
        private GameObject[] podiums;
        [SerializeField]
        private GameObject endGamePanel;
        [SerializeField]
        private Text endGameText;
        [SerializeField]
        private Text smallEndGameText;
        [SerializeField]
        private AudioSource startSound;
        [SerializeField]
        private AudioSource winnerSound;
        [SerializeField]
        private AudioSource loserSound;
        [SerializeField]
        private GameObject trophyTemplate;
        [SerializeField]
        private ParticleSystem confettiTemplate;
        [SerializeField]
        private EndGamePanel endGameStatsPanel;

        /// <summary>
        /// Filled once per player in EnterState, in the order PlayerHelper.GetPlayers() returns
        /// them; that order is also the order of rows handed to the stats panel.
        /// </summary>
        private List<PodiumData> playerPodiums = new List<PodiumData>();

        protected override GameController.GameState StateType
        {
            get { return GameController.GameState.EndGameState; }
        }

        protected override float TimeLimit
        {
            get { return -1; }
        }

        protected void Start()
        {
        }

        protected override void EnterState()
        {
            base.EnterState();
            MusicController.PlayTheme(MusicController.MusicThemes.EndGame, -1, true);
            // Camera.main only finds an enabled camera tagged as main, so the main camera is
            // turned off first and endCamera becomes the view for the rest of the state.
            Camera.main.gameObject.SetActive(false);
            endCamera.gameObject.SetActive(true);

            int count = 0;
            foreach (GameObject player in PlayerHelper.GetPlayers())
            {
                // Move the player to the podiums
                CharacterMovement movement = player.GetComponent<CharacterMovement>();
                // Only the master, or a single offline instance, respawns players so the podium
                // positions are decided in one place; every client still builds its own podium
                // list below.
                if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
                {
                    movement.Respawn(playerPositions[count].position, playerPositions[count].rotation);
                }

                PlayerScore score = player.GetComponent<PlayerScore>();

                PodiumData data = new PodiumData
                {
                    PlayerScore = score,
                    PlayerTransform = player.transform,
                    PodiumTransform = podiums[count].transform,
                };

                playerPodiums.Add(data);
                count++;
            }

            StartCoroutine(EndSequence());
        }

        /// <summary>
        /// Sent to all clients by the master. In local multiplayer every player object on this
        /// machine gets input back; in a network game only this client's own player is touched,
        /// leaving remote players to their own clients. Invincibility is switched off together with
        /// input.
        /// </summary>
        [PunRPC]
        private void RpcEndEnableLocalClientInput()
        {
            if (GameController.IsLocalMultiplayer)
            {
                foreach (GameObject player in PlayerHelper.GetPlayers())
                {
                    ExecuteEvents.Execute<ICharacterEnableInputHandler>(player, null, (x, y) => x.EnableInput(true));
                    ExecuteEvents.Execute<ICharacterStateHandler>(player, null, (x, y) => x.OnSetInvincible(false));
                }
            }
            else
            {
                ExecuteEvents.Execute<ICharacterEnableInputHandler>(NetPlayer.GetLocalPlayerGameObject(), null, (x, y) => x.EnableInput(true));
                ExecuteEvents.Execute<ICharacterStateHandler>(NetPlayer.GetLocalPlayerGameObject(), null, (x, y) => x.OnSetInvincible(false));
            }
        }

        /// <summary>
        /// Timeline from entering the state: spawning stops at once, the winner shows at 2 s, the
        /// stats at 3.5 s, the screen wipe starts at 21 s and the master returns to the lobby at 23
        /// s. Each network step is gated to the master or offline mode so each RPC is sent once,
        /// and every client reacts when it arrives.
        /// </summary>
        private IEnumerator EndSequence()
        {
            PlayerSpawner.SetPlayerSpawnerEnabled(false);
            yield return new WaitForSeconds(2);
            DoWinner();
            if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
            {
                photonView.RPC("RpcEndEnableLocalClientInput", PhotonTargets.All);
            }
            yield return new WaitForSeconds(1.5f);

            if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
            {
                photonView.RPC("RpcShowEndGameStats", PhotonTargets.All);
            }

            yield return new WaitForSeconds(17.5f);
            if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
            {
                photonView.RPC("RpcEndGameHideScreen", PhotonTargets.All);
            }

            yield return new WaitForSeconds(2);
            if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
            {
                TIADPhotonManager.Instance.ReturnToLobby();
            }
        }

        [PunRPC]
        private void RpcEndGameHideScreen()
        {
            // The wipe message depends on whether the game is local multiplayer.
            StartCoroutine(ScreenWipe.Instance.HideScreen(GameController.IsLocalMultiplayer ? ScreenWipe.WipeMessageType.ReturningToHost : ScreenWipe.WipeMessageType.Returning));
        }

        /// <summary>
        /// Tween timing, in seconds from the call: the camera glides to endCameraStatsPos over 5.5
        /// s. The big result text waits 3 s, fades out by 4.5 s and is then deactivated. The small
        /// text fades in from 4.5 s to 6 s, so the two never show together.
        /// </summary>
        [PunRPC]
        private void RpcShowEndGameStats()
        {
            float endGameStatsMoveInDuration = 5.5f;

            float endGameTextFadeDuration = 1.5f;
            float endGameTextFadeDelay = 3;

            float smallEndGameTextFadeDuration = 1.5f;
            float smallEndGameTextFadeDelay = endGameTextFadeDelay + endGameTextFadeDuration;

            endCamera.transform.DOMove(endCameraStatsPos.position, endGameStatsMoveInDuration).SetEase(Ease.InOutSine);
            endGameText.GetComponent<CanvasGroup>().DOFade(0.0f, endGameTextFadeDuration).SetDelay(endGameTextFadeDelay).OnComplete(() =>
            {
                endGameText.gameObject.SetActive(false);
            });

            // Alpha is zeroed before activation so the small text does not appear at full opacity
            // before its delayed fade begins.
            smallEndGameText.GetComponent<CanvasGroup>().alpha = 0;
            smallEndGameText.gameObject.SetActive(true);
            smallEndGameText.GetComponent<CanvasGroup>().DOFade(1.0f, smallEndGameTextFadeDuration).SetDelay(smallEndGameTextFadeDelay);

            List<EndGamePanel.EndGameScoreInfo> playerData = new List<EndGamePanel.EndGameScoreInfo>();
            // One stats row per podium entry, in the same order as playerPodiums.
            for (int i = 0; i < playerPodiums.Count; ++i)
            {
                PlayerScore playerScore = playerPodiums[i].PlayerScore;

                EndGamePanel.EndGameScoreInfo data = new EndGamePanel.EndGameScoreInfo();
                data.playerName = playerScore.gameObject.name;

                CharacterCustomise characterCustomise = playerScore.gameObject.GetComponent<CharacterCustomise>();
                // The row colour is the accessory colour matched to the player's chosen body
                // colour.
                data.playerColour = CustomisationOptions.Values.GetAccessoryColour(characterCustomise.BodyColor);
                data.points = playerScore.Score;

                data.survivedCount = playerScore.survivedCount;
                data.coinsCollected = playerScore.coinsCount;
                data.awardsCount = playerScore.awardsCount;
                data.eliminationCount = playerScore.GetEliminationCount();
                data.victimName = playerScore.GetVictimName();
                data.nemesisName = playerScore.GetNemesisName();
                data.weaknessTrap = playerScore.GetWorstTrap();
                data.favouriteTrap = playerScore.GetFavouriteTrap();

                playerData.Add(data);
            }

            // The current round number is passed to the panel along with the rows.
            endGameStatsPanel.SetData(playerData, GameController.Instance.RoundNumber);
        }

        /// <summary>
        /// Finds the top score and every player who shares it, then picks the message, sound and
        /// winner effects.
        /// </summary>
        private void DoWinner()
        {
            endGamePanel.gameObject.SetActive(true);

            List<PlayerScore> winners = new List<PlayerScore>();
            // Starting at zero means a player with a negative score never enters winners; if
            // nobody is above zero, the players on exactly zero form the list.
            int highestScore = 0;

            // Scores 3, 5, 5: the first player sets the top to 3 and is added; the second beats
            // it, clears the list and sets 5; the third ties and is added, leaving two winners.
            for (int i = 0; i < playerPodiums.Count; ++i)
            {
                if (playerPodiums[i].PlayerScore.Score > highestScore)
                {
                    winners.Clear();
                    highestScore = playerPodiums[i].PlayerScore.Score;
                }

                if (playerPodiums[i].PlayerScore.Score == highestScore)
                {
                    winners.Add(playerPodiums[i].PlayerScore);
                }
            }

            // A win is only counted in network games, and at most once per match, when any winner
            // has game authority on this client.
            if (!GameController.IsLocalMultiplayer)
            {
                foreach (var potentialWinner in winners)
                {
                    if (potentialWinner.HasGameAuthority())
                    {
                        Statistics.GameStats.TotalGames.GamesWon++;
                        break;
                    }
                }
            }
            // Stats are saved whether or not a win was counted.
            Statistics.SaveStatsData();

            GameObject[] players = PlayerHelper.GetPlayers();
            // Every player tied, and either more than one player is present or the top score is
            // zero. Scores 5, 5, 5 give a draw and 0, 0 give a total loss. A lone player with
            // points takes the winner branch, and a lone player on zero loses.
            if (winners.Count == players.Length && (players.Length > 1 || highestScore == 0))
            {
                // End game is a draw or nobody scored
                if (highestScore == 0)
                {
                    loserSound.Play();
                    string endGameString = LocalisationManager.GetLocalisedString("end_game_scores_everyone_loses").ToUpper();
                    endGameText.text = endGameString;
                    smallEndGameText.text = endGameString;
                }
                else
                {
                    winnerSound.Play();
                    string endGameString = LocalisationManager.GetLocalisedString("end_game_scores_everyone_draws").ToUpper();
                    endGameText.text = endGameString;
                    smallEndGameText.text = endGameString;
                }
            }
            else
            {
                // One or more players won
                string winnerName = string.Empty;
                // Names are joined with " & ", so winners A and B give "A & B".
                foreach (var player in winners)
                {
                    if (winnerName != string.Empty)
                    {
                        winnerName += " & ";
                    }
                    winnerName += player.gameObject.name;

                    // Each winner gets its own confetti clone, parented like the template and
                    // placed 5.75 units up at the player's x and z.
                    ParticleSystem confettiClone = Instantiate(confettiTemplate);
                    confettiClone.transform.SetParent(confettiTemplate.transform.parent);
                    var pos = player.transform.position;
                    pos.y = 5.75f;
                    confettiClone.transform.position = pos;
                    confettiClone.gameObject.SetActive(true);
                    confettiClone.Play();

                    GameObject trophyClone = Instantiate(trophyTemplate);
                    trophyClone.transform.SetParent(trophyTemplate.transform.parent);
                    // The trophy is doubled in size, set 0.35 back on z from the confetti spot and
                    // tilted randomly by up to 10 degrees on each axis.
                    trophyClone.transform.localScale = new Vector3(2, 2, 2);
                    pos.z -= 0.35f;
                    trophyClone.transform.position = pos;
                    trophyClone.transform.Rotate(Random.Range(-10f, 10f), Random.Range(-10f, 10f), Random.Range(-10f, 10f));
                    trophyClone.gameObject.SetActive(true);
                }
                winnerSound.Play();
                // The size tag is 60% of the big text's font size, truncated: a font size of 50
                // gives 30.
                int mainSize = (int)(endGameText.fontSize * 0.6f);
                string winnerString = LocalisationManager.GetLocalisedString("end_game_scores_player_victory_text");
                // The localised template carries <names>, <size> and <newline> markers; the names
                // are wrapped in a white colour tag first.
                winnerString = winnerString.Replace("<names>", "<color=#FFFFFF>" + winnerName + "</color>");
                endGameText.text = winnerString.Replace("<size>", "<size=" + mainSize + ">").Replace("<newline>", "\n");
                // The small text drops both size tags and joins the lines with a space.
                smallEndGameText.text = winnerString.Replace("<size>", string.Empty).Replace("<newline>", " ").Replace("</size>", string.Empty);
            }

            // The big text pops in from zero scale to full size over half a second with a bounce.
            endGameText.transform.localScale = Vector3.zero;
            endGameText.transform.DOScale(1.0f, 0.5f).SetEase(Ease.OutBounce);
        }

        /// <summary>
        /// Groups a player's score and transform with the podium at the same index; built in
        /// EnterState.
        /// </summary>
        struct PodiumData
        {
            public Transform PodiumTransform;
            public Transform PlayerTransform;
            public PlayerScore PlayerScore;
        }
    }
}
