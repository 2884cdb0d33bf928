/*
 * Runs the lobby before a match. On entry it shows the players panel and ready button, and the
 * master or offline client restarts the level and calls OnGameStart on every player. A coroutine
 * polls the players, adds new ones to the info panel and passes each NetPlayer's IsReady flag into
 * SetReady. SetReady keeps readyPlayers, plays a sound, updates the button fill and starts or
 * cancels a 3-2-1 countdown. When that countdown ends with everyone still ready, the master client
 * hides every client's screen, disables spawning and changes to the game scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.lordelix.TIAD.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD {
	public class LobbyCharacterGameState : CharacterGameState, ILobbyReadyEventHandler, INetworkGameEvents {
		protected override float TimeLimit { get { return -1f; } }
		protected override MusicController.MusicThemes MusicTheme { get { return MusicController.MusicThemes.EndGame; } }
		[SerializeField]
		private ReadyButton readyButton;

		/// <summary>
		/// Players whose SetReady calls are ignored. The list is cleared on each EnterState and
		/// changed only by RpcSetReadyDisabled.
		/// </summary>
		private List<GameObject> blockedPlayers = new List<GameObject> ();
		/// <summary>
		/// Never cleared, so each player is added to the info panel at most once for the life of
		/// this component.
		/// </summary>
		private List<GameObject> trackedPlayers = new List<GameObject> ();
		private List<GameObject> readyPlayers = new List<GameObject> ();
		/// <summary>
		/// Not null while a countdown runs, which stops SetReady from starting a second one.
		/// </summary>
		private Coroutine startingCoroutine;
		/// <summary>
		/// Set once by StartGame and never reset here, so the RPC and the scene change happen once.
		/// </summary>
		private bool startedGame;

		private int GetPlayerCount() {
			return PlayerHelper.GetPlayers ().Length;
		}

		protected override void EnterState() {
			base.EnterState ();
			blockedPlayers.Clear ();

			if (Application.isMobilePlatform) {
				playersPanel.Hide (false);
			} else {
				playersPanel.Show ();
			}

			// In local multiplayer with one player or none the button is hidden.
			// OnNetPlayerCreated shows it again when the count reaches 2.
			if (GameController.IsLocalMultiplayer && GetPlayerCount () <= 1) {
				readyButton.Hide ();
			} else {
				readyButton.Show (ReadyButton.Mode.Lobby);
			}
				
			// Only the master or offline client builds the level and starts players, so other
			// clients don't repeat the work.
			if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode) {
				GameScripts.RestartGame (new LevelGeneration.LevelBoundaries());
				foreach (var player in PlayerHelper.GetPlayers ()) {
					playerInfos.SetIcon (player, PlayerInfoPanel.IconType.Character);
					ExecuteEvents.Execute<ICharacterStateHandler> (player, null, (x, y) => x.OnGameStart ());
				}
			}

			StartCoroutine (UpdatePlayerInfoBar ());
		}

		public override void OnPlayerKilled(GameObject player) {
			if (!ActiveState) {
				return;
			}

			// The respawn runs only on the master or offline client, 1.5 seconds after the kill.
			if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode) {
				StartCoroutine (RespawnPlayer (player));
			}
		}

		private IEnumerator RespawnPlayer(GameObject player) {
			yield return new WaitForSeconds (1.5f);
			GameScripts.RespawnPlayer (player, new LevelGeneration.LevelBoundaries ());
		}

		private IEnumerator UpdatePlayerInfoBar() {
			while (ActiveState) {
				// A fresh copy is taken every 0.35 s tick. The loop stops once the state is no
				// longer active.
				List<GameObject> activePlayers = new List<GameObject>(PlayerHelper.GetPlayers());

				foreach (var player in activePlayers) {
					if (!trackedPlayers.Contains (player) && player != null) {
						playerInfos.AddPlayer (player);
						trackedPlayers.Add (player);
					}

					playerInfos.UpdatePlayerPanel (player);

					var netPlayer = player.GetComponent<NetPlayer> ();
					// Readiness is polled, not pushed, so a changed IsReady reaches readyPlayers
					// within one tick.
					SetReady (player, netPlayer.IsReady);
				}

				yield return new WaitForSeconds (0.35f);
			}
		}

		// ILobbyReadyEventHandler
		public void OnPlayerReady(NetPlayer player) {
			// Broadcasts the toggled value to all clients. The lists here are not touched; they
			// follow IsReady on a later poll.
			player.photonView.RPC ("CmdSetLobbyReady", PhotonTargets.All, new object[] {
				!player.IsReady
			});
		}

		// Used for both networked Ready events and local multiplayer which don't treat GameObjects as networked
		public void SetReady(GameObject player, bool ready) {
			if (blockedPlayers.Contains (player)) {
				return;
			}

			// Stays false when the list doesn't change, so repeated polls with the same value play
			// no sound.
			bool changed = false;
			if (ready && !readyPlayers.Contains (player)) {
				changed = true;
				readyPlayers.Add (player);
			}

			if (!ready && readyPlayers.Contains (player)) {
				changed = true;
				readyPlayers.Remove (player);
			}

			if (changed) {
				UISoundsManager.Instance.PlaySound (ready ? UISoundsManager.SoundType.ReadyUp : UISoundsManager.SoundType.ReadyDown);
				playerInfos.SetReady (player, ready);
				UpdateReadyButtonCount ();
			}

			// Local multiplayer needs at least two ready players; online, one is enough. For
			// example, 2 local players both ready gives a count of 2 == 2, so the countdown
			// starts.
			bool readyToPlay = GameController.IsLocalMultiplayer ? readyPlayers.Count >= 2 : true;

			if (readyToPlay && readyPlayers.Count == GameController.Instance.GetPlayerCount () && startingCoroutine == null) {
				// Starting - play countdown
				startingCoroutine = StartCoroutine (StartGameDelay ());
			} else if (ready == false || readyToPlay == false) {
				// An unready player or too few ready players cancels a running countdown and
				// clears its text.
				if (startingCoroutine != null) {
					StopCoroutine (startingCoroutine);
					startingCoroutine = null;
					readyButton.SetCountdownText (string.Empty);
				}
			}
		}

		private void UpdateReadyButtonCount() {
			// The fill is the ready fraction, e.g. 3 of 4 players ready gives 0.75.
			readyButton.SetNewFill ((float)readyPlayers.Count / (float)GameController.Instance.GetPlayerCount (), false);
		}

		private IEnumerator StartGameDelay() {
			// The countdown takes about 2.15 s (0.65 + 0.75 + 0.75).
			readyButton.SetCountdownText ("3");
			yield return new WaitForSeconds (0.65f);

			readyButton.SetCountdownText ("2");
			yield return new WaitForSeconds (0.75f);

			readyButton.SetCountdownText ("1");
			yield return new WaitForSeconds (0.75f);

			// The count is checked again because the player count can change during the waits.
			// Every client shows the go text, but only the master starts the game.
			if (readyPlayers.Count == GameController.Instance.GetPlayerCount ()) {
				readyButton.SetCountdownText (LocalisationManager.GetLocalisedString ("game_countdown_go"));
				if (PhotonNetwork.isMasterClient) {
					StartGame ();
				}
			} else {
				readyButton.SetCountdownText (string.Empty);
			}
		}

		private void StartGame() {
			if (startedGame) {
				return;
			}

			startedGame = true;
			// Sent to all clients, the master included, so every screen wipes.
			photonView.RPC ("RpcHideScreen", PhotonTargets.All);

			StartCoroutine(StartGameCoroutine());
		}

		private IEnumerator StartGameCoroutine() {
			// Spawning is turned off before the 1.5 s wait that comes before the scene change.
			PlayerSpawner.SetPlayerSpawnerEnabled (false);
			yield return new WaitForSeconds (1.5f);

			TIADPhotonManager.Instance.ChangeToGameScene();
		}

		[PunRPC]
		void RpcHideScreen() {
			MusicController.PlayTheme(MusicController.MusicThemes.None, -1f, false);
			StartCoroutine (ScreenWipe.Instance.HideScreen (GameController.IsLocalMultiplayer ? ScreenWipe.WipeMessageType.LocalMultiplayer : ScreenWipe.WipeMessageType.OnlineMultiplayer));
		}

		public override void OnNetPlayerCreated (GameObject player) {
			if (GameController.IsLocalMultiplayer && GetPlayerCount () == 2) {
				readyButton.Show (ReadyButton.Mode.Lobby);
			}

			UpdateReadyButtonCount ();
		}

		public override void OnNetPlayerDestroyed (GameObject player) {
			readyPlayers.Remove (player);
			playerInfos.RemovePlayer (player);

			// In local multiplayer the countdown is cancelled when GetPlayerCount minus one is at
			// most 1, e.g. 2 reported gives 1, which cancels.
			if (startingCoroutine != null && GameController.IsLocalMultiplayer && GetPlayerCount () - 1 <= 1) {
				StopCoroutine (startingCoroutine);
				startingCoroutine = null;
				readyButton.SetCountdownText (string.Empty);
			}

			if (GameController.IsLocalMultiplayer && GetPlayerCount () <= 1) {
				readyButton.Hide ();
			}

			UpdateReadyButtonCount (); 
		}

		protected override void DoRandomTutorial() {
			StartCoroutine (TutorialScript ());
		}

		IEnumerator TutorialScript() {
			yield return new WaitForSeconds (3f);
			TutorialSystem.Instance.ShowTutorial (GameController.IsLocalMultiplayer ? TutorialSystem.TutorialEnum.LobbyMulti : TutorialSystem.TutorialEnum.Lobby);
		}

		public void SetReadyDisabled(GameObject player, bool disabled) {
			// Sends the PhotonView ID instead of the GameObject, which can't be sent as an RPC
			// parameter.
			photonView.RPC ("RpcSetReadyDisabled", PhotonTargets.All, player.GetComponent<PhotonView> ().viewID, disabled);
		}

		[PunRPC]
		protected void RpcSetReadyDisabled(int playerViewId, bool disabled) {
			PhotonView view = PhotonView.Find (playerViewId);
			// An ID that matches no view is ignored.
			if (view != null) {

				GameObject player = PhotonView.Find (playerViewId).gameObject;
				if (disabled) {
					if (!blockedPlayers.Contains (player)) {
						// The player is unreadied before being blocked, because SetReady returns
						// early for blocked players.
						if (readyPlayers.Contains (player)) {
							// Turn off ready status for this player
							SetReady (player, false);
						}

						blockedPlayers.Add (player);
					}
				} else {
					// Unblocking doesn't restore ready; the next poll re-adds the player if
					// IsReady is still true.
					if (blockedPlayers.Contains (player)) {
						blockedPlayers.Remove (player);
					}
				}
			}
		}
	}
}
