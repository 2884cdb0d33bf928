using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests {
    public class ExtrasTests {
        static string[] ScreenTimes(string output) {
            return Regex.Matches(output, @"-- screen at ([0-9.]+) s").Select(m => m.Groups[1].Value).ToArray();
        }

        // The text after the n-th `screen` command and before the next command.
        static string Screen(string output, int n) {
            string[] parts = output.Split("> screen");
            return parts[n + 1].Split("\n> ")[0];
        }

        // Esc opens the pause menu and freezes time in local play; controller reassignment takes a pad's button
        // for its slot; the pad's DPad and Action1 open help and Esc closes it; Esc resumes; Back to lobby loads the lobby,
        // whose menu has no lobby button, and the arrow keys pass over it to Exit, which leaves for the main menu.
        // Without -exhibit the exhibit banner stays hidden.
        [Fact]
        public void PauseMenuFreezesLocalPlayReassignsPadsAndLeaves() {
            string output = HostRun.Play("--user-dir " + HostRun.NewUserDir() + " --players 3",
                "wait 3", "key Escape", "wait 1", "screen", "wait 1", "screen",
                "click Reassign", "pad 2 Action2", "screen", "pad 1 Action3", "wait 0.2", "screen",
                "pad 1 DPadDown", "pad 1 DPadDown", "pad 1 Action1", "screen", "key Escape", "screen", "key Escape", "wait 1", "screen",
                "key Escape", "wait 1", "click Lobby", "wait 3", "key Escape", "wait 1", "screen",
                "key DownArrow", "key DownArrow", "key DownArrow", "key Return", "wait 3", "quit");
            Assert.DoesNotContain("Exception", output);
            string menu = Screen(output, 0);
            Assert.Contains("text ResumeLabel: Resume", menu);
            Assert.Contains("text PlayersList: Guest 1 / Guest 2 / Guest 3", menu);
            Assert.DoesNotContain("ExhibitBanner", menu);
            string[] times = ScreenTimes(output);
            Assert.Equal(times[0], times[1]);
            string reassigning = Screen(output, 2);
            Assert.Contains("text SlotStatus: Keyboard", reassigning);
            Assert.Contains("text SlotStatus: Pad 2", reassigning);
            Assert.DoesNotContain("ResumeLabel", reassigning);
            Assert.Contains("text ResumeLabel", Screen(output, 3));
            Assert.Contains("text HelpText: Build:", Screen(output, 4));
            Assert.DoesNotContain("HelpText", Screen(output, 5));
            Assert.Contains("text ResumeLabel", Screen(output, 5));
            Assert.DoesNotContain("ResumeLabel", Screen(output, 6));
            Assert.NotEqual(times[5], times[6]);
            Assert.Contains("Scene loaded: Lobby", output);
            string lobbyMenu = Screen(output, 7);
            Assert.Contains("text ExitLabel: Exit to menu", lobbyMenu);
            Assert.DoesNotContain("LobbyLabel", lobbyMenu);
            Assert.Contains("Scene 'MainMenu' is not part of this program", output);
        }

        // With -exhibit a match left alone for 15 s returns to the lobby; left alone there, the attract videos
        // play one after another until a pad is touched; the banner shows only in exhibit mode.
        [Fact]
        public void ExhibitModeReturnsToLobbyAndPlaysAttractVideos() {
            string output = HostRun.Play("--user-dir " + HostRun.NewUserDir() + " --players 2 -exhibit",
                "wait 3", "screen", "wait 17", "wait 17", "screen", "wait 5", "screen", "pad 1 Action1", "wait 2", "screen", "quit");
            Assert.Contains("text ExhibitBanner: Pick up a controller and play!", Screen(output, 0));
            Assert.Contains("AFK Timeout - Returning to lobby", output);
            Assert.Contains("Scene loaded: Lobby", output);
            Assert.Contains("text VideoText: BUILD YOUR TRAPS", Screen(output, 1));
            Assert.Contains("Sound: Build_Your_Traps", output);
            Assert.Matches("text VideoText: (RACE TO THE GOAL|BOMBS AWAY)", Screen(output, 2));
            Assert.Contains("Returned AFK", output);
            Assert.DoesNotContain("VideoText", Screen(output, 3));
        }

        // F7 shows and hides the version line; Shift+F2 writes a double-size screenshot and a poster (4x) PNG under
        // Screenshots/.
        [Fact]
        public void VersionLineTogglesAndScreenshotsAreWritten() {
            string folder = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "Screenshots"));
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            string output = HostRun.Play("--user-dir " + HostRun.NewUserDir(), "wait 2", "key F7", "screen", "key F7", "screen", "key LeftShift+F2", "quit");
            Assert.Contains("label: Trapper's Delight Early Access Build 0.9.0 - 2018-06-01", Screen(output, 0));
            Assert.DoesNotContain("label:", Screen(output, 1));
            string shot = Directory.GetFiles(folder, "TD_*.png").Single();
            string poster = Directory.GetFiles(Path.Combine(folder, "Poster"), "TD_*.png").Single();
            Assert.Equal((3840, 2160), PngSize(shot));
            Assert.Equal((7680, 4320), PngSize(poster));
            Directory.Delete(folder, true);
        }

        static (int, int) PngSize(string file) {
            byte[] b = File.ReadAllBytes(file);
            return ((b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19], (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23]);
        }

        // The pause menu's Quality button cycles the level (High, Ultra, Low); it is kept in User.xml and the next
        // scene starts with its effects: no sun light, the plain water material. Grass tiles grow Foliage's props above
        // Low, none at Low and none in the editor.
        [Fact]
        public void QualityCyclesAndTheNextSceneAppliesIt() {
            string dir = HostRun.NewUserDir();
            string output = HostRun.Play("--user-dir " + dir, "wait 2", "key Escape", "wait 1", "click Quality", "screen",
                "click Quality", "screen", "click Lobby", "wait 3", "screen", "quit");
            Assert.Contains("text QualityLabel: QUALITY / Ultra", Screen(output, 0));
            Assert.Contains("graphics: Ultra quality, sun light on, water WaterReflective", Screen(output, 0));
            Assert.Matches("grass props [1-9]", Screen(output, 0));
            Assert.Contains("text QualityLabel: QUALITY / Low", Screen(output, 1));
            Assert.Contains("graphics: Low quality, sun light off, water WaterPlain", Screen(output, 2));
            Assert.Contains("<Quality>0</Quality>", File.ReadAllText(Path.Combine(dir, "User.xml")));
            Assert.Contains("grass props 0", HostRun.Play("--user-dir " + dir, "wait 3", "screen", "quit"));

            string level = Path.Combine(HostRun.NewUserDir(), "Edit.lvl");
            File.Copy(HostRun.ShippedLevel("Frostbite"), level);
            Assert.Contains("grass props 0", HostRun.Play("--user-dir " + HostRun.NewUserDir() + " --scene Editor --level " + level, "wait 3", "screen", "quit"));
        }

        // Presence follows the match (level, players); a typed chat line is shown as the player's message; the
        // editor's Save shows the level-saved system message.
        [Fact]
        public void ChatSystemMessagesAndPresence() {
            string output = HostRun.Play("--user-dir " + HostRun.NewUserDir(), "wait 3", "type ChatInput hello there", "screen", "quit");
            Assert.Contains("Discord presence: OnlineInGame, level Frostbite, round 1/15, players 1/4", output);
            Assert.Contains("Chat: Player: hello there", output);
            Assert.Contains("text ChatText: Player: hello there", Screen(output, 0));

            string level = Path.Combine(HostRun.NewUserDir(), "Saved.lvl");
            File.Copy(HostRun.ShippedLevel("Courtyard"), level);
            string editor = HostRun.Play("--user-dir " + HostRun.NewUserDir() + " --scene Editor --level " + level, "wait 3", "click Save", "screen", "quit");
            Assert.Contains("Chat: Level saved", editor);
            Assert.Contains("text ChatText: Level saved", Screen(editor, 0));
        }
        // The music follows the states (Building, none for the countdown, Game) and the old theme stops; the
        // ready-up sound plays; a step plays the footstep; the lava, water and tree loops grow louder as the player
        // walks towards them (Frostbite: lava and water two rows up from the spawn).
        [Fact]
        public void MusicUISoundsAndSoundscapeVolumes() {
            string output = HostRun.Play("--user-dir " + HostRun.NewUserDir(), "wait 5", "key R", "wait 4", "screen",
                "key W", "wait 0.5", "key W", "wait 0.5", "screen", "quit");
            string[] order = { "Music: Building", "Sound: MusicBuilding (loop)", "Sound: ReadyUp", "Music: None", "Music: Game",
                "Sound: MusicGame (loop)", "Sound: Footstep" };
            int at = 0;
            foreach (string line in order) {
                at = output.IndexOf(line, at, StringComparison.Ordinal);
                Assert.True(at >= 0, line);
            }
            string before = Screen(output, 0), after = Screen(output, 1);
            Assert.Contains("sounds: MusicGame 0.10, AmbientLava", before);
            Assert.Contains("player 1 Player at (2,3)", after);
            foreach (string loop in new[] { "AmbientLava", "AmbientWater", "AmbientTree" }) {
                Assert.True(Volume(after, loop) > Volume(before, loop), loop);
            }
        }

        static float Volume(string screen, string clip) {
            return float.Parse(Regex.Match(screen, clip + " ([0-9.]+)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        // A level with a bomb in the middle beside a jump pad and a coin, and the spawn points the rows give (4).
        static string BombLevel(string name, params string[] rows) {
            string Trap(int x, int z, string type) {
                return "<Trap><Position><x>" + x + "</x><y>0.5</y><z>" + z + "</z></Position><EulerRotation><x>0</x><y>0</y><z>0</z>" +
                       "</EulerRotation><TrapType>" + type + "</TrapType></Trap>";
            }
            string file = Path.Combine(HostRun.NewUserDir(), name + ".lvl");
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?><LevelXML><FormatVersion>2</FormatVersion><Playable>true</Playable>" +
                "<LevelType>Multiplayer</LevelType><LevelName>" + name + "</LevelName><LevelAuthor>Test</LevelAuthor><TileData>0,0,0,0,0,0,0\n" +
                "0,3,1,1,1,3,0\n" + string.Join("\n", rows) + "\n0,0,0,0,0,0,0\n</TileData><TileSet>Normal</TileSet><Traps>" +
                Trap(3, 3, "Bomb") + Trap(3, 4, "Jump") + Trap(2, 3, "Coin") + "</Traps></LevelXML>");
            return file;
        }

        // The bomb's explosion and the explosions of the traps it clears come from the pool; the player beside it
        // is killed and dismembered (each limb thuds as it lands: RigidbodySound); at the round's end the pool is reset
        // and the replay's explosions reuse the same pooled objects, none made anew.
        [Fact]
        public void BombExplosionsComeFromThePoolAndAreReused() {
            string level = BombLevel("Blast", "0,1,1,1,1,1,0", "0,1,1,1,1,1,0", "0,1,1,4,1,1,0", "0,1,1,1,1,1,0");
            string output = HostRun.Play("--user-dir " + HostRun.NewUserDir() + " --level " + level, "wait 5", "key R", "wait 45", "quit");
            Assert.Contains("Effect: Explosion(0) at (3,3)", output);
            Assert.Contains("Analytics: Death: Bomb", output);
            Assert.Contains("Sound: LimbThud", output);
            Assert.Contains("State: ReplayGame", output);
            string replay = output.Substring(output.IndexOf("State: ReplayGame", StringComparison.Ordinal));
            Assert.Contains("Effect: Explosion(1) at (3,3)", replay);
            Assert.Contains("Effect: TrapExplosion(0) at", replay);
            Assert.DoesNotContain("(x)", output);
        }

        // A local game of four counts its games, rounds and deaths and saves them to Statistics.xml; with Steam on,
        // playing with four local players unlocks the achievement through Steam's user stats; the next game adds to
        // the saved totals when the next game is left for the main menu.
        [Fact]
        public void StatisticsAreSavedAndAchievementUnlocked() {
            string dir = HostRun.NewUserDir();
            string level = BombLevel("Blast4", "0,1,1,4,1,1,0", "0,1,4,1,4,1,0", "0,1,1,4,1,1,0", "0,1,1,1,1,1,0");
            string output = HostRun.Play("--user-dir " + dir + " --steam Tester --players 4 --level " + level,
                "wait 5", "key R", "pad 1 Action1", "pad 2 Action1", "pad 3 Action1", "wait 45", "quit");
            Assert.Contains("Steam achievement unlocked: PLAY_WITH_4_LOCAL_MULTIPLAYER", output);
            Assert.Contains("PLAY_WITH_4_LOCAL_MULTIPLAYER", File.ReadAllText(Path.Combine(dir, "steam_stats.txt")));
            string stats = File.ReadAllText(Path.Combine(dir, "Statistics.xml"));
            Assert.Contains("<GamesPlayed>1</GamesPlayed>", stats);
            Assert.Contains("<RoundsPlayed>4</RoundsPlayed>", stats);
            Assert.Contains("<TotalDeaths>4</TotalDeaths>", stats);

            HostRun.Play("--user-dir " + dir, "wait 3", "key Escape", "wait 1", "click Exit", "wait 3");
            Assert.Contains("<GamesPlayed>2</GamesPlayed>", File.ReadAllText(Path.Combine(dir, "Statistics.xml")));
        }
    }
}
