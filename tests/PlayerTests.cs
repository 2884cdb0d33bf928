using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests {
    public class PlayerTests {
        // Rows from the top (z high) down: 0 wall, 1 floor, 3 goal, 4 spawn, 255 no tile (a hole).
        static string Level(string dir, string name, params string[] rows) {
            string path = Path.Combine(dir, name + ".lvl");
            File.WriteAllText(path, "<LevelXML><LevelName>" + name + "</LevelName><TileData>" + string.Join("\n", rows) + "\n</TileData></LevelXML>");
            return path;
        }

        // Three spawns with holes between them, goals three tiles ahead.
        static string Trio(string dir) {
            return Level(dir, "Trio", "0,0,0,0,0,0,0", "0,3,1,3,1,3,0", "0,1,1,1,1,1,0", "0,1,1,1,1,1,0", "0,4,255,4,255,4,0", "0,0,0,0,0,0,0");
        }

        static string[] Screens(string output) {
            return output.Split("-- screen at ");
        }

        // Where a player stands on a screen, and whether alive, dead or finished: "x,z state".
        static string At(string screen, string name) {
            Match m = Regex.Match(screen, name + @" at \((\d+),(\d+)\) (\w+)");
            Assert.True(m.Success, name + " not on screen: " + screen);
            return m.Groups[1].Value + "," + m.Groups[2].Value + " " + m.Groups[3].Value;
        }

        static float[] Camera(string screen, string script) {
            Match m = Regex.Match(screen, "camera " + script + @" at \((\S+), (\S+), (\S+)\)");
            Assert.True(m.Success, "no " + script + " on screen: " + screen);
            return new[] { Parse(m.Groups[1].Value), Parse(m.Groups[2].Value), Parse(m.Groups[3].Value) };
        }

        static float Parse(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        // Online (one machine) PlayerSpawner makes the user's one avatar; in local play one avatar per device with
        // the local profiles. Then the match leaves WaitingForPlayers, builds the level and puts them on its spawns.
        // Each profile's name, hat and colours dress its avatar, which saves User.xml (the save after local play
        // is chosen, the only one to write LocalPlay true); a name made unique is saved to its profile.
        [Fact]
        public void JoiningGivesOneAvatarPerPlayerDressedByItsProfile() {
            string dir = HostRun.NewUserDir();
            string level = Trio(dir);
            string online = HostRun.Play("--user-dir " + dir + " --level " + level, "wait 4", "screen", "quit");
            File.WriteAllText(Path.Combine(dir, "User.xml"), "<UserConfig><ConfigVersion>2</ConfigVersion><LocalPlayers><Players>" +
                "<PlayerConfig><PlayerName>Alice</PlayerName><HatTypeIndex>2</HatTypeIndex><BodyColourIndex>5</BodyColourIndex>" +
                "<LegColourIndex>1</LegColourIndex><SkinColourIndex>3</SkinColourIndex></PlayerConfig>" +
                "<PlayerConfig><PlayerName>Bob</PlayerName><HatTypeIndex>1</HatTypeIndex><BodyColourIndex>7</BodyColourIndex></PlayerConfig>" +
                "</Players></LocalPlayers></UserConfig>");
            string local = HostRun.Play("--user-dir " + dir + " --level " + level + " --players 2", "wait 4", "screen", "quit");

            Assert.Matches("(?s)State: LevelGeneration.*State: Build", online);
            Assert.Matches(@"player 1 Player at \(\d,1\) alive", online);
            Assert.DoesNotContain("player 2", online);
            Assert.Matches("(?s)State: LevelGeneration.*State: Build", local);
            Assert.Matches(@"player 1 Alice at \(\d,1\) alive score 0 coins 0 hat 2 body 5 legs 1 skin 3", local);
            Assert.Matches(@"player 2 Bob at \(\d,1\) alive score 0 coins 0 hat 1 body 7 legs 0 skin 0", local);
            Assert.DoesNotContain("player 3", local);
            Assert.Contains("<LocalPlay>true</LocalPlay>", File.ReadAllText(Path.Combine(dir, "User.xml")));

            // Two profiles of one name: the second avatar is renamed apart, and its profile saves the new name.
            File.WriteAllText(Path.Combine(dir, "User.xml"), "<UserConfig><ConfigVersion>2</ConfigVersion><LocalPlayers><Players>" +
                "<PlayerConfig><PlayerName>Alice</PlayerName></PlayerConfig><PlayerConfig><PlayerName>Alice</PlayerName></PlayerConfig>" +
                "</Players></LocalPlayers></UserConfig>");
            Match twin = Regex.Match(HostRun.Play("--user-dir " + dir + " --level " + level + " --players 2", "wait 4", "screen", "quit"), @"player 2 (Alice-.) at");
            Assert.True(twin.Success, "second Alice not renamed");
            Assert.Contains("<PlayerName>" + twin.Groups[1].Value + "</PlayerName>", File.ReadAllText(Path.Combine(dir, "User.xml")));
        }

        // Online: one tile per press, holding repeats, a press in the hop's last 0.1 s still counts,
        // stepping off the floor kills; in Build the free camera pans only to the level's bounds (2 past its
        // last column), in the run it follows the avatar. Giving up in a jump pad's flight leaves the body there.
        [Fact]
        public void AvatarStepsTileByTileAndDiesOffTheFloorWithTheCameraFollowing() {
            string dir = HostRun.NewUserDir();
            string level = Level(dir, "Solo", "0,0,0,0,0", "0,1,3,1,0", "0,1,1,1,0", "0,1,1,255,0", "0,1,1,1,0", "0,1,4,1,0", "0,0,0,0,0");
            string[] screens = Screens(HostRun.Play("--user-dir " + dir + " --level " + level,
                "wait 5", "key D 3", "screen", "key R", "wait 5",
                "key W", "wait 0.5", "screen",
                "key W 0.4", "wait 0.5", "screen",
                "key D", "wait 0.25", "key S", "wait 0.5", "screen", "quit"));

            Assert.Equal(6f, Camera(screens[1], "GameCamera")[0]);
            Assert.Equal("2,2 alive", At(screens[2], "Player"));
            Assert.Equal("2,4 alive", At(screens[3], "Player"));
            Assert.InRange(Camera(screens[3], "GameCamera")[2] - Camera(screens[2], "GameCamera")[2], 1.8f, 2.2f);
            Assert.Equal("3,3 dead", At(screens[4], "Player"));
            string pad = LevelTests.Level(dir, "Pad", com.lordelix.TIAD.LevelGeneration.TileSet.Normal,
                new[] { "#####", "#.G.#", "#...#", "#...#", "#...#", "#.S.#", "#####" }, LevelTests.Trap(TrapDefines.TrapType.Jump, 2, 2));
            screens = Screens(HostRun.Play("--user-dir " + dir + " --level " + pad, "wait 6", "key R", "wait 2.5", "key G 0.2", "key W+G", "key G 0.4", "screen", "quit"));
            Assert.Equal("2,3 dead", At(screens[1], "Player"));
        }

        // In local play: the keys move player 1 only and pad 1 player 2 only; reaching the goal finishes,
        // holding the give-up key kills, and when the time runs out on whoever is left the round ends. One camera
        // frames all the players. The build timer shows and hides in the countdown; one row per player, ticked
        // when ready or finished, crossed when dead; the run's timer counts down.
        [Fact]
        public void EachDeviceMovesItsOwnAvatarToTheGoalOrGivesUp() {
            string dir = HostRun.NewUserDir();
            string[] screens = Screens(HostRun.Play("--user-dir " + dir + " --level " + Trio(dir) + " --players 3",
                "wait 5", "screen", "key R", "screen", "pad 1 Action1", "pad 2 Action1", "wait 0.5", "screen", "wait 4.5", "screen",
                "key W", "wait 0.5", "screen",
                "pad 1 DPadUp", "wait 0.5", "screen",
                "pad 1 DPadUp 0.5", "wait 0.5", "key G 1", "wait 0.5", "screen", "wait 45", "quit"));

            Assert.Contains("text TimeLeft: 38", screens[1]);
            for (int i = 1; i <= 3; i++) Assert.Contains("text PlayerName: Guest " + i, screens[1]);
            Assert.Contains("text PlayerName: Guest 1\ntext PlayerIcon: ✓", screens[2]);
            Assert.DoesNotContain("TimeLeft", screens[3]);
            Assert.Equal(3f, Camera(screens[4], "LocalPlayCamera")[0], 1);
            for (int i = 1; i <= 3; i++) Assert.EndsWith(",1 alive", At(screens[4], "Guest " + i));
            Assert.EndsWith(",2 alive", At(screens[5], "Guest 1"));
            Assert.EndsWith(",1 alive", At(screens[5], "Guest 2"));
            Assert.EndsWith(",2 alive", At(screens[6], "Guest 2"));
            Assert.EndsWith(",2 alive", At(screens[6], "Guest 1"));
            Assert.EndsWith(",2 dead", At(screens[7], "Guest 1"));
            Assert.EndsWith("finished", At(screens[7], "Guest 2"));
            Assert.EndsWith(",1 alive", At(screens[7], "Guest 3"));
            Assert.Contains("text TimeLeft: 38\n", screens[7]);
            Assert.Contains("text PlayerName: Guest 1\ntext PlayerIcon: ✗", screens[7]);
            Assert.Contains("text PlayerName: Guest 2\ntext PlayerIcon: ✓", screens[7]);
            Assert.Matches("(?s)> wait 45.*State: ReplayGame", screens[7]);
        }
    }
}
