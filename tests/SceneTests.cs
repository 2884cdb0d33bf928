using System.IO;
using System.Linq;
using Xunit;

namespace Tests {
    public class SceneTests {
        static string LevelCopy(string dir) {
            string level = Path.Combine(dir, "Edit.lvl");
            File.Copy(HostRun.ShippedLevel("Frostbite"), level);
            return level;
        }

        static int Position(string output, string text) {
            int i = output.IndexOf(text);
            Assert.True(i >= 0, "missing: " + text);
            return i;
        }

        // A player who walks off the lobby's open edge dies and respawns; Ready toggles; both ready counts down
        // 3, 2, 1, Go and loads the game scene.
        [Fact]
        public void LobbyRespawnsTogglesReadyAndCountsDownIntoTheGame() {
            string output = HostRun.Play("--user-dir " + HostRun.NewUserDir() + " --scene Lobby --players 2",
                "wait 2", "key D 1", "wait 0.3", "screen", "wait 2", "screen",
                "key R", "wait 0.5", "screen", "key R", "wait 0.5", "screen", "key R", "wait 0.5", "pad 1 Action1",
                "wait 0.5", "screen", "wait 0.7", "screen", "wait 0.8", "screen", "wait 0.8", "screen", "wait 2", "quit");
            string[] screens = HostRun.Screens(output);
            Assert.Contains("player 1 Guest 1 at (8,", screens[0]);
            Assert.Contains(" dead", screens[0]);
            Assert.DoesNotContain(" dead", screens[1]);
            Assert.Single(screens[2].Split("PlayerIcon: ✓").Skip(1));
            Assert.DoesNotContain("PlayerIcon: ✓", screens[3]);
            Assert.Contains("ReadyCountdown: 3", screens[4]);
            Assert.Equal(2, screens[4].Split("PlayerIcon: ✓").Length - 1);
            Assert.Contains("ReadyCountdown: 2", screens[5]);
            Assert.Contains("ReadyCountdown: 1", screens[6]);
            Assert.Contains("ReadyCountdown: Go!", screens[7]);
            Assert.True(Position(output, "ReadyCountdown: Go!") < Position(output, "Scene loaded: Game"));
            Assert.DoesNotContain("Exception", output);
        }

        // Tiles painted by number key, brush and dragged rectangle, one undo per stroke and redo, a painted tile kept
        // when the level reloads (tileset change), traps placed and deleted, standing again after a test-play, then rename,
        // resize, challenge settings (level type, time, an allowed trap) and save: the file on disk has it all.
        [Fact]
        public void EditorEditsRenamesResizesAndSavesTheLevelFile() {
            string dir = HostRun.NewUserDir();
            string level = LevelCopy(dir);
            string renamed = HostRun.ShippedLevel("HostTestRenamed");
            try {
                string output = HostRun.Play("--user-dir " + dir + " --scene Editor --level " + level,
                    "wait 3", "type NewName HostTestRenamed", "click Rename",
                    "key Alpha4", "mouse 1 3 2", "key Alpha1", "mouse 0 4 5 5 5", "key Z", "screen", "key Y", "click Tileset",
                    "key T", "wait 0.6", "key Alpha5", "mouse 0 3 5 0.2", "mouse 0 4 2 0.2", "key Delete", "wait 0.2", "screen",
                    "click Play", "wait 1", "click Edit", "wait 0.2", "screen",
                    "type Rows 10", "type Cols 6", "click Resize", "click LevelType", "click Challenge", "type ChallengeTime 45",
                    "click AddTrap(Clone)", "click CloseChallenge", "click Save", "quit");
                string[] screens = HostRun.Screens(output);
                Assert.Contains("#..G...#", screens[0]);
                Assert.Contains("#.C..C.#", screens[0]);
                Assert.Contains("#.C*##.#", screens[1]);
                Assert.Contains("#..G+..#", screens[1]);
                Assert.Single(screens[1].Split("trap Freeze").Skip(1));
                Assert.Single(screens[2].Split("trap Freeze at (3,5)").Skip(1));

                Assert.False(File.Exists(level));
                string saved = File.ReadAllText(renamed);
                Assert.Contains("<LevelName>HostTestRenamed</LevelName>", saved);
                Assert.Contains("<TileData>0,0,0,0,0,0\n0,3,1,1,1,1\n0,1,2,1,0,0\n0,8,9,7,7,9\n0,1,1,5,5,1\n0,1,1,3,1,1\n0,4,4,1,1,4\n" +
                                "0,0,0,0,0,0\n1,1,1,1,1,1\n1,1,1,1,1,1\n</TileData>", saved.Replace("\r", ""));
                Assert.Contains("<TileSet>Normal</TileSet>", saved);
                Assert.Single(saved.Split("<TrapType>").Skip(1));
                Assert.Contains("<x>3</x>\n        <y>0.5</y>\n        <z>7</z>", saved.Replace("\r", ""));
                Assert.Contains("<LevelType>Challenge</LevelType>", saved);
                Assert.Contains("<ChallengeTraps>\n    <Trap>Saw</Trap>\n  </ChallengeTraps>\n  <ChallengeTimelimit>45</ChallengeTimelimit>", saved.Replace("\r", ""));
                Assert.DoesNotContain("Exception", output);
            } finally {
                File.Delete(renamed);
            }
        }

        // With Steam the upload writes the .cfg beside the level, creates and fills the Workshop item (with the
        // visibility chosen) and shows success; without Steam it shows the not-logged-in error and creates nothing.
        [Fact]
        public void WorkshopUploadSucceedsWithSteamAndShowsTheErrorWithout() {
            string dir = HostRun.NewUserDir();
            string level = LevelCopy(dir);
            string output = HostRun.Play("--user-dir " + dir + " --scene Editor --steam Alice --level " + level,
                "wait 3", "click Upload", "type Description Two goals", "type Visibility Friends only", "click UploadLevel", "wait 0.5", "screen", "quit");
            Assert.Contains("UploadMessageText: Upload successful", output);
            string config = File.ReadAllText(Path.ChangeExtension(level, ".cfg"));
            Assert.Contains("<Description>Two goals</Description>", config);
            Assert.Contains("<WorkshopID>1</WorkshopID>", config);
            string item = Path.Combine(dir, "steam_workshop", "1");
            Assert.Contains("title: Edit\ndescription: Two goals\nvisibility: k_ERemoteStoragePublishedFileVisibilityFriendsOnly", File.ReadAllText(Path.Combine(item, "item.txt")));
            Assert.True(File.Exists(Path.Combine(item, "Edit.lvl")));

            dir = HostRun.NewUserDir();
            level = LevelCopy(dir);
            output = HostRun.Play("--user-dir " + dir + " --scene Editor --level " + level,
                "wait 3", "click Upload", "click UploadLevel", "wait 0.5", "screen", "quit");
            Assert.Contains("UploadMessageText: You are not logged in to Steam", output);
            Assert.False(Directory.Exists(Path.Combine(dir, "steam_workshop", "1")));
        }
    }
}
