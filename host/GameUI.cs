// The game scene's UI: the panels the states drive, and the states' UI fields on the GameController object.
using com.lordelix.TIAD;
using com.lordelix.TIAD.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Host {
    public static class GameUI {
        public static void AddToScene(GameObject gameController, Canvas canvas) {
            Transform ui = canvas.transform;
            Hud(ui);
            PlayerPanel players = Players(ui);
            HidingPanel playersPanel = players.GetComponent<HidingPanel>();

            GameObject online = Panel("OnlineTraps", ui);
            PlayerTrapPlacing onlinePlacing = Hand(gameController, online.transform, "Hand", false);
            GameObject local = Panel("LocalTraps", ui);
            PlayerTrapPlacing[] localPlacings = new PlayerTrapPlacing[4];
            for (int i = 0; i < 4; i++) localPlacings[i] = Hand(gameController, local.transform, "Hand" + (i + 1), i >= 2);

            Build.Add<BuildGameState>(gameController, "showTimer", true, "localMultiplayerPanel", local, "onlineMultiplayerPanel", online,
                "playersPanel", playersPanel, "readyButton", ReadyButton(ui), "resetTrapsButton", ResetTraps(ui),
                "playerInfos", players, "localMultiplayerTrapPlacings", localPlacings, "onlineTrapPlacing", onlinePlacing);

            GameObject countdown = Panel("Countdown", ui);
            Build.Add<CountdownGameState>(gameController, "countdownCanvasGroup", Build.Group(countdown),
                "countdownText", Build.Text(countdown.transform, "CountdownText"), "audioSource", Sound(countdown, "countdown"));

            Build.Add<CharacterGameState>(gameController, "showTimer", true, "playersPanel", playersPanel, "playerInfos", players);

            GameObject score = Panel("ScorePanel", ui, false);
            GameObject board = Panel("Board", score.transform);
            GameObject prompt = Panel("ButtonPrompt", score.transform, false);
            Build.Text(prompt.transform, "PromptText", "Ready: continue   Next trap: show or hide the replay");
            Build.Add<ReplayGameState>(gameController, "playersPanel", playersPanel, "playerInfos", players,
                "showReplayButton", Build.Button(prompt.transform, "ShowReplay", label: "Show replay"),
                "continueButton", Build.Button(prompt.transform, "Continue", label: "Continue"),
                "scorePanel", Build.Add<ScorePanel>(score, "board", board, "rowTemplate", Template(Build.Text(board.transform, "ScoreRow")),
                    "failText", Build.Text(board.transform, "FailText"), "buttonPrompt", prompt));

            EndGame(gameController, ui);
            Challenge(gameController, ui);
        }

        public static GameObject Panel(string name, Transform parent, bool active = true) {
            GameObject go = Build.Object(name, parent);
            go.AddComponent<RectTransform>();
            go.SetActive(active);
            return go;
        }

        static T Template<T>(T component) where T : Component {
            component.gameObject.SetActive(false);
            return component;
        }

        static AudioSource Sound(GameObject go, string clip) {
            AudioSource source = go.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.clip = new AudioClip(clip, 1f);
            return source;
        }

        // Timer, spectator message, level details, waiting-for-next-round and ping overlays.
        static void Hud(Transform ui) {
            GameObject timer = Panel("TimerPanel", ui);
            GameObject timerPanel = Panel("Timer", timer.transform);
            Build.Add<TimerPanel>(timer, "panel", timerPanel, "timeText", Build.Text(timerPanel.transform, "TimeLeft"),
                "fillImage", Build.Image(timerPanel.transform, "TimeFill"));

            GameObject spectator = Panel("SpectatorPanel", ui);
            Build.Add<SpectatorPanel>(spectator, "waitingText",
                Build.Text(spectator.transform, "SpectatorText", "Spectating: waiting for the next round").gameObject);

            GameObject details = Panel("LevelDetails", ui);
            GameObject detailsPanel = Panel("LevelDetailsPanel", details.transform);
            Build.Add<GameLevelDetailsOverlay>(details, "panel", detailsPanel, "levelNameText", Build.Text(detailsPanel.transform, "LevelName"),
                "levelAuthorText", Build.Text(detailsPanel.transform, "LevelAuthor"));

            GameObject waiting = Panel("WaitingNextRound", ui);
            GameObject waitingPanel = Panel("WaitingNextRoundPanel", waiting.transform, false);
            Build.Text(waitingPanel.transform, "WaitingText", "Waiting for the next round");
            Build.Add<WaitingNextRoundOverlay>(waiting, "panel", waitingPanel);

            GameObject ping = Panel("Ping", ui);
            Build.Group(ping, 0f);
            Build.Add<PingIndicator>(ping, "textPingValue", Build.Text(ping.transform, "PingText"));
        }

        // The players' rows (name, state icon, score pips, coins), in a panel that slides in and out.
        public static PlayerPanel Players(Transform ui) {
            GameObject panel = Panel("PlayersPanel", ui);
            Build.Add<HidingPanel>(panel, "canvasGroup", Build.Group(panel));
            GameObject row = Panel("PlayerRow", panel.transform, false);
            Image pip = Template(Build.Image(row.transform, "ScorePip"));
            Image coin = Template(Build.Image(row.transform, "Coin"));
            Build.Add<PlayerInfoPanel>(row, "nameText", Build.Text(row.transform, "PlayerName"), "iconText", Build.Text(row.transform, "PlayerIcon"),
                "scoreTemplate", Build.Add<InfoPanelScore>(pip.gameObject, "image", pip, "filledColour", Color.yellow, "unfilledColour", Color.grey),
                "coinTemplate", Build.Add<InfoPanelCoin>(coin.gameObject, "coinTransform", coin.rectTransform),
                "identifierLine", row.AddComponent<PlayerIdentifierLine>());
            return Build.Add<PlayerPanel>(panel, "template", row.GetComponent<PlayerInfoPanel>());
        }

        // What `screen` adds for a player's row: its score pips as their images show (# filled yellow, - not) and the
        // coins showing.
        public static string Row(Transform row) {
            string pips = "";
            int coins = 0;
            foreach (Transform child in row) {
                if (!child.gameObject.activeSelf) continue;
                if (child.GetComponent<InfoPanelScore>() != null) pips += child.GetComponent<Image>().color == Color.yellow ? '#' : '-';
                if (child.GetComponent<InfoPanelCoin>() != null) coins++;
            }
            return "row " + row.Find("PlayerName").GetComponent<Text>().text + ": pips " + pips + " coins " + coins;
        }

        // One player's trap hand (buttons, trap help, placement panel) and the PlayerTrapPlacing that drives it.
        static PlayerTrapPlacing Hand(GameObject gameController, Transform parent, string name, bool bottom) {
            GameObject hand = Panel(name, parent);
            Build.Add<HidingPanel>(hand);

            GameObject tutorial = Panel("TrapTutorial", hand.transform, false);
            TrapTutorialPanel tutorialPanel = Build.Add<TrapTutorialPanel>(tutorial,
                "trapName", Build.Text(tutorial.transform, "TrapTutorialName"), "helpImage", Build.Image(tutorial.transform, "HelpImage"),
                "helpText", Build.Text(tutorial.transform, "TrapTutorialHelp"), "placementIcon", Build.Image(tutorial.transform, "PlacementIcon"),
                "placementText", Build.Text(tutorial.transform, "TrapTutorialPlacement"), "triggerIcon", Build.Image(tutorial.transform, "TriggerIcon"),
                "triggerText", Build.Text(tutorial.transform, "TrapTutorialTrigger"));

            GameObject traps = Panel("Traps", hand.transform);
            GameObject scroll = Panel("Scroll", traps.transform);
            GameObject buttons = Panel("Buttons", scroll.transform);
            GameObject button = Panel("TrapButton", buttons.transform, false);
            Image background = button.AddComponent<Image>();
            Build.Add<TrapButton>(button, "icon", Build.Image(button.transform, "TrapIcon"), "background", background,
                "text", Build.Text(button.transform, "TrapName"), "numberText", Build.Text(button.transform, "TrapNumber"));
            Build.Add<ScrollRect>(scroll, "content", buttons.GetComponent<RectTransform>(),
                "horizontalScrollbar", Panel("Scrollbar", scroll.transform).AddComponent<Scrollbar>());
            Text help = Build.Text(Panel("ControlHints", traps.transform).transform, "ControlHintsText", "Bumpers: choose a trap, Action3: place it, Triggers: turn it");
            Text playerName = Build.Text(traps.transform, "HandPlayerName");
            Color[] colours = { new Color(0.9f, 0.3f, 0.3f), new Color(0.3f, 0.6f, 0.9f), new Color(0.4f, 0.8f, 0.4f) };
            Build.Add<TrapSelection>(traps, "parent", buttons.GetComponent<RectTransform>(), "buttonTemplate", button.GetComponent<TrapButton>(),
                "buttonColours", colours, "superTrapColours", new[] { new Color(0.7f, 0.3f, 0.9f), new Color(0.8f, 0.4f, 1f), new Color(0.6f, 0.2f, 0.8f) },
                "friendlyTrapColours", new[] { new Color(0.3f, 0.8f, 0.8f), new Color(0.4f, 0.9f, 0.9f), new Color(0.2f, 0.7f, 0.7f) },
                "coinColour", Color.yellow, "scrollView", scroll.GetComponent<ScrollRect>(), "controlHints", help.transform.parent.gameObject,
                "playerName", playerName, "nameOutline", playerName.gameObject.AddComponent<Outline>(),
                "helpText", help, "helpOutline", help.gameObject.AddComponent<Outline>(), "colourBar", Build.Image(traps.transform, "ColourBar"),
                "newTrapText", Build.Text(traps.transform, "NewTrapsText"), "isBottom", bottom, "tutorialPanel", tutorialPanel);

            PlayerTrapPlacing placing = gameController.AddComponent<PlayerTrapPlacing>();
            Build.Set(placing, "trapPanelUI", hand.GetComponent<HidingPanel>());
            Build.Set(placing, "trapSelectionUI", traps.GetComponent<TrapSelection>());
            Build.Set(placing, "trapPositioningPanel", Panel("TrapPositioning", hand.transform, false).AddComponent<TrapPositioningPanel>());
            Build.Set(placing, "trapTutorialPanel", tutorialPanel);
            return placing;
        }

        public static ReadyButton ReadyButton(Transform ui) {
            Button button = Build.Button(ui, "Ready");
            Transform t = button.transform;
            Image glow = Build.Image(t, "Glow");
            return Build.Add<ReadyButton>(button.gameObject, "scaleContainer", Panel("Scale", t).transform,
                "tickImage", Build.Image(t, "Tick"), "fillImage", Build.Image(t, "ReadyFill"), "countdownText", Build.Text(t, "ReadyCountdown"),
                "controllerButton", Panel("PadButton", t),
                "glow", glow.rectTransform, "popup", Panel("Popup", t).transform, "finishedButton", button,
                "finishedButtonText", Build.Text(t, "ReadyText"));
        }

        static ResetTrapsButton ResetTraps(Transform ui) {
            return Build.Button(ui, "ResetTraps", label: "Reset traps").gameObject.AddComponent<ResetTrapsButton>();
        }

        // The podium stage beside the level, its camera, and the winner text and statistics panels.
        static void EndGame(GameObject gameController, Transform ui) {
            GameObject stage = Build.Object("EndGameStage", null, new Vector3(0f, 0f, -40f));
            GameObject cam = Build.Object("EndCamera", stage.transform, new Vector3(0f, 4f, -8f));
            cam.tag = "MainCamera";
            cam.transform.LookAt(stage.transform.position);
            cam.AddComponent<Camera>();
            cam.SetActive(false);
            Transform[] positions = new Transform[4];
            GameObject[] podiums = new GameObject[4];
            for (int i = 0; i < 4; i++) {
                podiums[i] = Build.Object("Podium" + (i + 1), stage.transform, new Vector3(i * 2f - 3f, 0.5f - i * 0.25f, 0f));
                Build.Box(podiums[i], new Vector3(1.5f, 1f, 1.5f));
                Build.Layer(podiums[i], Layers.Floor);
                podiums[i].AddComponent<BaseFloor>();
                positions[i] = Build.Object("PlayerPosition" + (i + 1), podiums[i].transform, new Vector3(0f, 0.5f, 0f)).transform;
            }
            GameObject confetti = Build.Object("Confetti", stage.transform);
            confetti.SetActive(false);
            GameObject trophy = Build.Object("Trophy", stage.transform);
            trophy.SetActive(false);

            GameObject panel = Panel("EndGamePanel", ui, false);
            Text endText = Build.Text(panel.transform, "EndGameText");
            endText.fontSize = 80;
            Build.Group(endText.gameObject);
            Text smallText = Template(Build.Text(panel.transform, "SmallEndGameText"));
            Build.Group(smallText.gameObject, 0f);
            GameObject stats = Panel("EndGameStats", ui, false);
            Build.Add<EndGamePanel>(stats, "roundsText", Build.Text(stats.transform, "RoundsText"),
                "playerTemplate", Template(Build.Text(stats.transform, "PlayerStats")));

            Build.Add<EndGameState>(gameController, "endCamera", cam.GetComponent<Camera>(),
                "endCameraStatsPos", Build.Object("EndCameraStatsPos", stage.transform, new Vector3(0f, 3f, -5f)).transform,
                "playerPositions", positions, "podiums", podiums, "endGamePanel", panel, "endGameText", endText, "smallEndGameText", smallText,
                "startSound", Sound(stage, "end_start"), "winnerSound", Sound(stage, "end_winner"), "loserSound", Sound(stage, "end_loser"),
                "trophyTemplate", trophy, "confettiTemplate", confetti.AddComponent<ParticleSystem>(), "endGameStatsPanel", stats.GetComponent<EndGamePanel>());
        }

        // Challenge mode: the in-game time and stars (gone outside challenge mode) and the results panel. The editor's
        // copy shows only the time, while a challenge level is test-played, and has no stars (it has no challenge level).
        static void Challenge(GameObject gameController, Transform ui) {
            GameObject hud = Panel("ChallengeUI", ui);
            Build.Add<ChallengeInGameUI>(hud, "timeText", Build.Text(hud.transform, "ChallengeTime"),
                "gameState", gameController.GetComponent<CharacterGameState>());
            if (!gameController.GetComponent<GameController>().IsEditor) {
                hud.AddComponent<ChallengeModeUI>();
                Build.Add<ChallengeInGameUI>(hud, "completedStar", Build.Image(hud.transform, "CompletedStar"),
                    "coinStar", Build.Image(hud.transform, "CoinStar"), "timeStar", Build.Image(hud.transform, "TimeStar"),
                    "completedColour", Color.yellow, "uncompletedColour", Color.grey, "bestTimeText", Build.Text(hud.transform, "BestTime"));
            }

            GameObject results = Panel("ChallengeResults", ui, false);
            Transform r = results.transform;
            Build.Add<ChallengeResultsGameState>(gameController, "scorePanel", Build.Add<ChallengeScorePanel>(results,
                "levelNameText", Build.Text(r, "ChallengeLevelName"), "completedText", Build.Text(r, "CompletedText"),
                "coinsText", Build.Text(r, "CoinsText"), "timeText", Build.Text(r, "ChallengeTimeResult"),
                "retryButton", Build.Button(r, "Retry", label: "Retry"), "nextButton", Build.Button(r, "Next", label: "Next")));
        }
    }
}
