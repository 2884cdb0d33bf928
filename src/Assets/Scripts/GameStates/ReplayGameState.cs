/*
 * Runs the post-round phase in which the round is replayed and each player's score is shown. On
 * entry it resets players and traps, puts players into spectator mode, switches the replay system
 * to Replaying and passes one score packet per player to the score panel. On the master client, or
 * offline, it counts which players die or reach a goal during the replay. Once that count covers
 * every player, or a player connects or is destroyed, it starts DelayedReplayFinish, which
 * broadcasts RPCs that turn the replay off, disable bombs and wipe the screen, and then asks for
 * the next state. Ready presses reach the master as RPCs on the local NetPlayer or on this view.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using com.lordelix.TIAD.UI;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using com.lordelix.TIAD.statistics;

namespace com.lordelix.TIAD {
	public class ReplayGameState : BaseGameState, IPlayerStateChangeHandler, INetworkGameEvents, IReplayReadyEventHandler {
		protected override GameController.GameState StateType { get { return GameController.GameState.ReplayGame; } }

		protected override float TimeLimit { get { return -1f; } }

		[SerializeField]
		protected HidingPanel playersPanel;

		[SerializeField]
		private Button showReplayButton;

		[SerializeField]
		private Button continueButton;

		[SerializeField]
		private ScorePanel scorePanel;

		[SerializeField]
		private PlayerPanel playerInfos;

		/// <summary>
		/// Set one second after the score panel's animation completes and reset in EnterState;
		/// Update ignores Ready and NextTrap input until it is true.
		/// </summary>
		private bool scoreboardFinished;
		/// <summary>
		/// Filled only on the master client or offline. A player goes into at most one of the two
		/// lists, so each player is counted once toward the total.
		/// </summary>
		private List<GameObject> deadPlayers = new List<GameObject> ();
		private List<GameObject> finishedPlayers = new List<GameObject> ();
		/// <summary>
		/// True from the moment DelayedReplayFinish hides the panel until it has asked for the next
		/// state. Other calls to that coroutine and the connect or destroy handlers see it and do
		/// not start a second end sequence.
		/// </summary>
		bool finishing = false;

		/// <summary>
		/// The handlers stay subscribed while other states run, which is why each of them checks
		/// ActiveState.
		/// </summary>
		protected void Start() {
			scorePanel.OnAnimationComplete += CompletedScoreAnimation;

			showReplayButton.onClick.AddListener (OnShowReplayButtonPressed);
			continueButton.onClick.AddListener (OnContinueButtonPressed);
		}

		public void OnPlayerKilled(GameObject player) {
			if (!ActiveState) {
				return;
			}

			if (Tags.IsNPC (player)) {
				return;
			}

			// Only the master client or offline mode decides when the replay is over; other
			// clients ignore deaths here.
			if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode) {

				if (finishedPlayers.Contains (player) || deadPlayers.Contains (player)) {
					return;
				}

				deadPlayers.Add (player);
				CheckForReplayFinished ();
			}
		}

		public void OnPlayerFinished(GameObject player, GoalTrigger goal) {
			if (!ActiveState) {
				return;
			}

			// The goal effect plays on every client, but only the master records the finish.
			goal.PlayGoalEffect ();

			if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode) {

				if (finishedPlayers.Contains (player) || deadPlayers.Contains (player)) {
					return;
				}

				finishedPlayers.Add (player);
				CheckForReplayFinished ();
			}
		}

		private void ClearProjectiles() {
			foreach (GameObject obj in GameObject.FindGameObjectsWithTag (Tags.Projectile)) {
				obj.gameObject.SetActive (false);
			}
		}

		private void CheckForReplayFinished() {
			var playerCount = GameController.Instance.GetPlayerCount ();
			// With 3 players, 1 dead and 2 finished gives 3 >= 3, which ends the replay.
			if (deadPlayers.Count + finishedPlayers.Count >= playerCount) {
				AllPlayersDead ();
			}
		}

		[PunRPC]
		void RpcEndReplayFixup() {
			foreach (GameObject obj in GameObject.FindGameObjectsWithTag (Tags.Trap)) {
				ExecuteEvents.Execute<ITrapEventHandler> (obj, null, (x, y) => x.DisableBomb());
			}
		}

		/// <summary>
		/// The RPC that turns the replay off is sent on every run, even when an end sequence is
		/// already under way. finishing is set before the 0.5 second wait, so a second run resumed
		/// after this point skips the wipe and the state change.
		/// </summary>
		IEnumerator DelayedReplayFinish() {
			yield return new WaitForSeconds (0.25f);
			photonView.RPC ("RpcDisableReplay", PhotonTargets.All);
			if (!finishing) {
				scorePanel.Hide ();

				photonView.RPC ("RpcEndReplayFixup", PhotonTargets.All);
				finishing = true;

				// Sends the master's HasPendingPlayers value so that every client picks the same
				// kind of wipe.
				photonView.RPC ("RpcReplayEndScreenWipe", PhotonTargets.All, GameController.Instance.HasPendingPlayers);

				yield return new WaitForSeconds (0.5f);

				if (ActiveState) {
					ExecuteEvents.Execute<IGameStateChangeRequestHandler> (gameObject, null, (x, y) => x.MoveToNextState ());
				}

				finishing = false;
			}
		}

		[PunRPC]
		void RpcDisableReplay() {
			ReplaySystem.Instance.CurrentState = ReplaySystem.State.Off;
		}

		[PunRPC]
		void RpcReplayEndScreenWipe(bool hasPendingPlayers) {
			// With players pending, the screen is hidden without a message. Otherwise a full wipe
			// runs.
			if (hasPendingPlayers) {
				StartCoroutine (ScreenWipe.Instance.HideScreen (ScreenWipe.WipeMessageType.None));
			} else {
				StartCoroutine (ScreenWipe.Instance.FullWipe ());
			}
		}

		private void AllPlayersDead() {
			photonView.RPC ("RpcEndReplayFixup", PhotonTargets.All);
			StartCoroutine (AllPlayersDeadDelayedEnd ());
		}

		private IEnumerator AllPlayersDeadDelayedEnd() {
			// Leaves two seconds between the last death or goal and the start of the end sequence.
			yield return new WaitForSeconds (2.0f);
			EndScoreReplayState ();
		}

		protected override void EnterState() {
			playerInfos.ClearAllPlayers ();
			scoreboardFinished = false;

			StartCoroutine (ScreenWipe.Instance.ShowScreen ());

			ReplaySystem.Instance.CurrentState = ReplaySystem.State.Replaying;
			GIFRecord.RestartRecording ();
			base.EnterState ();
			OnEnterGameState ();
			scorePanel.Show ();
			// Runs after scorePanel.Show so the packet reaches a panel that is already visible.
			SendScores ();
		}

		private void OnEnterGameState() {
			WaitingNextRoundOverlay.SetShowing (false);
			MusicController.PlayTheme (MusicController.MusicThemes.Replay, 0f, false);
			deadPlayers.Clear ();
			// Each replay starts with empty lists, so players from the previous round are not
			// counted again.
			finishedPlayers.Clear ();

			SpectatorPanel.SetTempDisable (true);
			playersPanel.Hide (true);

			ClearProjectiles ();

			foreach (GameObject player in PlayerHelper.GetPlayers()) {
				ExecuteEvents.Execute<ICharacterStateHandler> (player, null, (x, y) => x.OnGameStart ());
				ExecuteEvents.Execute<ICharacterEnableInputHandler> (player, null, (x, y) => x.EnableInput (false));

				ExecuteEvents.Execute<ICharacterStateHandler> (player, null, (x, y) => x.OnSetInvincible (false));
			}

			// Traps are reset and then started for the replay. Spectator mode is forced on players
			// only after the traps are set up.
			foreach (GameObject obj in GameObject.FindGameObjectsWithTag (Tags.Trap)) {
				ExecuteEvents.Execute<ITrapEventHandler> (obj, null, (x, y) => x.OnResetTrap());
				ExecuteEvents.Execute<ITrapEventHandler> (obj, null, (x, y) => x.OnTrapGameStart ());
			}

			foreach (GameObject player in PlayerHelper.GetPlayers()) {
				ExecuteEvents.Execute<ICharacterForceSpectatorMode> (player, null, (x, y) => x.ForceSpectatorMode(true));
			}
		}
			
		protected override void ExitState() {
			// Stops any pending end sequence or CompletedDelay, so neither can act after this
			// state has been left.
			StopAllCoroutines ();
			playersPanel.Hide (true);
			scorePanel.Hide ();
			SpectatorPanel.SetTempDisable(false);
			SpectatorPanel.Hide ();

			foreach (GameObject player in PlayerHelper.GetPlayers()) {
				ExecuteEvents.Execute<ICharacterStateHandler> (player, null, (x, y) => x.OnGameEnd ());
			}

			foreach (GameObject obj in GameObject.FindGameObjectsWithTag (Tags.Trap)) {
				ExecuteEvents.Execute<ITrapEventHandler> (obj, null, (x, y) => x.OnResetTrap());
			}

			ReplaySystem.Instance.CurrentState = ReplaySystem.State.Off;
			// Only the owner of networked pooled objects resets them.
			if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode) {
				NetworkedPoolSystem.Instance.ResetPooledObjects ();
			}

			base.ExitState();
		}

		private void MoveToNextState() {
			if (ActiveState) {
				ExecuteEvents.Execute<IGameStateChangeRequestHandler> (gameObject, null, (x, y) => x.MoveToNextState ());
			}
		}

		// INetworkGameEvents events
		public void OnGamePlayerConnected() {
			// A player who joins in the middle of the replay ends it early on the master, unless
			// it is already ending.
			if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode) {
				if (ActiveState && !finishing) {
					EndScoreReplayState ();
				}
			}
		}

		public void OnGamePlayerDisconnected(GameObject player) {
		}


		public void OnNetPlayerCreated(GameObject player) {
		}

		public void OnNetPlayerDestroyed(GameObject player) {
			if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode) {
				if (ActiveState && !finishing) {
					EndScoreReplayState ();
				}
			}
		}

		/// <summary>
		/// Builds one packet per player and feeds it to the score panel. It also updates running
		/// totals and, for players this client has authority over, the statistics.
		/// </summary>
		private void SendScores() {
			GameObject[] players = PlayerHelper.GetPlayers ();
			PlayerScorePacket[] scorePackets = new PlayerScorePacket[players.Length];

			int lastRoundCount = 0;

			for (int i = 0; i < players.Length; i++) {
				var playerScore = players [i].GetComponent<PlayerScore> ();

				int score = playerScore.Score;

				// A player who scored this round is shown from the score before the round. For
				// example, Score 5 with ScoreLastRound set sends CurrentScore 4 and IncreaseScore
				// true.
				if (playerScore.ScoreLastRound) {
					lastRoundCount++;
					score -= 1;
				}

				var killTracker = players [i].GetComponent<PlayerKillTracker> ();
				var coinCollection = players [i].GetComponent<PlayerCoinCollection> ();

				var coins = coinCollection.CoinsCollected;
				var newBonus = playerScore.Awards.Count;

				var totalCoins = coins + newBonus;
				
				// Takes BonusPoints minus this round's coins and awards, wrapped into the range 0
				// up to BonusPointsForTrap. With BonusPoints 7, 2 coins, 1 award and a limit of 5,
				// the value is Modulo(4, 5) = 4. With BonusPoints 2 and 3 new points it is
				// Modulo(-1, 5) = 4.
				var startingBonusPoints = Modulo (playerScore.BonusPoints - totalCoins, Config.Game.ScoreLimits.BonusPointsForTrap);

				// Records the death on the victim and the kill on the killer. The killer object
				// may have no PlayerScore, so that lookup is checked.
				if (killTracker.Killer != null) {
					playerScore.AddPlayerDeath (killTracker.Killer, killTracker.KillerTrapType);

					PlayerScore killerScore = killTracker.Killer.GetComponent<PlayerScore> ();
					if (killerScore != null) {
						killerScore.AddPlayerKill (players [i], killTracker.KillerTrapType);
					}
				} 

				scorePackets [i] = new PlayerScorePacket () {
					Player = players [i], 
					CurrentScore = score, 
					IncreaseScore = playerScore.ScoreLastRound, 
					Survived = !killTracker.Died, 
					TargetScore = GameController.Instance.TargetScore,
					Awards = playerScore.Awards,
					Killer = killTracker.Killer,
					KillerTrap = killTracker.KillerTrapType,
					CoinsCollected = coinCollection.CoinsCollected,
					BonusPoints = totalCoins,
					StartingBonusPoints = startingBonusPoints
				};

				// Running totals grow by this round's values each time SendScores runs.
				playerScore.coinsCount += coinCollection.CoinsCollected;
				playerScore.awardsCount += playerScore.Awards.Count;

				if (!killTracker.Died) { playerScore.survivedCount++; }

				// Update stats if player is local
				if (playerScore.HasGameAuthority ()) {
					if (killTracker.Killer != null) {
						// The death is counted under the killer's trap type.
						Statistics.GameStats.Traps.TrapDeaths [(int)killTracker.KillerTrapType]++;
					}

					// Kills are found by scanning the other players for those whose killer is this
					// player.
					for (int x = 0; x < players.Length; x++) {
						if (players [x] == players [i]) continue;
						PlayerKillTracker enemyKill = players [x].GetComponent<PlayerKillTracker> ();

						if (enemyKill.Killer == players [i]) {
							Statistics.GameStats.Traps.TrapKills [(int)enemyKill.KillerTrapType]++;
						}
					}

					foreach (var award in playerScore.Awards) {
						Statistics.GameStats.Awards.AwardsReceived [(int)award]++;
					}
				}
			}

			ShowScorePacket scorePacket = new ShowScorePacket (scorePackets, GameController.Instance.FailCount, GameController.Instance.MaximumFails); 
			scorePanel.SendScorePacket (scorePacket);

			if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode) {
				// Analytics are sent once per round by the master, together with the number of
				// players who scored.
				GameAnalytics.RoundPlayed (LevelGeneration.CurrentLevelFilePath, lastRoundCount);
			}
		}

		/// <summary>
		/// Floored modulo, so the result has the sign of b. For example, Modulo(-1, 5) = -1 -
		/// 5*(-1) = 4, whereas -1 % 5 gives -1.
		/// </summary>
		private int Modulo(int a, int b) {
			return a - (b*Mathf.FloorToInt((float)a/(float)b));
		}

		private void CompletedScoreAnimation() {
			StartCoroutine (CompletedDelay ());
		}

		/// <summary>
		/// Shows the prompt and, after one second, unlocks input. After two more seconds it
		/// switches the panel to the replay view unless that view is already on.
		/// </summary>
		private IEnumerator CompletedDelay() {
			scorePanel.ShowButtonPrompt ();
			yield return new WaitForSeconds (1.0f);
			scoreboardFinished = true;

			scorePanel.ShowButtonPrompt ();

			yield return new WaitForSeconds (2f);
			if (!scorePanel.ShowingReplay) {
				scorePanel.ToggleShowingReplay ();
			}
		}
			
		private void EndScoreReplayState() {
			StartCoroutine (DelayedReplayFinish ());
		}


		[PunRPC]
		private void CmdReadyUp() {
			EndScoreReplayState ();
		}

		/// <summary>
		/// Does nothing when there is no local NetPlayer. Otherwise it asks the master to skip
		/// through that player's view.
		/// </summary>
		private void ReadyUpPressed() {
			if (NetPlayer.GetLocalNetPlayer () != null) {
				NetPlayer.GetLocalNetPlayer ().photonView.RPC ("CmdSkipReplay", PhotonTargets.MasterClient);
			}
		}

		private void OnContinueButtonPressed() {
			if (!ActiveState)
				return;
			ReadyUpPressed();
		}

		private void OnShowReplayButtonPressed() {
			if (!ActiveState) 
				return;

			scorePanel.ToggleShowingReplay ();
		}

		protected override void Update() {
			base.Update ();


			if (ActiveState && scoreboardFinished) {
				// Check for Pressing 'Ready'
				if (GameController.IsLocalMultiplayer) {
					foreach(KeyValuePair<GameObject, LocalPlayerInputs.InputMap>  pair in LocalPlayerInputs.GetPlayerMap()) {
						if (GameInput.GetInControlActionDown(GameInput.ButtonAction.Ready, pair.Value.InputActions)) {
							ReadyUpPressed ();
						}
					}

				} else {
					if (GameInput.GetButtonActionDown(GameInput.ButtonAction.Ready) ) {
						ReadyUpPressed ();
					}
				}
					// NextTrap toggles between the scoreboard and the replay view.
					if (GameController.IsLocalMultiplayer) {
						foreach (KeyValuePair<GameObject, LocalPlayerInputs.InputMap> pair in LocalPlayerInputs.GetPlayerMap ()) {
							if (GameInput.GetInControlActionDown (GameInput.ButtonAction.NextTrap, pair.Value.InputActions)) {
								scorePanel.ToggleShowingReplay ();
							}
						}
					} else {
						if (GameInput.GetButtonActionDown(GameInput.ButtonAction.NextTrap) ) {
							scorePanel.ToggleShowingReplay ();
						}
					}
				}

			}

		public void OnPlayerSkip(NetPlayer player) {
		}

		public void Readyup(GameObject player) {
			// The master runs CmdReadyUp, which starts DelayedReplayFinish. The finishing check
			// inside it keeps repeated requests from starting a second state change.
			photonView.RPC ("CmdReadyUp", PhotonTargets.MasterClient);
		}
	}
}
