/*
 * Runs the build phase of a round, in which each player is given traps and places them before play
 * resumes. On entry it resets trap placement, sets up the UI, free camera and invincibility, and
 * on the master client or offline gives each player a trap list chosen by mode: challenge level
 * traps, editor settings, or a weighted random draw plus bonus traps and coins. While active,
 * Update drives the trap-placing controllers each frame and, on master or offline, asks for the
 * next state once no player is still trapping. ExitState reverses the entry setup.
 */
using com.lordelix.TIAD.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD {
    /// <summary>
    /// Receives build-phase input through the two handler interfaces. Most public handlers return
    /// at once unless ActiveState is set, so events that arrive outside this phase are ignored.
    /// </summary>
    public class BuildGameState
        : BaseGameState, IBuildGameStateEventsHandler, IBoundariesEventsHandler {
        /// <summary>
        /// Only one of these two panels is kept. EnterState destroys the panel that does not match
        /// the current multiplayer mode.
        /// </summary>
        [SerializeField] private GameObject            localMultiplayerPanel;
        [SerializeField] private GameObject            onlineMultiplayerPanel;
        [SerializeField] protected HidingPanel         playersPanel;
        [SerializeField] private   ReadyButton         readyButton;
        [SerializeField] private   ResetTrapsButton    resetTrapsButton;
        [SerializeField] private   PlayerPanel         playerInfos;
        /// <summary>
        /// Indexed in the same order as PlayerHelper.GetPlayers, so the n-th player is paired with
        /// the n-th entry. The array needs at least as many entries as there are local players, or
        /// indexing past its end throws.
        /// </summary>
        [SerializeField] private   PlayerTrapPlacing[] localMultiplayerTrapPlacings;
        /// <summary>
        /// Used for the single local player whenever the game is not local multiplayer. Every
        /// routing method falls back to this one controller.
        /// </summary>
        [SerializeField] private   PlayerTrapPlacing   onlineTrapPlacing;

        /// <summary>
        /// Set through SetLevelBoundaries and passed to GameScripts.RestartGame when the master
        /// client or an offline game enters this state.
        /// </summary>
        private LevelGeneration.LevelBoundaries boundaries;

        protected override GameController.GameState StateType {
            get {
                return GameController.GameState.Build;
            }
        }

        /// <summary>
        /// Returns -1 in the editor or in challenge mode. Otherwise it returns the BuildTimeLimit
        /// configured on GameController.
        /// </summary>
        protected override float TimeLimit {
            get {
                return GameController.Instance.IsEditor ||
                       GameController.Instance.IsChallengeMode ? -1
                                                               : GameController.Instance
                                                                               .BuildTimeLimit;
            }
        }

        /// <summary>
        /// Deactivates, rather than destroys, every object tagged as a projectile, so shots left
        /// from the previous phase disappear during building.
        /// </summary>
        private void ClearProjectiles() {
            var projectiles = GameObject.FindGameObjectsWithTag(Tags.Projectile);
            foreach (var projectile in projectiles) {
                projectile.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Clears the PlayerHelper cache before reading the players, so the panel is rebuilt from
        /// the current player set. Nothing happens when no panel is assigned.
        /// </summary>
        private void RepopulatePlayerInfoPanel() {
            if (playerInfos != null) {
                playerInfos.ClearAllPlayers();
                PlayerHelper.ClearCache();
                foreach (var player in PlayerHelper.GetPlayers()) {
                    playerInfos.AddPlayer(player);
                }
            }
        }

        /// <summary>
        /// The setup order matters. Player count and trap placement are reset first. Trap lists are
        /// cleared or filled only after the placing controllers are attached, and the auto-skip
        /// coroutine starts last, after all other setup has run.
        /// </summary>
        protected override void EnterState() {
            base.EnterState();

            GameController.Instance.ForceResetPlayerCount();

            TrapPlacementModel.ForceReset();

            // A challenge level with no traps to place is skipped. No tutorial, music, ready
            // button or trap-placing controllers are set up, and DelayedAutoSkip advances the
            // state after half a second.
            var autoSkip = false;
            if (GameController.Instance != null && GameController.Instance.IsChallengeMode) {
                if (CurrentChallengeData.LevelTraps.Count == 0) {
                    autoSkip = true;
                }
            }

            StartCoroutine(ScreenWipe.Instance.ShowScreen());

            // The null-style checks on the panels mean that later entries into this state, after a
            // panel has already been destroyed, do nothing here.
            if (GameController.IsLocalMultiplayer && onlineMultiplayerPanel) {
                Destroy(onlineMultiplayerPanel);
            } else if (!GameController.IsLocalMultiplayer && localMultiplayerPanel) {
                Destroy(localMultiplayerPanel);
            }

            if (!autoSkip) {
                DoRandomTutorial();
            }
            TouchDirectionalInput.SetEnabled(false);

            if (!autoSkip) {
                MusicController.PlayTheme(MusicController.MusicThemes.Building);
            }
            ReplaySystem.Instance.CurrentState = ReplaySystem.State.Recording;
            TimeSystem.Instance.TimeScalar     = 0;

            // Only the master client, or an offline game, restarts the game scripts, using the
            // boundaries stored earlier.
            if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode) {
                GameScripts.RestartGame(boundaries);
            }
            ClearProjectiles();

            // Refills the player panel right away. DelayedReadyButtonShow refills it again after
            // its delay.
            RepopulatePlayerInfoPanel();

            if (GameController.IsSpectating()) {
                SpectatorPanel.ShowWaitingText();
            }

            if (!autoSkip) {
                StartCoroutine(DelayedReadyButtonShow());
            }

            // Enables free camera mode, makes every player invincible and shows death markers for
            // the build phase. ExitState sends the same three events with false.
            ExecuteEvents.Execute<ICameraAttachHandler>(Camera.main.gameObject, null,
                                                        (x, y) => x.SetFreeMode(true));
            foreach (var player in PlayerHelper.GetPlayers()) {
                ExecuteEvents.Execute<ICharacterStateHandler>(player, null,
                                                              (x, y) => x.OnSetInvincible(true));
                ExecuteEvents.Execute<ICharacterShowDeathMarkers>(
                    player, null, (x, y) => x.ShowDeathMarkers(true));
            }

            var players = PlayerHelper.GetPlayers();
            // In challenge mode, every client empties each player's trap list. The master or
            // offline branch below then refills the lists from the level data.
            if (GameController.Instance.IsChallengeMode) {
                foreach (var player in players) {
                    var trapPlacing = player.GetComponent<NetTrapPlacement>();
                    trapPlacing.ClearTraps();
                }
            }
            if (!autoSkip) {
                // The counter i pairs players with local controllers in the order GetPlayers
                // returns them. Each paired controller is attached before its EnterState is
                // called.
                if (GameController.IsLocalMultiplayer) {
                    var i = 0;
                    foreach (var player in players) {
                        localMultiplayerTrapPlacings[i].AttachPlayer(
                            player.GetComponent<NetPlayer>());
                        localMultiplayerTrapPlacings[i].EnterState();
                        i++;
                    }
                } else {
                    onlineTrapPlacing.AttachPlayer(NetPlayer.GetLocalNetPlayer());
                    onlineTrapPlacing.EnterState();
                }
            }

            // Trap lists are handed out only on the master client or offline. Three branches are
            // used: challenge mode, the editor, and a normal round.
            if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode) {
                var traps = GetTrapsPerPlayer();
                foreach (var player in players) {
                    var trapPlacing = player.GetComponent<NetTrapPlacement>();
                    if (GameController.Instance.IsChallengeMode) {
                        // Starts from the level's trap list and removes one entry for each
                        // user-placed trap already in the scene. List.Remove drops only the first
                        // match, so level traps [A, A, B] with one placed A leave [A, B].
                        var availableTraps =
                            new System.Collections.Generic.List<TrapDefines.TrapType>(
                                CurrentChallengeData.LevelTraps);
                        var userPlacedTraps = FindObjectsOfType<UserPlacedTrap>();
                        foreach (var userPlacedTrap in userPlacedTraps) {
                            availableTraps.Remove(userPlacedTrap.Type);
                        }
                        trapPlacing.AddTraps(availableTraps);
                    } else if (GameController.Instance.IsEditor) {
                        trapPlacing.ClearTraps();
                        if (EditorMetaData.CurrentLevelType ==
                                LevelXML.LevelType.Challenge &&
                            EditorMetaData.PlayerTrapTypes.Count > 0) {
                            trapPlacing.AddTraps(EditorMetaData.PlayerTrapTypes);
                        } else {
                            var availableTraps =
                                new System.Collections.Generic.List<TrapDefines.TrapType>();
                            var enumValues =
                                System.Enum.GetValues(typeof(TrapDefines.TrapType));
                            foreach (TrapDefines.TrapType trapType in enumValues) {
                                var trapData = TrapDefines.GetTrapData(trapType);
                                if (TrapDefines.NonUserTraps.Contains(trapType)) {
                                    continue;
                                }
                                if (trapData.Enabled) {
                                    availableTraps.Add(trapType);
                                }
                            }
                            trapPlacing.AddTraps(availableTraps);
                        }
                    } else {
                        // A normal round draws super traps first, one per bonus trap. It then
                        // draws normal traps, with the bonus count passed as the offset so the
                        // bonus traps count toward the cap. Bonus traps are reset afterward, so
                        // each bonus is used for only one build phase.
                        var bonusTraps = player.GetComponent<BonusTraps>();
                        var chosenTraps =
                            GetTrapsForPlayer(player, bonusTraps.Count, true);
                        var normalTraps =
                            GetTrapsForPlayer(player, traps, false, chosenTraps.Count);
                        var allTraps =
                            new System.Collections.Generic.List<TrapDefines.TrapType>();
                        allTraps.AddRange(chosenTraps);
                        allTraps.AddRange(normalTraps);
                        trapPlacing.AddTraps(allTraps);
                        // The super-trap tutorial is shown only for the player with game
                        // authority, and only when that player received at least one bonus trap.
                        if (trapPlacing.HasGameAuthority() && chosenTraps.Count > 0) {
                            RandomSuperTrapTutorial();
                        }
                        bonusTraps.Reset();
                    }
                }
            }

            readyButton.SetNewFill(0, true);

            // In challenge mode, coin traps already in the scene are destroyed. Each coin
            // TrapInstantiator is then set to spawn instantly and forced to create its coin again.
            if (GameController.Instance.IsChallengeMode) {
                var baseTraps = (BaseTrap[])FindObjectsOfType(typeof(BaseTrap));
                foreach (var baseTrap in baseTraps) {
                    if (baseTrap.TrapType == TrapDefines.TrapType.Coin) {
                        Destroy(baseTrap.gameObject);
                    }
                }

                var trapInstantiators =
                    (TrapInstantiator[])FindObjectsOfType(typeof(TrapInstantiator));
                foreach (var trapInstantiator in trapInstantiators) {
                    if (trapInstantiator.type == TrapDefines.TrapType.Coin) {
                        trapInstantiator.InstantSpawn = true;
                        trapInstantiator.ForceInstantiate();
                    }
                }
            }

            // Started last, so all setup above has already run before the state moves on.
            if (autoSkip) {
                StartCoroutine(DelayedAutoSkip());
            }
        }

        /// <summary>
        /// Waits half a second, then sends MoveToNextState to the state-change handler on this same
        /// GameObject.
        /// </summary>
        private System.Collections.IEnumerator DelayedAutoSkip() {
            yield return new WaitForSeconds(0.5f);
            ExecuteEvents.Execute<IGameStateChangeRequestHandler>(
                gameObject, null, (x, y) => x.MoveToNextState());
        }

        /// <summary>
        /// Picks one of the two super-trap tutorials with equal chance. The integer Random.Range
        /// excludes its upper bound, so the index is 0 or 1.
        /// </summary>
        private void RandomSuperTrapTutorial() {
            var canShowTutorials = new[]
                                       {TutorialSystem.TutorialEnum.GainedSuperTrap,
                                        TutorialSystem.TutorialEnum.SuperTrapDescription};
            var tutorial =
                canShowTutorials[UnityEngine.Random.Range(0, canShowTutorials.Length)];
            TutorialSystem.Instance.ShowTutorial(tutorial);
        }

        /// <summary>
        /// Waits 0.5 seconds in challenge mode and 2 seconds otherwise. ActiveState is checked
        /// after the wait, so if the phase ended during the delay, nothing is shown.
        /// </summary>
        private System.Collections.IEnumerator DelayedReadyButtonShow() {
            if (GameController.Instance.IsChallengeMode) {
                yield return new WaitForSeconds(0.5f);
            } else {
                yield return new WaitForSeconds(2f);
            }
            if (ActiveState) {
                RepopulatePlayerInfoPanel();

                if (playersPanel != null) {
                    // On mobile platforms the players panel is hidden. On other platforms it is
                    // shown.
                    if (Application.isMobilePlatform) {
                        playersPanel.Hide(false);
                    } else {
                        playersPanel.Show();
                    }
                }

                if (!GameController.IsSpectating()) {
                    readyButton.Show(ReadyButton.Mode.Trap);
                }

                // The reset-traps button appears only in challenge mode or for a challenge level
                // in the level editor. ExitState hides it under the same condition.
                if (GameController.Instance.IsChallengeMode ||
                    (GameController.IsInLevelEditor &&
                     EditorMetaData.CurrentLevelType ==
                         LevelXML.LevelType.Challenge)) {
                    resetTrapsButton.Show();
                }
            }
        }

        /// <summary>
        /// With a BaseTrapCount of 3, one or two players get 4 traps each, and three or more
        /// players get 3.
        /// </summary>
        private int GetTrapsPerPlayer() {
            var playerCount = GameController.Instance.GetPlayerCount();
            var count       = Config.User.Game.BaseTrapCount;
            if (playerCount <= 2) {
                count++; // If lower player count, give everyone an additional trap
            }
            return count;
        }

        /// <summary>
        /// Hides the ready button, shuts down the trap-placing controllers, and restores camera and
        /// player state.
        /// </summary>
        protected override void ExitState() {
            base.ExitState();

            readyButton.HideInstantly();
            if (GameController.Instance.IsChallengeMode ||
                (GameController.IsInLevelEditor &&
                 EditorMetaData.CurrentLevelType == LevelXML.LevelType.Challenge)) {
                resetTrapsButton.Hide();
            }

            // In local multiplayer, only controllers that have a player attached are exited.
            // Unused slots are skipped.
            if (GameController.IsLocalMultiplayer) {
                foreach (var localMultiplayerTrapPlacing in localMultiplayerTrapPlacings) {
                    if (localMultiplayerTrapPlacing.HasPlayerAttached()) {
                        localMultiplayerTrapPlacing.ExitState();
                    }
                }
            } else {
                onlineTrapPlacing.ExitState();
            }

            SpectatorPanel.Hide();

            // Calls OnRespawn on the local player's AttachCamera, when both the player and that
            // component exist. This happens before free camera mode is turned off.
            var localPlayer = NetPlayer.GetLocalPlayerGameObject();
            if (localPlayer != null) {
                var attach = localPlayer.GetComponent<AttachCamera>();
                if (attach != null) {
                    attach.OnRespawn();
                }
            }

            ExecuteEvents.Execute<ICameraAttachHandler>(Camera.main.gameObject, null,
                                                        (x, y) => x.SetFreeMode(false));
            foreach (var player in PlayerHelper.GetPlayers()) {
                ExecuteEvents.Execute<ICharacterStateHandler>(player, null,
                                                              (x, y) => x.OnSetInvincible(false));
                ExecuteEvents.Execute<ICharacterShowDeathMarkers>(
                    player, null, (x, y) => x.ShowDeathMarkers(false));
            }
        }

        /// <summary>
        /// Routes the selection to the controller attached to the sending player. In local
        /// multiplayer, selecting a hidden trap also shows a tutorial about hidden trap placement.
        /// </summary>
        public void OnSelectTrap(TrapData trap, NetTrapPlacement player) {
            if (!ActiveState) {
                return;
            }
            if (GameController.IsLocalMultiplayer) {
                if (trap.Hidden) {
                    TutorialSystem.Instance.ShowTutorial(
                        TutorialSystem.TutorialEnum
                            .LocalMultiplayerHiddenTrapPlacement);
                }
                foreach (var localMultiplayerTrapPlacing in localMultiplayerTrapPlacings) {
                    if (localMultiplayerTrapPlacing.IsAttachedToPlayer(player)) {
                        localMultiplayerTrapPlacing.OnSelectTrap(trap);
                    }
                }
            } else {
                onlineTrapPlacing.OnSelectTrap(trap);
            }
        }

        /// <summary>
        /// Routes rotation to the local controller attached to this player, or to the online
        /// controller.
        /// </summary>
        public void OnRotateTrap(bool clockwise, NetTrapPlacement player) {
            if (!ActiveState) {
                return;
            }
            if (GameController.IsLocalMultiplayer) {
                foreach (var localMultiplayerTrapPlacing in localMultiplayerTrapPlacings) {
                    if (localMultiplayerTrapPlacing.IsAttachedToPlayer(player)) {
                        localMultiplayerTrapPlacing.OnRotateTrap(clockwise);
                    }
                }
            } else {
                onlineTrapPlacing.OnRotateTrap(clockwise);
            }
        }

        /// <summary>
        /// Routes placement to the local controller attached to this player, or to the online
        /// controller.
        /// </summary>
        public void OnPlaceTrap(NetTrapPlacement player, Vector3 position, Quaternion rotation) {
            if (!ActiveState) {
                return;
            }
            if (GameController.IsLocalMultiplayer) {
                foreach (var localMultiplayerTrapPlacing in localMultiplayerTrapPlacings) {
                    if (localMultiplayerTrapPlacing.IsAttachedToPlayer(player)) {
                        localMultiplayerTrapPlacing.OnPlaceTrap(position, rotation);
                    }
                }
            } else {
                onlineTrapPlacing.OnPlaceTrap(position, rotation);
            }
        }

        /// <summary>
        /// While active, every frame it lets the attached trap-placing controllers process input.
        /// </summary>
        protected override void Update() {
            base.Update();

            if (ActiveState) {
                if (GameController.IsLocalMultiplayer) {
                    foreach (var localMultiplayerTrapPlacing in localMultiplayerTrapPlacings) {
                        if (localMultiplayerTrapPlacing.HasPlayerAttached()) {
                            localMultiplayerTrapPlacing.PlayerUpdate();
                        }
                    }
                } else {
                    onlineTrapPlacing.PlayerUpdate();
                }

                // On master or offline, the next state is requested once no player reports
                // StillTrapping. The skip cheat requests it regardless of player state.
                if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode) {
                    var allDonePlacing = true;
                    var players        = PlayerHelper.GetPlayers();
                    foreach (var player in players) {
                        var trapPlacement = player.GetComponent<NetTrapPlacement>();
                        if (trapPlacement.StillTrapping()) {
                            allDonePlacing = false;
                        }
                    }

                    if (allDonePlacing || Cheats.IsCheatEnabled(Cheats.Type.SkipBuildPhase)) {
                        ExecuteEvents.Execute<IGameStateChangeRequestHandler>(
                            gameObject, null, (x, y) => x.MoveToNextState());
                    }

                    if (Cheats.IsCheatEnabled(Cheats.Type.GiveAllTraps)) {
                        CheatGivePlayerAllTraps();
                    }

                    if (Cheats.IsCheatEnabled(Cheats.Type.RemoveAllTraps)) {
                        CheatRemovePlayerAllTraps();
                    }
                }
            }
        }

        private void CheatGivePlayerAllTraps() {
        }

        private void CheatRemovePlayerAllTraps() {
        }

        /// <summary>
        /// Toggles the player's ready state, based on IsDonePlacing.
        /// </summary>
        public void OnReadyButtonPressed(NetTrapPlacement player) {
            if (player.IsDonePlacing) {
                DeclareNotDone(player);
            } else {
                DeclareDone(player);
            }
        }

        /// <summary>
        /// Marks the player done, both on the matching controller and on the NetTrapPlacement. The
        /// player with game authority is left out of the check. If any other player is still
        /// trapping, the ready button is told that not everyone is done.
        /// </summary>
        private void DeclareDone(NetTrapPlacement playerTraps) {
            if (GameController.IsLocalMultiplayer) {
                foreach (var localMultiplayerTrapPlacing in localMultiplayerTrapPlacings) {
                    if (localMultiplayerTrapPlacing.IsAttachedToPlayer(playerTraps)) {
                        localMultiplayerTrapPlacing.DeclareDone();
                    }
                }
            } else {
                onlineTrapPlacing.DeclareDone();
            }

            playerTraps.DeclareDone(true);

            var allDone             = true;
            var players             = PlayerHelper.GetPlayers();
            foreach (var player in players) {
                var trapPlacement =
                    player.GetComponent<NetTrapPlacement>();
                if (trapPlacement.HasGameAuthority()) {
                    continue;
                }
                if (trapPlacement.StillTrapping()) {
                    allDone = false;
                    break;
                }
            }

            if (!allDone) {
                readyButton.OnDone(false);
            }

            UpdateReadyButtonCount();
        }

        /// <summary>
        /// Does nothing when the player has no traps left. A player with nothing to place cannot
        /// become not-ready.
        /// </summary>
        private void DeclareNotDone(NetTrapPlacement playerTraps) {
            if (playerTraps.GetTrapCountRemaining() == 0) {
                return;
            }

            if (GameController.IsLocalMultiplayer) {
                foreach (var localMultiplayerTrapPlacing in localMultiplayerTrapPlacings) {
                    if (localMultiplayerTrapPlacing.IsAttachedToPlayer(playerTraps)) {
                        localMultiplayerTrapPlacing.DeclareNotDone();
                    }
                }
            } else {
                onlineTrapPlacing.DeclareNotDone();
            }

            playerTraps.DeclareDone(false);

            UpdateReadyButtonCount();
        }

        /// <summary>
        /// Stores the level boundaries for the next EnterState, which passes them to
        /// GameScripts.RestartGame.
        /// </summary>
        public void SetLevelBoundaries(ref LevelGeneration.LevelBoundaries levelBoundaries) {
            boundaries = levelBoundaries;
        }

        /// <summary>
        /// Ignored for a null placement or outside the build phase. In online play, when the
        /// controller's UpdateTrapList returns true, the ready button is told OnDone(true).
        /// </summary>
        public void UpdateTrapList(System.Collections.Generic.List<TrapDefines.TrapType> traps,
                                   NetTrapPlacement                                      playerTrapPlacement) {
            if (playerTrapPlacement == null) {
                return;
            }
            if (!ActiveState) {
                return;
            }
            if (GameController.IsLocalMultiplayer) {
                foreach (var localMultiplayerTrapPlacing in localMultiplayerTrapPlacings) {
                    if (localMultiplayerTrapPlacing.IsAttachedToPlayer(playerTrapPlacement)) {
                        localMultiplayerTrapPlacing.UpdateTrapList(traps, false);
                    }
                }
            } else {
                if (onlineTrapPlacing.UpdateTrapList(traps, false)) {
                    readyButton.OnDone(true);
                }
            }
        }

        /// <summary>
        /// Draws count traps by weighted random choice. When isBonusTraps is true it draws only
        /// super traps, and otherwise only normal ones. The normal draw then adds coins.
        /// currentTrapCountOffset adds traps already handed out, such as bonus traps, to the
        /// remaining count that the cap is checked against.
        /// </summary>
        private System.Collections.Generic.List<TrapDefines.TrapType>
            GetTrapsForPlayer(GameObject player, int count, bool isBonusTraps,
                              int currentTrapCountOffset = 0) {
            var trapPlacement       = player.GetComponent<NetTrapPlacement>();
            // For example, with 2 traps remaining and an offset of 1, this is 3. With a
            // MaxTrapCount of 5, the normal draw stops after 2 picks, because 3 + 2 reaches 5.
            var maxTrapsForPlayer   = trapPlacement.GetTrapCountRemaining() + currentTrapCountOffset;
            var enumValues          = System.Enum.GetValues(typeof(TrapDefines.TrapType));
            var chosenTraps         = new System.Collections.Generic.List<TrapDefines.TrapType>();
            var normalizedRemaining = maxTrapsForPlayer;

            // Bonus draws ignore the MaxTrapCount cap. Normal draws stop once the starting count
            // plus the traps chosen so far reaches it.
            for (var i = 0; i < count; i++) {
                if (!isBonusTraps
                    && maxTrapsForPlayer + chosenTraps.Count >=
                    Config.Game.BuildState.MaxTrapCount) {
                    break;
                }
                // Sums the current ratings of all eligible types. A type is eligible when it is
                // enabled, not switched off in TrapsConfiguration, matches the super-trap flag,
                // and is not in NonUserTraps. Ratings get chosenTraps, so earlier picks can change
                // later weights.
                var totalRating = 0;
                foreach (TrapDefines.TrapType trap in enumValues) {
                    var trapData = TrapDefines.GetTrapData(trap);
                    if (!trapData.Enabled) {
                        continue;
                    }
                    if (GameController.Instance.TrapsConfiguration[(int)trap] ==
                        CustomGameSettings.TrapSetting.Off) {
                        continue;
                    }
                    if (trapData.SuperTrap != isBonusTraps) {
                        continue;
                    }
                    if (TrapDefines.NonUserTraps.Contains(trap)) {
                        continue;
                    }
                    var rating = trapData.GetCurrentRating(player, chosenTraps);
                    totalRating += rating;
                }
                // When every rating is 0, the draw falls back to equal weights. Each eligible type
                // except Coin counts as 1.
                var useUnratedMode = false;
                if (totalRating == 0) {
                    useUnratedMode = true;
                    var eligibleTrapCount = 0;
                    foreach (TrapDefines.TrapType trap in enumValues) {
                        var trapData = TrapDefines.GetTrapData(trap);
                        if (!trapData.Enabled) {
                            continue;
                        }
                        if (GameController.Instance.TrapsConfiguration[(int)trap] ==
                            CustomGameSettings.TrapSetting.Off) {
                            continue;
                        }
                        if (trapData.SuperTrap != isBonusTraps) {
                            continue;
                        }
                        if (TrapDefines.NonUserTraps.Contains(trap)) {
                            continue;
                        }
                        if (trapData.type == TrapDefines.TrapType.Coin) {
                            continue;
                        }
                        eligibleTrapCount++;
                    }
                    totalRating = eligibleTrapCount;
                }
                // The integer Random.Range gives a value from 0 up to totalRating - 1. If
                // totalRating is still 0, it returns 0, no cumulative count ever exceeds it, and
                // nothing is added in this iteration.
                var randomRating = Random.Range(0, totalRating);
                var currentCount = 0;
                // Walks the types again, adding up weights in the same order. The first type whose
                // running total passes randomRating is chosen. With weights A=3 and B=1, values 0
                // to 2 pick A, and 3 picks B.
                foreach (TrapDefines.TrapType trap in enumValues) {
                    var trapData = TrapDefines.GetTrapData(trap);
                    if (!trapData.Enabled) {
                        continue;
                    }
                    if (GameController.Instance.TrapsConfiguration[(int)trap] ==
                        CustomGameSettings.TrapSetting.Off) {
                        continue;
                    }
                    if (trapData.SuperTrap != isBonusTraps) {
                        continue;
                    }
                    // Types skipped when the total was built add nothing to the running total
                    // here, so they can never be the first to pass randomRating.
                    if (useUnratedMode) {
                        if (trapData.type != TrapDefines.TrapType.Coin &&
                            !TrapDefines.NonUserTraps.Contains(trap)) {
                            currentCount++;
                        }
                    } else if (!TrapDefines.NonUserTraps.Contains(trap)) {
                        currentCount += trapData.GetCurrentRating(player,
                                                                  chosenTraps);
                    }
                    if (currentCount > randomRating) {
                        chosenTraps.Add(trap);
                        break;
                    }
                }
                // Increased once for each iteration of the draw loop. The coin loop below checks
                // this count against MaxTrapCount.
                normalizedRemaining++;
            }
            // Normal draws then add up to CoinsPerTurn coins. Adding stops when coins are switched
            // off, when the count reaches MaxTrapCount, or when the player's coin count reaches
            // MaxCoins. For example, with 1 coin held, a MaxCoins of 2 and 3 coins per turn, only
            // one coin is added.
            if (!isBonusTraps) {
                var coinsInExistance = trapPlacement.GetTrapCount(TrapDefines.TrapType.Coin);
                for (var i = 0; i < Config.User.Game.CoinsPerTurn; i++) {
                    if (GameController.Instance.TrapsConfiguration[(int)TrapDefines.TrapType.Coin] ==
                        CustomGameSettings.TrapSetting.Off) {
                        break;
                    }
                    if (normalizedRemaining >= Config.Game.BuildState.MaxTrapCount) {
                        break;
                    }
                    if (coinsInExistance >= Config.Game.BuildState.MaxCoins) {
                        break;
                    }

                    coinsInExistance++;
                    chosenTraps.Add(TrapDefines.TrapType.Coin);
                    normalizedRemaining++;
                }
            }
            return chosenTraps;
        }

        /// <summary>
        /// Sets the player's panel icon to ticked or pending, then updates the ready button fill.
        /// The ready-up or ready-down sound plays only once the inherited timer is past 2.
        /// </summary>
        public void OnPlayerDoneUpdateUI(GameObject player, bool done) {
            if (playerInfos != null) {
                playerInfos.SetIcon(player,
                                    done
                                        ? UI.PlayerInfoPanel.IconType.TickThreeLeft
                                        : UI.PlayerInfoPanel.IconType.Pending);
                if (timer > 2f) {
                    var soundType = done ? UISoundsManager.SoundType.ReadyUp
                                         : UISoundsManager.SoundType.ReadyDown;
                    UISoundsManager.Instance.PlaySound(soundType);
                }
            }

            UpdateReadyButtonCount();
        }

        /// <summary>
        /// Returns when there is no TutorialSystem instance. The array has a single entry, so the
        /// BuildGameState tutorial is always the one shown.
        /// </summary>
        private void DoRandomTutorial() {
            if (TutorialSystem.Instance == null) {
                return;
            }
            var canShowTutorials = new[] {TutorialSystem.TutorialEnum.BuildGameState};
            var tutorial =
                canShowTutorials[UnityEngine.Random.Range(0, canShowTutorials.Length)];
            TutorialSystem.Instance.ShowTutorial(tutorial);
        }

        /// <summary>
        /// Sets the ready button fill to the share of players no longer trapping. For example, 3 of
        /// 4 players done gives 0.75.
        /// </summary>
        private void UpdateReadyButtonCount() {
            var total       = 0;
            var allPlayers  = PlayerHelper.GetPlayers();
            foreach (var player in allPlayers) {
                var trapPlacement = player.GetComponent<NetTrapPlacement>();
                if (!trapPlacement.StillTrapping()) {
                    total++;
                }
            }
            readyButton.SetNewFill((float) total / GameController.Instance.GetPlayerCount(), false);
        }

        /// <summary>
        /// Challenge reset. It clears the online controller and destroys every user-placed trap.
        /// Each player's list is then refilled from the editor's PlayerTrapTypes or the level's
        /// traps. Finally the level is reloaded and every TrapInstantiator is forced to spawn
        /// instantly.
        /// </summary>
        public void ResetTrapsChallengeMode() {
            if (!ActiveState) {
                return;
            }

            onlineTrapPlacing.ResetTrapsChallengeMode();

            var placedTraps = FindObjectsOfType<UserPlacedTrap>();
            foreach (var trap in placedTraps) {
                Destroy(trap.gameObject);
            }

            var players = PlayerHelper.GetPlayers();
            foreach (var player in players) {
                // In the editor, an empty PlayerTrapTypes list leaves each player's current traps
                // in place, and adding the empty list appends nothing. Outside the editor, lists
                // are always cleared before the refill.
                System.Collections.Generic.List<TrapDefines.TrapType> availableTypes = null;
                if (GameController.Instance.IsEditor) {
                    availableTypes =
                        new System.Collections.Generic.List<TrapDefines.TrapType>(
                            EditorMetaData.PlayerTrapTypes);
                } else {
                    availableTypes =
                        new System.Collections.Generic.List<TrapDefines.TrapType>(
                            CurrentChallengeData.LevelTraps);
                }
                var trapPlacing = player.GetComponent<NetTrapPlacement>();
                if (GameController.Instance.IsEditor) {
                    if (availableTypes.Count > 0) {
                        trapPlacing.ClearTraps();
                    }
                } else {
                    trapPlacing.ClearTraps();
                }
                trapPlacing.AddTraps(availableTypes);
            }

            // Reloads the level only after the trap lists are refilled. Every TrapInstantiator is
            // then forced to spawn instantly, not only the coin ones that EnterState handles.
            LevelGeneration.Instance.ReloadLevel();

            var trapInstantiators = 
                    (TrapInstantiator[])FindObjectsOfType(typeof(TrapInstantiator));
            foreach (var trapInstantiator in trapInstantiators) {
                trapInstantiator.InstantSpawn = true;
                trapInstantiator.ForceInstantiate();
            }
        }
    }
}
