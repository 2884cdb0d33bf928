/*
 * Runs the character round: on entry it clears the per-round records and tells players and traps
 * the game has started, then it tracks which players die or reach a goal, and it ends the round
 * once every player is dead or finished or the timer runs out. Kill and finish events update the
 * info panel on every client, but only the master client or offline play records them, checks for
 * game over and scores. Ending goes through DelayedGameFinish, which disables bombs on all
 * clients, scores the round, wipes the screen and then requests the next state. ExitState tells
 * players the game ended and, on the master, resets pooled objects.
 */
using com.lordelix.TIAD.statistics;
using System.Collections;
using System.Collections.Generic;
using com.lordelix.TIAD.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace com.lordelix.TIAD
{
	public class CharacterGameState : BaseGameState, IPlayerStateChangeHandler, INetworkGameEvents
	{
		[SerializeField] protected HidingPanel playersPanel;
		[SerializeField] protected PlayerPanel playerInfos;

		/// <summary>
		/// Player who finished while finishedPlayers was still empty; DoAwardScoring reads it for
		/// the first-to-finish award.
		/// </summary>
		private GameObject firstToFinish;
		private List<GameObject> deadPlayers = new List<GameObject>();
		private List<GameObject> finishedPlayers = new List<GameObject>();
		/// <summary>
		/// Squared distance from each dead player to the nearest goal at the moment of death, read
		/// by the closest-to-finish award.
		/// </summary>
		private Dictionary<GameObject, float> deadPlayerGoalDistance = new Dictionary<GameObject, float>();

		/// <summary>
		/// True while DelayedGameFinish runs, so a second game-over trigger (for example the timer
		/// expiring during the wind-down) does not start another finish sequence.
		/// </summary>
		private bool finishing;

		protected override GameController.GameState StateType
		{
			get { return GameController.GameState.CharacterGame; }
		}

		protected override float TimeLimit
		{
			get { return GameController.Instance.IsEditor ? -1 : GameController.Instance.CharacterTimeLimit; }
		}

		protected virtual MusicController.MusicThemes MusicTheme
		{
			get
			{
				if (GameController.Instance != null && GameController.Instance.IsChallengeMode)
					return MusicController.MusicThemes.Challenge;

				return MusicController.MusicThemes.Game;
			}
		}

		public virtual void OnPlayerKilled(GameObject player)
		{
			if (!ActiveState)
				return;

			// NPC deaths never count toward the round's dead players.
			if (Tags.IsNPC(player))
				return;

			// -- Update the player info panel.
			if (playerInfos != null)
				playerInfos.SetIcon(player, PlayerInfoPanel.IconType.Cross);

			// -- Store dead player: Server logic.
			if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
			{
				// Skipping players already recorded keeps the dictionary Add below from throwing
				// on a duplicate key and stops one player counting twice toward game over.
				if (finishedPlayers.Contains(player) || deadPlayers.Contains(player))
					return;

				// -- Calculate distance to nearest goal.
				float minDist = float.MaxValue;
				Transform playerTransform = player.transform;

				// Squared lengths are compared, so the stored value is a squared distance; with no
				// goal-tagged objects it stays float.MaxValue.
				GameObject[] goals = GameObject.FindGameObjectsWithTag(Tags.Goal);
				foreach (GameObject goal in goals)
				{
					Transform goalTransform = goal.transform;
					Vector3 offset = (goalTransform.position - playerTransform.position);
					float sqrLen = Vector3.SqrMagnitude(offset);

					if (sqrLen < minDist)
						minDist = sqrLen;
				}

				// -- Store distance of dead player from nearest goal.
				deadPlayerGoalDistance.Add(player, minDist);

				deadPlayers.Add(player);
				CheckForGameOver();
			}
		}

		public void OnPlayerFinished(GameObject player, GoalTrigger goal)
		{
			if (!ActiveState)
				return;

			// Taken before the master-only duplicate check, while no finisher has been recorded
			// yet.
			if (finishedPlayers.Count == 0)
				firstToFinish = player;

			// -- Update the player info panel.
			if (playerInfos != null)
				playerInfos.SetIcon(player, PlayerInfoPanel.IconType.Tick);

			// The goal effect plays on every client, unlike the recording below.
			goal.PlayGoalEffect();

			// -- Record first player to finish
			if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
			{
				if (finishedPlayers.Contains(player) || deadPlayers.Contains(player))
					return;

				finishedPlayers.Add(player);
				CheckForGameOver();
			}
		}

		protected override void EnterState()
		{
			base.EnterState();
			OnEnterGameState();

			// Touch input is enabled only after the round's state has been reset; ExitState
			// disables it again.
			TouchDirectionalInput.SetEnabled(true);
		}

		private void CheckForGameOver()
		{
			// Compares against the current player count, so a player removed in
			// OnNetPlayerDestroyed lowers the total needed. Example: with 3 players, 2 dead and 1
			// finished reach 3 and end the round, and the music stops only when nobody finished.
			int numPlayers = GameController.Instance.GetPlayerCount();

			// -- All players finished or dead.
			if (deadPlayers.Count + finishedPlayers.Count >= numPlayers)
			{
				// Handling game over server side only.
				if (finishedPlayers.Count == 0)
				{
					// All players have died.
					MusicController.PlayTheme(MusicController.MusicThemes.None, 0.1f, false);
				}

				// Do next after a short delay so the last player gets to see the end of the game.
				StartCoroutine(DelayedGameFinish());
			}
		}

		protected override void TimerExpired()
		{
			// Shares the finish sequence with the all-players-done path; the finishing flag keeps
			// the two from running it twice.
			StartCoroutine(DelayedGameFinish());
		}

		[PunRPC]
		private void RpcCharacterGameStateDisableBombs()
		{
			GameObject[] traps = GameObject.FindGameObjectsWithTag(Tags.Trap);
			foreach (GameObject trap in traps)
			{
				// Sent to all clients at the start of the finish sequence, so every trap-tagged
				// object disables its bomb.
				ExecuteEvents.Execute<ITrapEventHandler>(trap, null, (x, y) => x.DisableBomb());
			}
		}

		private IEnumerator DelayedGameFinish()
		{
			// The sequence takes about 2.5 seconds: 0.5 s before scoring, 1.5 s before the
			// screen-wipe RPC and 0.5 s before asking for the next state.
			if (!finishing)
			{
				disabledTimer = true;
				photonView.RPC("RpcCharacterGameStateDisableBombs", PhotonTargets.All);

				finishing = true;

				yield return new WaitForSeconds(0.5f);

				if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
					DoRoundScoring();

				yield return new WaitForSeconds(1.5f);

				bool willShowReplay = GameController.Instance.WillShowReplay;
				photonView.RPC("RpcCharacterGameHideScreen", PhotonTargets.All, willShowReplay);

				yield return new WaitForSeconds(0.5f);

				// The state may have been left during the waits; only an active state requests the
				// move to the next one.
				if (ActiveState)
					ExecuteEvents.Execute<IGameStateChangeRequestHandler>(gameObject, null,
						(x, y) => x.MoveToNextState());

				finishing = false;
			}
		}

		[PunRPC]
		private void RpcCharacterGameHideScreen(bool showReplay)
		{
			if (!GameController.Instance.IsEditor)
				StartCoroutine(ScreenWipe.Instance.FullWipe());
		}

		private void OnEnterGameState()
		{
			MusicController.PlayTheme(MusicTheme, 0, false);

			DoRandomTutorial();

			// Clearing these on each entry keeps kills and finishes from the previous round out of
			// this round's game-over check and awards.
			deadPlayers.Clear();
			finishedPlayers.Clear();
			deadPlayerGoalDistance.Clear();
			firstToFinish = null;

			if (playersPanel != null)
			{
				if (Application.isMobilePlatform)
					playersPanel.Hide(false);
				else
					playersPanel.Show();
			}

			TimeSystem.Instance.TimeScalar = 1f;

			GameObject[] players = PlayerHelper.GetPlayers();
			foreach (GameObject player in players)
			{
				// -- Update info panel for player.
				if (playerInfos != null)
					playerInfos.SetIcon(player, PlayerInfoPanel.IconType.Character);

				// Notify players that game has started.
				ExecuteEvents.Execute<ICharacterStateHandler>(player, null, (x, y) => x.OnGameStart());

				// Awards are reset only where scoring happens, on the master client or offline.
				if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
					ExecuteEvents.Execute<IScoreHandler>(player, null, (x, y) => x.ResetAwards());

				// Record rounds played for statistics
				if (GameController.StatsRecordingEnabled)
				{
					CharacterMovement charMovement = player.GetComponent<CharacterMovement>();
					// Only a player with game authority on this device adds a played round, so
					// remote players are not counted here.
					if (charMovement.HasGameAuthority() && Statistics.GameStats != null)
					{
						Statistics.GameStats.Rounds.RoundsPlayed++;
					}
				}
			}

			// Notify traps that game has started.
			GameObject[] traps = GameObject.FindGameObjectsWithTag(Tags.Trap);
			foreach (GameObject trap in traps)
			{
				ExecuteEvents.Execute<ITrapEventHandler>(trap, null, (x, y) => x.OnTrapGameStart());
			}
		}

		private void DoRoundScoring()
		{
			if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
			{
				int numPlayers = GameController.Instance.GetPlayerCount();

				// Finishers only score if not every player made it (always when playing alone).
				bool success = numPlayers <= 1 || finishedPlayers.Count != numPlayers;
				bool playerWins = false;

				// Do awards before adding coins so coins can influence awards if required.
				// (i.e. some players died but managed to obtain more coins than the dead player's kill count).
				DoAwardScoring();

				GameObject[] players = PlayerHelper.GetPlayers();
				foreach (GameObject player in players)
				{
					PlayerScore playerScore = player.GetComponent<PlayerScore>();
					PlayerCoinCollection playerCoins = player.GetComponent<PlayerCoinCollection>();

					// Add the coins collected and the awards to the bonus points.
					int numPointsToAdd = playerCoins.CoinsCollected + playerScore.Awards.Count;
					int bonusPointCount = playerScore.BonusPoints;
					for (int i = 0; i < numPointsToAdd; i++)
					{
						bonusPointCount++;
						if (bonusPointCount >= Config.Game.ScoreLimits.BonusPointsForTrap)
						{
							bonusPointCount = 0;
							ExecuteEvents.Execute<IBonusTrapEventsHandler>(player, null,
								(x, y) => x.AwardBonusTrap());
						}
					}
					playerScore.SetBonusPointsCount(bonusPointCount);


					// -- Increase score for player.
					if (success && finishedPlayers.Contains(player))
					{
						// Records that at least one finisher scored; the failure count below rises
						// only when not every player finished and nobody scored.
						playerWins = true;
						ExecuteEvents.Execute<IScoreHandler>(player, null, (x, y) => x.IncrementScore());
					}
					else
						ExecuteEvents.Execute<IScoreHandler>(player, null, (x, y) => x.DontScore());
				}

				// Record some stats.
				if (finishedPlayers.Count != numPlayers && !playerWins)
				{
					// No success.
					GameController.Instance.IncreaseFailureCount();
				}
				else
				{
					// It was a success, reset failures.
					GameController.Instance.ResetFailureCount();
				}
			}
		}

		protected override void ExitState()
		{
			TouchDirectionalInput.SetEnabled(false);

			GameObject[] players = PlayerHelper.GetPlayers();
			foreach (GameObject player in players)
				ExecuteEvents.Execute<ICharacterStateHandler>(player, null, (x, y) => x.OnGameEnd());

			if (playersPanel != null)
				playersPanel.Hide(false);

			// -- Clear up objects (bombs/weapons) created during this game.
			if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
				NetworkedPoolSystem.Instance.ResetPooledObjects();

			// base.ExitState runs last, after players are told the game ended and pooled objects
			// are reset.
			base.ExitState();
		}

		private void DoAwardScoring()
		{
			GameObject[] players = PlayerHelper.GetPlayers();

			// -- Determine kill awards.
			foreach (GameObject player in players)
			{
				// Counts how many other players' kill trackers name this player as their killer;
				// only one award applies, TripleKill for 3 or more and DoubleKill for exactly 2.
				int killCount = 0;
				foreach (GameObject otherPlayer in players)
				{
					if (otherPlayer == player)
						continue;

					PlayerKillTracker playerKills = otherPlayer.GetComponent<PlayerKillTracker>();
					if (playerKills != null && playerKills.Killer == player)
						killCount++;
				}

				if (killCount >= 3)
				{
					ExecuteEvents.Execute<IScoreHandler>(player, null, (x, y) => x.GiveAward(PlayerScore.TrapAwards.TripleKill));
				}
				else if (killCount >= 2)
				{
					ExecuteEvents.Execute<IScoreHandler>(player, null, (x, y) => x.GiveAward(PlayerScore.TrapAwards.DoubleKill));
				}
			}

			// -- Determine first to finish award.
			if (finishedPlayers.Count > 1)
			{
				// Reached only with two or more finishers, so a lone finisher gets no
				// first-to-finish award.
				if (firstToFinish != null)
					ExecuteEvents.Execute<IScoreHandler>(firstToFinish, null,
						(x, y) => x.GiveAward(PlayerScore.TrapAwards.FirstToFinish));
			}

			// -- Determine closest to finish award (playing more than one dead player).
			if (deadPlayers.Count > 1)
			{
				// Find out which dead player got closest to the goal.
				GameObject closestPlayer = null;
				float closestDist = float.MaxValue;
				foreach (KeyValuePair<GameObject, float> kvp in deadPlayerGoalDistance)
				{
					// An entry within 1.5 squared units of the best value so far clears the
					// current winner, so near-ties give no award, while closestDist keeps the
					// lower value. Example: 10 then 11 cancels the award, but a later 5 still wins
					// because it lies more than 1.5 below 10.
					float difference = Mathf.Abs(kvp.Value - closestDist);
					bool winnerCancelled = false;

					if (difference <= 1.5f)
						winnerCancelled = true;

					if (kvp.Value < closestDist)
					{
						closestPlayer = kvp.Key;
						closestDist = kvp.Value;
					}

					if (winnerCancelled)
						closestPlayer = null;

				}

				if (closestPlayer != null)
				{
					ExecuteEvents.Execute<IScoreHandler>(closestPlayer, null,
						(x, y) => x.GiveAward(PlayerScore.TrapAwards.ClosestToFinish));
				}
			}

			// Find out the player which has collected the most coins.			
			int coinTallyFinal = 0;
			// Every player whose coin count equals the highest tally gets MostCoins, so ties share
			// the award; if nobody collected coins, nobody gets it.
			foreach (GameObject player in players)
			{
				PlayerCoinCollection playerCoins = player.GetComponent<PlayerCoinCollection>();
				if (playerCoins.CoinsCollected > coinTallyFinal)
					coinTallyFinal = playerCoins.CoinsCollected;
			}

			if (coinTallyFinal > 0)
			{
				foreach (GameObject player in players)
				{
					PlayerCoinCollection playerCoins = player.GetComponent<PlayerCoinCollection>();
					if (playerCoins.CoinsCollected >= coinTallyFinal)
					{
						ExecuteEvents.Execute<IScoreHandler>(player, null,
							(x, y) => x.GiveAward(PlayerScore.TrapAwards.MostCoins));
					}
				}
			}
		}

		protected virtual void DoRandomTutorial()
		{
			if (TutorialSystem.Instance == null)
				return;

			TutorialSystem.TutorialEnum[] tutorials = new[]
			{
				TutorialSystem.TutorialEnum.GameScoring,
				TutorialSystem.TutorialEnum.CharacterGameState
			};

			// Random.Range with int arguments excludes the upper bound, so either of the two
			// tutorials may be picked.
			TutorialSystem.Instance.ShowTutorial(tutorials[Random.Range(0, tutorials.Length)]);
		}

		#region INetworkHandler Implentation

		public void OnGamePlayerConnected()
		{
			// Nothing to do.
		}

		public void OnGamePlayerDisconnected(GameObject player)
		{
			// Nothing to do.
		}

		public virtual void OnNetPlayerCreated(GameObject player)
		{
			// Nothing to do.
		}

		public virtual void OnNetPlayerDestroyed(GameObject player)
		{
			// Removing the departed player keeps the dead and finished counts in step with the
			// player count that CheckForGameOver compares against.
			finishedPlayers.Remove(player);
			deadPlayers.Remove(player);
			deadPlayerGoalDistance.Remove(player);

			if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
				StartCoroutine(DelayedCheck());
		}

		private IEnumerator DelayedCheck()
		{
			// Game over is checked again after a one-second wait, and only if this state is still
			// active.
			yield return new WaitForSeconds(1.0f);

			if (ActiveState)
				CheckForGameOver();
		}

		#endregion
	}
}
