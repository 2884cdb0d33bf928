/*
 * Runs a networked match through a fixed cycle of game states, keeps the match settings and
 * counters in step across clients, and tracks players who join or leave. The master client, or an
 * offline session, loads settings in Start. It leaves WaitingForPlayers once loaded players reach
 * the room count. After that, MoveToNextState picks each next state: it ends the game on the round
 * limit or target score, and it regenerates the level after enough fails. A state change goes
 * through CurrentState, SyncStateChange and OnStateChange, which reset the timer and raise
 * OnStateChanged and IGameStateChangedHandler events. OnPhotonSerializeView streams the same
 * fields to other clients, which apply them through SyncStateChange. Players who join mid-game
 * wait in pendingPlayers as spectators until the next Build.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;

namespace com.lordelix.TIAD {
    [NetworkSettings(channel = 0)]
    public class GameController : Photon.PunBehaviour, IGameStateChangeRequestHandler, INetworkGameEvents, IPunObservable {
        public bool ReplayEnabled = false;
        /// <summary>
        /// These defaults hold only until Start: the master or an offline session replaces them
        /// from the user config (or with -1 in challenge mode), and other clients overwrite them
        /// from the serialized stream.
        /// </summary>
        private      int                targetScore       = 5;
        protected    int                roundLimit        = 15;
        private      int                maximumFails      = 3;
        private      int                buildTime         = 40;
        private      int                characterTime     = 45;
        private bool PlayerDisconnectedThisRound;
        /// <summary>
        /// Replaced from config in Start on the master, and written as a whole array on every
        /// stream send.
        /// </summary>
        public CustomGameSettings.TrapSetting[] TrapsConfiguration = new CustomGameSettings.TrapSetting[100];

        private ChallengeScore challengeScore = new ChallengeScore();

        public bool IsChallengeMode { get { return CurrentChallengeData.IsChallengeMode; } }

        public bool WillShowReplay
        {
            // A replay runs only if it is enabled, nobody is waiting to join, and no player left
            // this round; the disconnect flag is cleared when ReplayGame is chosen as the next
            // state and after pending players are reset.
            get { return ReplayEnabled && pendingPlayers.Count == 0 && !PlayerDisconnectedThisRound; }
        }

        public bool HasPendingPlayers
        {
            get { return pendingPlayers.Count > 0; }
        }

        private bool isLocalMultiplayer;

        private static GameController instance;

        //False if the instance is null or the game is in Editor/Replay mode
        public static bool StatsRecordingEnabled
        {
            // RecordStats and IsEditor are virtual, so a subclass can switch recording off by
            // overriding either one.
            get { return Instance != null && Instance.RecordStats && !Instance.IsReplayState() && !Instance.IsEditor; }
        }

        public static bool IsLocalMultiplayer
        {
            get { return Instance != null && Instance.isLocalMultiplayer; }
        }

        public static bool IsInLevelEditState
        {
            get { return Instance != null && Instance.GetActiveState() == GameState.LevelEditState; }
        }

        public static bool IsInLevelEditor
        {
            get { return Instance != null && Instance.IsEditor; }
        }

        public static GameController Instance
        {
            get
            {
                // Lazy lookup: if nothing is assigned, or the assigned object has been destroyed
                // (Unity objects then compare equal to null), the scene is searched, and the
                // result can be null when no controller exists.
                if (instance == null) {
                    instance = FindObjectOfType<GameController>();
                }

                return instance;
            }
            set { instance = value; }
        }

        public Action<GameState> OnStateChanged = null;
        protected int            playersLoadedCount;

        protected int     failCount;
        protected GameState currentState;
        protected GameState previousState;
        protected float     timer;

        //This amount of time is arbitrary, and may prove necessary to tweak later if we have problems with the game
        //starting before players are ready. Alternatively, if there are any noticeable delays before the game starts
        //for people, then this time may be too long.
        protected float waitForPlayersTimer;

        public int TargetScore
        {
            get { return targetScore; }
        }

        public int RoundLimit
        {
            get { return roundLimit; }
        }

        public int MaximumFails
        {
            get { return maximumFails; }
        }

        public int BuildTimeLimit
        {
            get { return buildTime; }
        }

        public int CharacterTimeLimit
        {
            get { return characterTime; }
        }

        public int FailCount
        {
            get { return failCount; }
        }

        public void IncreaseFailureCount() {
            failCount++;
        }

        public void ResetFailureCount() {
            failCount = 0;
        }

        public bool IsInValidKillTrackingState() {
            return (currentState == GameState.CharacterGame || currentState == GameState.Build);
        }

        public bool IsInGameState() {
            return (currentState == GameState.CharacterGame || currentState == GameState.ReplayGame);
        }

        public bool IsReplayState() {
            return currentState == GameState.ReplayGame;
        }

        public GameState GetActiveState() {
            return currentState;
        }

        protected GameState CurrentState
        {
            get { return currentState; }
            set {
                // Assigning the state that is already current raises no events at all.
                if (currentState != value) {
                    SyncStateChange(value);
                }
            }
        }

        private void SyncStateChange(GameState newState) {
            currentState = newState;

            // Stream reads call this method on every packet, usually with an unchanged state, so
            // comparing with previousState limits OnStateChange to real transitions.
            if (previousState != currentState) {
                OnStateChange(currentState, previousState);
            }

            previousState = currentState;
        }

        public Action<int> OnRoundNumberChanged = null;
        private int        roundNumber;
        private int        roundsOnLevel;
        private long       gameStartTime;

        public int RoundNumber
        {
            get { return roundNumber; }
            set {
                // The stream sets this value on every packet, so the callback fires only when the
                // number actually changes.
                if (value != roundNumber) {
                    roundNumber = value;
                    if (OnRoundNumberChanged != null) {
                        OnRoundNumberChanged(roundNumber);
                    }
                }
            }
        }

        public int RoundsRemaining
        {
            get {
                // A limit of 0 or less means there is no round limit (challenge mode sets -1), and
                // 999 stands in for an unlimited count. For example, roundLimit 15 with
                // roundNumber 12 gives 3.
                if (roundLimit > 0) {
                    return roundLimit - roundNumber;
                }
                return 999;
            }
        }

        public int RoundsOnLevel
        {
            get { return roundsOnLevel; }
        }

        #region Player management

        private List<GameObject> pendingPlayers = new List<GameObject>();

        #endregion

        /// <summary>
        /// The order of these values matters, because MoveToNextState advances by adding 1 to the
        /// int value: Build, Countdown, CharacterGame, ReplayGame, then LevelEditState, which
        /// starts the end-of-round logic. Reordering them changes the cycle.
        /// </summary>
        public enum GameState {
            WaitingForPlayers,
            LevelGeneration,
            Build,
            Countdown,
            CharacterGame,
            ReplayGame,
            LevelEditState,
            EndGameState,
            ChallengeModeEnd
        }

        /// <summary>
        /// These base defaults can be overridden by subclasses such as editor or lobby controllers.
        /// </summary>
        public virtual bool IsEditor => false;
        public virtual bool DefaultInputState => false;
        public virtual bool AutospawnPlayers => false;
        public virtual bool AllowSpectating => true;
        public virtual float WaitingForPlayersDelay => 0.8f;
        public virtual bool RecordStats => true;

        /// <summary>
        /// The writer and the reader must use the same twelve values in the same order with the
        /// same types, or every later ReceiveNext cast fails or gets the wrong field.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
            if (stream.isWriting) {
                stream.SendNext(ReplayEnabled);
                stream.SendNext(playersLoadedCount);
                stream.SendNext(targetScore);
                stream.SendNext(roundLimit);
                stream.SendNext(maximumFails);
                stream.SendNext(failCount);
                stream.SendNext(currentState);
                stream.SendNext(roundNumber);
                stream.SendNext(characterTime);
                stream.SendNext(buildTime);
                stream.SendNext(TrapsConfiguration);
                stream.SendNext(gameStartTime);
            } else {
                ReplayEnabled = (bool)stream.ReceiveNext();
                playersLoadedCount = (int)stream.ReceiveNext();
                targetScore = (int)stream.ReceiveNext();
                roundLimit = (int)stream.ReceiveNext();
                maximumFails = (int)stream.ReceiveNext();
                failCount = (int)stream.ReceiveNext();
                // The state goes through SyncStateChange rather than CurrentState, so a received
                // change fires the same local events as on the sender.
                SyncStateChange((GameState)stream.ReceiveNext());
                RoundNumber = (int)stream.ReceiveNext();
                characterTime = (int)stream.ReceiveNext();
                buildTime = (int)stream.ReceiveNext();
                TrapsConfiguration = (CustomGameSettings.TrapSetting[])stream.ReceiveNext();
                gameStartTime = (long)stream.ReceiveNext();
            }
        }

        /// <summary>
        /// Each call adds to the count that Update compares with the room's player list before the
        /// match leaves WaitingForPlayers.
        /// </summary>
        public void OnPlayerLoaded() {
            playersLoadedCount++;
        }

        protected virtual void Awake() {
            // Keeps one controller: a second one destroys its own GameObject and leaves the
            // registered instance in place.
            if (Instance != null && Instance != this) {
                Destroy(gameObject);
                return;
            } else {
                Instance = this;
                return;
            }
        }

        protected virtual void Start() {

            StartCoroutine(ShowScreen());

            // Whole seconds since the Unix epoch; this value is streamed to clients and shown as
            // the game start time.
            gameStartTime = GetUnixTime();

            try {
                // Only the master, or an offline session, reads the config; other clients receive
                // these values through OnPhotonSerializeView.
                if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode) {
                    isLocalMultiplayer = Config.User.Server.LocalPlay;

                    if (IsChallengeMode) {
                        // Challenge mode sets every limit to -1: RoundsRemaining then reports 999,
                        // and MoveToNextState skips its limit and fail checks when IsChallengeMode
                        // is true.
                        maximumFails = -1;
                        targetScore = -1;
                        characterTime = -1;
                        buildTime = -1;
                        roundLimit = -1;
                    } else {
                        maximumFails = Config.User.Game.FailureLimit;
                        targetScore = Config.User.Game.ScoreLimit;
                        characterTime = Config.User.Game.CharacterTime;
                        buildTime = Config.User.Game.BuildTime;
                        roundLimit = Config.User.Game.RoundLimit;
                    }

                    ReplayEnabled = true;
                    TrapsConfiguration = Config.User.Game.TrapsConfiguration;
                }
            } catch (System.IO.IOException e) {
                UnityEngine.Debug.LogError("Error in GameController config Game Start");
                UnityEngine.Debug.LogError(e.ToString());
            }

            // If the state has already moved off WaitingForPlayers by this point, listeners
            // receive that state's enter events now, with WaitingForPlayers as the state they
            // left.
            if (currentState != GameState.WaitingForPlayers) {
                OnStateChange(currentState, GameState.WaitingForPlayers);
            }

            // Local multiplayer replaces the main camera's GameCamera component with
            // LocalPlayCamera; the level editor keeps its own camera.
            if(IsLocalMultiplayer && !IsEditor) {
                GameObject rig = Camera.main.gameObject;

                if (rig != null) {
                    Destroy(rig.GetComponent<GameCamera>());
                    rig.AddComponent<LocalPlayCamera>();
                }
            }

            if (RecordStats) {
                // The per-game stats are cleared before this game is counted as played.
                statistics.Statistics.ResetGameStats();
                statistics.Statistics.GameStats.TotalGames.GamesPlayed++;
            }

            UpdateDiscordDetails();

            StartCoroutine(DelayedPlayerCountReset());
        }

        IEnumerator DelayedPlayerCountReset() {
            // In some cases, there may be pending player spawn messages that haven't been actioned, so we must ensure
            // their count is included by resetting a bit later on.
            yield return new WaitForSeconds(2.5f);
            ForceResetPlayerCount();
        }

        /// <summary>
        /// Reveals the screen after one second, plus two more seconds when the controller starts
        /// straight into a replay.
        /// </summary>
        IEnumerator ShowScreen() {
            yield return new WaitForSeconds(1);

            if (currentState != GameState.ReplayGame) {
                yield return ScreenWipe.Instance.ShowScreen();
            } else {
                yield return new WaitForSeconds(2);
                yield return ScreenWipe.Instance.ShowScreen();
            }
        }

        protected void OnDestroy(){
            // Only the registered instance clears the static reference and saves stats, so a
            // duplicate destroyed in Awake leaves both alone.
            if (Instance == this) {
                instance = null;
                statistics.Statistics.SaveStatsData();
            }
        }

        protected void OnClientDisconnected() {
            ForceResetPlayerCount();
        }

        protected virtual void Update() {
            // OnStateChange resets this timer to 0, so it measures the time spent in the current
            // state.
            timer += Time.deltaTime;

            if (currentState == GameState.WaitingForPlayers) {
                if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode) {
                    // For example, with four players in the room, the game starts only once four
                    // have called OnPlayerLoaded and the timer passes WaitingForPlayersDelay (0.8
                    // s by default); offline play needs only the delay.
                    if (playersLoadedCount >= PhotonNetwork.playerList.Length || PhotonNetwork.offlineMode) {
                        waitForPlayersTimer += Time.deltaTime;
                        if (timer > WaitingForPlayersDelay) {
                            // The player count is refreshed just before the first real state, so
                            // later lookups see every spawned player.
                            ForceResetPlayerCount();
                            CurrentState = StartingState();
                        }
                    }
                }
            }
        }

        protected virtual GameState StartingState() {
            return GameState.LevelGeneration;
        }

        private void OnStateChange(GameState newState, GameState oldState) {
            // The timer is reset first, so handlers that read it see the new state at zero.
            timer = 0;

            if (OnStateChanged != null) {
                OnStateChanged.Invoke(newState);
            }

            if(newState == GameState.Build || newState == GameState.CharacterGame) {
                UpdateDiscordDetails();
            }
			
			// Handlers on this GameObject get OnStateLeft for the old state before OnStateEntered
			// for the new one.
			ExecuteEvents.Execute<IGameStateChangedHandler>(gameObject, null, (x, y) => x.OnStateLeft(oldState));
			ExecuteEvents.Execute<IGameStateChangedHandler>(gameObject, null, (x, y) => x.OnStateEntered(newState));
		}

        public virtual void EnterState(GameState newState) {
            CurrentState = newState;

            // The challenge score is initialised again every time Build is entered in challenge
            // mode.
            if (IsChallengeMode && newState == GameState.Build)
            {
                challengeScore.Initialise();
            }
        }

        [PunRPC]
        private void RpcResetPendingPlayer(int viewID)
        {
            PhotonView photonView = PhotonView.Find(viewID);

            GameObject player = photonView.gameObject;
            // Restoring the Player tag puts the object back into tag-based player lookups such as
            // PlayerHelper.GetPlayers, which late joiners were removed from.
            player.tag = Tags.Player;
            ExecuteEvents.Execute<ICharacterForceSpectatorMode>(player, null, (x, y) => x.DisableForcedSpectatorMode());
            
            WaitingNextRoundOverlay.SetShowing(false);
        }

        [PunRPC]
        private void RpcPerformStatSave()
        {
            if(SteamLobby.Instance != null && SteamLobby.Instance.IsInLobby())
            {
                // number of friends playing achievement
                int friendCount = SteamLobby.Instance.GetLobbyFriendCount();
                // The friends achievement needs at least three friends in the current lobby, and
                // the local one needs four or more players.
                if (friendCount >= 3)
                {
                    statistics.SteamStats.Instance.UnlockAchievement(statistics.SteamStats.AchievementType.PLAY_WITH_FRIENDS);
                }
            }

            if(isLocalMultiplayer && PlayerHelper.GetPlayers().Length >= 4)
            {
                statistics.SteamStats.Instance.UnlockAchievement(statistics.SteamStats.AchievementType.PLAY_WITH_4_LOCAL_MULTIPLAYER);
            }

            statistics.Statistics.SaveStatsData();
        }

        //Moves the state to the next step without changing the built-in cycle
        public virtual void MoveToNextState() {
            // By default the next state is the enum successor: for example CharacterGame (4)
            // becomes ReplayGame (5), and ReplayGame becomes LevelEditState (6).
            int nextState = (int)currentState + 1;

            // In challenge mode a finished character round skips the replay: the first player who
            // scored last round ends the challenge, and their time from CharacterGameState is
            // recorded.
            if(instance.IsChallengeMode && currentState == GameState.CharacterGame) {
                nextState = (int)GameState.LevelEditState;
                // end game if the player won this round 

                foreach(GameObject player in PlayerHelper.GetPlayers()) {
                    PlayerScore playerScore = player.GetComponent<PlayerScore>();
                    if (playerScore.ScoreLastRound)
                    {
                        nextState = (int)GameState.ChallengeModeEnd;
                        challengeScore.OnRoundEndedSuccesfully(player, GetComponent<CharacterGameState>().GetTime());
                        break;
                    }
                }
            }

            bool endGame = false;

            //Once the round's cycle is over, we should update round totals...
            if (nextState >= (int)GameState.LevelEditState && nextState != (int)GameState.ChallengeModeEnd)
            {
                photonView.RPC("RpcPerformStatSave", PhotonTargets.All);

                if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode) {
                    // Only the master or an offline session increments the round; clients get the
                    // new number through the stream.
                    RoundNumber++;

                    if (!IsChallengeMode)
                    {
                        // The check runs after the increment. For example, with roundLimit 15,
                        // finishing round 15 makes roundNumber 15, RoundsRemaining 0, and the game
                        // ends.
                        if (RoundsRemaining <= 0)
                        {
                            endGame = true;
                        }

                        if (endGame == false)
                        {
                            //If any player's score is equal or greater than target score...
                            foreach (var player in PlayerHelper.GetPlayers())
                            {
                                int playerScore = player.GetComponent<PlayerScore>().Score;
                                if (playerScore >= this.TargetScore)
                                {
                                    endGame = true;
                                    break;
                                }
                            }
                        }

                        if (endGame)
                        {
                            nextState = (int)GameState.EndGameState;
                        }
                    }
                }

                // endGame can only become true on the master or offline, so on other clients this
                // branch runs every time.
                if (endGame == false)
                {
                    // The level is regenerated when fails reach the limit and enough rounds remain
                    // for another full set of fails. For example, MaximumFails 3, failCount 3 and
                    // RoundsRemaining 5 lead to LevelGeneration, while RoundsRemaining 2 leads to
                    // another Build on the same level.
                    if (failCount >= MaximumFails && RoundsRemaining >= MaximumFails && !IsChallengeMode)
                    {
                        roundsOnLevel = 0;
                        nextState = (int)GameState.LevelGeneration;
                        photonView.RPC("RpcIncreaseFailCountStat", PhotonTargets.All);
                    }
                    else
                    {
                        roundsOnLevel++;
                        nextState = (int)GameState.Build;
                    }
                }
            }

            if (nextState == (int)GameState.ReplayGame)
            {
                // reset disconnect
                PlayerDisconnectedThisRound = false;
            }

            // When late joiners are waiting, Build is entered by the coroutine after they are
            // restored. Otherwise Enum.IsDefined drops any int that matches no GameState and
            // leaves the current state unchanged.
            if (nextState == (int)GameState.Build && pendingPlayers.Count > 0) {
                StartCoroutine(DelayedPendingPlayerReset());
            } else if (Enum.IsDefined(typeof(GameState), nextState)) {
                var newState = (GameState)nextState;
                EnterState(newState);
            }
        }

        /// <summary>
        /// Waits briefly, re-enables each pending player on every client, and clears the list and
        /// the disconnect flag. One second later it enters Build and has every client reveal the
        /// screen.
        /// </summary>
        IEnumerator DelayedPendingPlayerReset() {
            yield return new WaitForSeconds(0.25f);            

            foreach (GameObject player in pendingPlayers) {

                // Players destroyed while they were pending are skipped.
                if (player != null) {
                    photonView.RPC("RpcResetPendingPlayer", PhotonTargets.All, player.GetComponent<PhotonView>().viewID);
                }
            }

            pendingPlayers.Clear();
            PlayerDisconnectedThisRound = false;

            ForceResetPlayerCount();

            yield return new WaitForSeconds(1);
            EnterState(GameState.Build);
            photonView.RPC("RpcShowScreenGameControllerPending", PhotonTargets.All);
        }

        [PunRPC]
        private void RpcShowScreenGameControllerPending() {
            StartCoroutine(ScreenWipe.Instance.ShowScreen());
        }

        #region Player management

        /// <summary>
        /// Cache player count. This will be reset only when a player is
        /// created or destroyed.
        /// </summary>
        int playerCount = -1;

        public int GetPlayerCount() {
            // A count of 0 is not cached, so while no players exist, every call searches again.
            if (playerCount <= 0) {
                playerCount = PlayerHelper.GetPlayers().Length;
            }

            return playerCount;
        }

        public void ForceResetPlayerCount() {
            playerCount = -1;

            // The PlayerHelper cache is also cleared, so the next GetPlayers call rebuilds and
            // re-sorts its array.
            PlayerHelper.ClearCache();
        }

        public static bool IsSpectating() {
            // A client counts as spectating when it has no local NetPlayer.
            return NetPlayer.GetLocalNetPlayer() == null;
        }

        #endregion





        public void OnGamePlayerConnected() {
            ForceResetPlayerCount();
        }

        public void OnGamePlayerDisconnected(GameObject player) {
            ForceResetPlayerCount();
            PlayerDisconnectedThisRound = true;
        }

        public void OnNetPlayerCreated(GameObject player) {
            // NPCs are ignored. Only the master sends the join message, and anyone who arrives
            // after WaitingForPlayers is put on hold through the late-join catch-up.
            if (Tags.IsNPC(player)) {
                return;
            }

            ForceResetPlayerCount();


            if (PhotonNetwork.isMasterClient) {
                StartCoroutine(ShowJoinMessage(player));
            }


            if (currentState != GameState.WaitingForPlayers) {
                DoLateGamePlayerJoinCatchup(player);
            }

            UpdateDiscordDetails();
        }

        protected virtual void DoLateGamePlayerJoinCatchup(GameObject player) {
            // This function is called on the server AND the client.

            //We need to force this to the previous state, otherwise OnStateChange will not be called.
            previousState = currentState;

            // late comer so sync state stuffs

            // The NPC will register the player as pending
            pendingPlayers.Add(player);

            // Removing the Player tag takes the late joiner out of PlayerHelper.GetPlayers, and so
            // out of score, round and spawn handling, until RpcResetPendingPlayer tags it again.
            player.tag = "Untagged";

            // Set spectator mode so the current game can be watched without messing up the round.
            ExecuteEvents.Execute<ICharacterForceSpectatorMode>(player, null, (x, y) => x.ForceSpectatorMode(false));

            // Disable movement input until next round starts
            ExecuteEvents.Execute<ICharacterEnableInputHandler>(player, null, (x, y) => x.EnableInput(false));

            // don't show this steps to the server because the server will follow the camera
            CharacterMovement movement = player.GetComponent<CharacterMovement>();

            // Only the player with game authority gets the late-game camera setup and the waiting
            // overlay.
            if (movement.HasGameAuthority()) {
                ExecuteEvents.Execute<ICameraAttachHandler>(Camera.main.gameObject, null, (x, y) => x.LateGameCameraSetup());

                WaitingNextRoundOverlay.SetShowing(true);
            }
        }

        IEnumerator ShowJoinMessage(GameObject player) {
            // No join message is sent in local multiplayer.
            if (!IsLocalMultiplayer) {
                yield return new WaitForSeconds(0.1f);

                if (player != null) {
                    // Polls every half second until the player has a name and the Player tag. A
                    // late joiner is untagged until the next Build, so its message waits until
                    // then, and the loop stops if the object is destroyed.
                    while (string.IsNullOrEmpty(player.name) || !player.CompareTag(Tags.Player)) {
                        yield return new WaitForSeconds(0.5f);
                        if (player == null) {
                            break;
                        }
                    }

                    // No message is sent if the game is back in WaitingForPlayers by then.
                    if (player != null && currentState != GameState.WaitingForPlayers) {
                        photonView.RPC("RpcPlayerJoinedMessage", PhotonTargets.All, player.name);
                    }
                }
            }
        }

        public void OnNetPlayerDestroyed(GameObject player) {
            // This is called when a player object is destroyed, i.e. when it is deactivated or when the scene is changed.
            ForceResetPlayerCount();

            // added for host disconnect
            if (PhotonNetwork.isMasterClient) {
                PlayerDisconnectedThisRound = true;

                if (!IsLocalMultiplayer) {
                    // The leave message is sent only while the screen is visible and the object is
                    // still tagged as a player, so a pending late joiner who leaves produces no
                    // message.
                    if (ScreenWipe.Instance.ScreenIsVisible && player.gameObject.CompareTag(Tags.Player)) {
                        photonView.RPC("RpcPlayerLeftMessage", PhotonTargets.All, player.name);
                    }
                }
            }

            UpdateDiscordDetails();
        }

        public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) {
            base.OnPhotonPlayerDisconnected(otherPlayer);

            if (PhotonNetwork.isMasterClient) {
                foreach (GameObject player in GameObject.FindGameObjectsWithTag(Tags.Player)) {
                    if (player != null) {
                        PhotonView ownedBy = player.GetComponent<PhotonView>();

                        // The master destroys every tagged player owned by the departed client,
                        // and also any tagged player whose view has no owner.
                        if (ownedBy.owner == otherPlayer || ownedBy.owner == null) {
                            PhotonNetwork.Destroy(player);
                        }
                    }
                }
            }
        }

        [PunRPC]
        public void RpcPlayerJoinedMessage(string playerName) {
            // The localised template holds a <playername> placeholder, which is replaced with the
            // joining player's name.
            string text = LocalisationManager.GetLocalisedString("system_message_player_joined")
                .Replace("<playername>", playerName);
            UI.ChatSystem.ShowSystemMessage(text);
        }

        [PunRPC]
        public void RpcPlayerLeftMessage(string playerName) {
            string text = LocalisationManager.GetLocalisedString("system_message_player_left")
                .Replace("<playername>", playerName);
            UI.ChatSystem.ShowSystemMessage(text);
        }

        [PunRPC]
        private void RpcIncreaseFailCountStat()
        {
            statistics.Statistics.GameStats.Misc.TotalLevelsFailed++;
        }

        [PunRPC]
        private void RpcHideScreenGameController(ScreenWipe.WipeMessageType message)
        {
            StartCoroutine(ScreenWipe.Instance.HideScreen(message));
        }

        public IEnumerator ReturnToLobby() {
            // On any other client this coroutine does nothing.
            if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode) {
                PlayerSpawner.SetPlayerSpawnerEnabled(false);

                photonView.RPC("RpcHideScreenGameController", PhotonTargets.All, ScreenWipe.WipeMessageType.Loading);
                // The one-second wait gives the Loading wipe time to cover the screen before the
                // lobby is loaded.
                yield return new WaitForSeconds(1);
                TIADPhotonManager.Instance.ReturnToLobby();
            }
        }

        [PunRPC]
        protected void RpcSyncTimer(float timer, GameState state)
        {
            // Hands a timer value and its state to the IGameStateChangedHandler components on this
            // object.
            ExecuteEvents.Execute<IGameStateChangedHandler>(gameObject, null, (x, y) => x.OnSyncTimer(timer, state) );
        }

        public ChallengeScorePanel.ChallengeResultsData GetChallengeResults()
        {
            return challengeScore.GetChallengeResults();
        }

        public long GetUnixTime()
        {
            // used so Discord shows the correct start time of the game
            long unixTimestamp = (long)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
            return unixTimestamp;
        }

        public void UpdateDiscordDetails()
        {
            DiscordController.CurrentPlayState playState = DiscordController.CurrentPlayState.OnlineInGame;
            // The play state is chosen in priority order: local multiplayer, then challenge mode,
            // then the lobby controller, with online in-game as the fallback.
            if (IsLocalMultiplayer) {
                playState = DiscordController.CurrentPlayState.LocalMultiplayer;
            }
            else if (IsChallengeMode){
                playState = DiscordController.CurrentPlayState.Challenge;
            }
            else if(this is LobbyGameController) {
                playState = DiscordController.CurrentPlayState.OnlineLobby;
            }

            DiscordController.GameState newState = new DiscordController.GameState()
            {
                playState = playState,
                isPublicGame = SteamLobby.Instance.IsInLobby() ? SteamLobby.Instance.IsInPublicLobby() : false,
                roundNumber = roundNumber + 1,
                roundCount = roundLimit,
                playerCount = GetPlayerCount(),
                maxPlayerCount = SteamLobby.Instance.GetPlayerCount(),
                gameStartTime = gameStartTime,
                steamLobbyID = SteamLobby.Instance.IsInLobby() ? SteamLobby.Instance.GetLobbyID().ToString() : String.Empty
            };

            // Skipped when no Discord controller exists.
            if(DiscordController.Instance != null)
                DiscordController.Instance.UpdateGameState(ref newState);
        }
    }
}
