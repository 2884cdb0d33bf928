using com.lordelix.TIAD;
using Xunit;

namespace Tests {
    // A match on the default level (Frostbite, 8x8): the first player starts at (2,1), the second at (5,1); goals at
    // (1,6) and (6,6). Build ends with Ready (R, pad A), the run with reaching a goal or giving up (hold G).
    public class MatchTests {
        const string Ready = "key R";
        static readonly string ToGoal = "key A|wait 0.4|" + HostRun.Repeat("key W", 5, "0.4");
        static readonly string PadToGoal = HostRun.Repeat("pad 1 DPadUp", 2, "0.4") + "|pad 1 DPadRight|wait 0.4|" + HostRun.Repeat("pad 1 DPadUp", 3, "0.4");

        static string After(string output, string marker) {
            int i = output.IndexOf(marker);
            Assert.True(i >= 0, "missing: " + marker);
            return output.Substring(i + marker.Length);
        }

        // In local play: each hand places and turns its ghost with its own player's controls (Z and Space for the
        // keyboard; a pad's LeftTrigger turns, Action3 places); each player's saw kills the other, credited to its owner.
        // A guard spawner (a level's trap) is never dealt, even with its setting on.
        [Fact]
        public void EachHandPlacesAndTurnsWithItsOwnControls() {
            string output = HostRun.Play("--user-dir " + HostRun.UserDir(HostRun.OnlyTrap(TrapDefines.TrapType.Saw)) + " --players 2",
                HostRun.Commands("wait 6", "key Tab|pad 1 RightBumper", HostRun.Repeat("key A|pad 1 DPadLeft", 7), HostRun.Repeat("key S|pad 1 DPadDown", 7),
                    HostRun.Repeat("key W|pad 1 DPadUp", 2), HostRun.Repeat("key D|pad 1 DPadRight", 2), HostRun.Repeat("key D", 3), "key Z|pad 1 LeftTrigger",
                    "wait 0.2", "key Space", "wait 1", "screen", "pad 1 Action3", "wait 1", "screen", Ready, "pad 1 Action1", "wait 3",
                    "key W|pad 1 DPadUp", "wait 4", "screen", "quit"));
            string[] screens = HostRun.Screens(output);
            Assert.Contains("placing BuildSaw at (5,2) facing 90", screens[0]);
            Assert.Contains("placing BuildSaw at (2,2) facing 270", screens[0]);
            Assert.Contains("trap Saw at (5,2) owner Guest 1", screens[0]);
            Assert.DoesNotContain("owner Guest 2", screens[0]);
            Assert.Contains("trap Saw at (2,2) owner Guest 2", screens[1]);
            Assert.Contains("killed by Guest 2 (Saw)", screens[2]);
            Assert.Contains("killed by Guest 1 (Saw)", screens[2]);
            string hand = HostRun.Play("--user-dir " + HostRun.UserDir(HostRun.OnlyTrap(TrapDefines.TrapType.SwordGuardSpawner, TrapDefines.TrapType.Shield)), "wait 6", "screen", "quit");
            Assert.Contains("placing BuildShield", hand);
        }

        // Ready-up ends the build; "Get ready!" shows, then the run starts with "Go!".
        [Fact]
        public void CountdownSaysGetReadyThenGo() {
            string output = HostRun.Play("--user-dir " + HostRun.NewUserDir(), "wait 6", Ready, "wait 0.6", "screen", "wait 1.2", "screen", "quit");
            string countdown = After(output, "State: Countdown");
            Assert.Contains("text CountdownText: Get ready!", countdown.Substring(0, countdown.IndexOf("State: CharacterGame")));
            Assert.Contains("text CountdownText: Go!", After(countdown, "State: CharacterGame"));
        }

        // A row's coin icons show the coins picked up this round, its score pips the points scored.
        [Fact]
        public void PlayerRowShowsCoinsAndScorePips() {
            string dir = HostRun.NewUserDir();
            string level = LevelTests.Level(dir, "Coin", LevelGeneration.TileSet.Normal, new[] { "#####", "#.G.#", "#...#", "#...#", "#.S.#", "#####" },
                LevelTests.Trap(TrapDefines.TrapType.Coin, 2, 2));
            string[] screens = HostRun.Screens(HostRun.Play("--user-dir " + dir + " --level " + level, HostRun.Commands("wait 5", Ready, "wait 2.5",
                "key W", "wait 0.4", "screen", "key W|wait 0.4|key W", "wait 6", "click Continue", "wait 4", "screen", "quit")));
            Assert.Contains("row Player: pips ----- coins 1", screens[0]);
            Assert.Contains("row Player: pips #---- coins 0", screens[1]);
        }

        // When every player finishes nobody scores; the first finisher gets the award and a bonus point.
        [Fact]
        public void AllFinishingScoresNobodyButAwardsTheFirst() {
            string output = HostRun.Play("--user-dir " + HostRun.NewUserDir() + " --players 2",
                HostRun.Commands("wait 6", Ready, "pad 1 Action1", "wait 2.5", PadToGoal, ToGoal, "wait 6", "screen", "quit"));
            string scores = After(output, "State: ReplayGame");
            Assert.Contains("text FailText: Failed rounds: 0/3", scores);
            Assert.Contains("text ScoreRow(Clone): Guest 1  0/5  survived  coins 0  bonus 0/3", scores);
            Assert.Contains("text ScoreRow(Clone): Guest 2  0/5  survived  [First to finish]  coins 0  bonus 1/3", scores);
            Assert.Contains("player 2 Guest 2 at (6,6) finished score 0", scores);
        }

        // The replay plays the round again (the player back on the spawn, then up the goal's column); the scoreboard
        // goes from the score before the round to the score after; the replay button hides and shows it; Continue
        // starts the next round's build.
        [Fact]
        public void ReplayScoreboardThenNextRound() {
            string output = HostRun.Play("--user-dir " + HostRun.NewUserDir(),
                HostRun.Commands("wait 6", Ready, "wait 2.5", ToGoal, "wait 2.5", "screen", "wait 3", "screen", "click ShowReplay", "screen",
                    "click ShowReplay", "click Continue", "wait 1", "quit"));
            string[] screens = HostRun.Screens(After(output, "State: ReplayGame"));
            Assert.Contains("text ScoreRow(Clone): Player  0/5\n", screens[0]);
            Assert.Contains("player 1 Player at (2,1) finished", screens[0]);
            Assert.Contains("text ScoreRow(Clone): Player  1/5  survived  coins 0  bonus 0/3  +1", screens[1]);
            Assert.Contains("player 1 Player at (1,5) finished", screens[1]);
            Assert.Contains("text ContinueLabel: Continue", screens[1]);
            Assert.DoesNotContain("ScoreRow", screens[2]);
            string next = After(output, "> click Continue");
            Assert.Contains("State: Build", next);
            Assert.Contains("round 2/15", next);
        }

        // The score limit reached ends the match: the winner on the podium, winner text, stats, then the lobby.
        [Fact]
        public void ScoreLimitEndsMatchWithPodiumStatsAndLobby() {
            string output = HostRun.Play("--user-dir " + HostRun.UserDir("<ScoreLimit>1</ScoreLimit>"),
                HostRun.Commands("wait 6", Ready, "wait 2.5", ToGoal, "wait 13", "screen", "wait 20", "quit"));
            string end = After(output, "State: EndGameState");
            Assert.Contains("text EndGameText: <size=48>The winner is</size> / <color=#FFFFFF>Player</color>", end);
            Assert.Contains("text RoundsText: Rounds played: 1", end);
            Assert.Contains("text PlayerStats(Clone): Player / Points: 1 / Survived: 1 / Coins: 0 / Awards: 0 / Eliminations: 0 / Victim: - / Nemesis: - / Weakness: - / Favourite trap: -", end);
            Assert.Contains("player 1 Player at (-3,-40) finished score 1", end);
            Assert.Contains("Scene loaded: Lobby", end);
        }

        // A round nobody finishes counts as failed and, at the failure limit (1 here), a new level is made;
        // past the round limit (2) with nobody scoring, everyone loses.
        [Fact]
        public void FailedRoundBringsANewLevelAndRoundLimitWithNoScoresEveryoneLoses() {
            string output = HostRun.Play("--user-dir " + HostRun.UserDir("<RoundLimit>2</RoundLimit><FailureLimit>1</FailureLimit>"),
                HostRun.Commands("wait 6", Ready, "wait 2.5", "key G 3", "wait 3", "screen", "wait 11", Ready, "wait 2.5", "key G 3", "wait 9", "screen", "quit"));
            Assert.Contains("text FailText: Failed rounds: 1/1", HostRun.Screens(output)[0]);
            Assert.Matches("(?s)State: ReplayGame.*State: LevelGeneration.*State: EndGameState", output);
            Assert.Contains("text EndGameText: EVERYONE LOSES", After(output, "State: EndGameState"));
        }
    }
}
