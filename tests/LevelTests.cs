using System.IO;
using System.Linq;
using System.Xml.Serialization;
using com.lordelix.TIAD;
using UnityEngine;
using Xunit;
using TrapType = TrapDefines.TrapType;

namespace Tests {
    public class LevelTests {
        const string Ready = "key R";

        // A level file as the game's serializer writes it; rows from the top (z high) down in the letters `screen`
        // prints (# wall . floor C crate G goal S spawn s safe zone , grass T tree), a space for no tile.
        internal static string Level(string dir, string name, LevelGeneration.TileSet tileSet, string[] rows, params LevelXML.Trap[] traps) {
            LevelXML level = new LevelXML {
                LevelName = name, LevelAuthor = "Tester", TileSet = tileSet, Traps = traps.ToList(),
                TileData = string.Concat(rows.Select(r => string.Join(",", r.Select(c => c == ' ' ? 255 : "#.CGSLs~,T".IndexOf(c))) + "\n"))
            };
            string path = Path.Combine(dir, name + ".lvl");
            using (StreamWriter writer = new StreamWriter(path)) new XmlSerializer(typeof(LevelXML)).Serialize(writer, level);
            return path;
        }

        internal static LevelXML.Trap Trap(TrapType type, int x, int z, float yaw = 0f) {
            return new LevelXML.Trap { Position = new Vector3(x, 0.5f, z), EulerRotation = new Vector3(0f, yaw, 0f), TrapType = type };
        }

        // The .lvl's tiles are built (Snow variants where the set has one, crates and trees on their secondary
        // tile, the saw's tile taken by the saw), its traps spawned as the level's, its name and author shown; then Build.
        [Fact]
        public void LevelFileBuildsItsGridAndTrapsAndShowsItsName() {
            string dir = HostRun.NewUserDir();
            string level = Level(dir, "Snowfield", LevelGeneration.TileSet.Snow,
                new[] { "#######", "#G.C..#", "#..,T.#", "#S....#", "#######" }, Trap(TrapType.Saw, 2, 2), Trap(TrapType.Coin, 5, 1));
            string output = HostRun.Play("--user-dir " + dir + " --level " + level, "wait 4.5", "screen", "quit");

            Assert.Matches("(?s)State: LevelGeneration.*State: Build", output);
            Assert.Contains("text LevelName: Snowfield", output);
            Assert.Contains("text LevelAuthor: by Tester", output);
            Assert.Contains("  #######\n  #G.C..#\n  #.*,T.#\n  #1...*#\n  +######\n", output);
            Assert.Contains("tiles built: 36 (33 snow, 2 on a secondary tile)", output);
            Assert.Contains("trap Saw at (2,2) owner GameController", output);
            Assert.Contains("trap Coin at (5,1) owner GameController", output);
        }

        // A wall trap goes only on a wall whose tile ahead is open; in the run its arrows kill
        // whoever crosses their line, credited to the player who placed it.
        [Fact]
        public void WallTrapGoesOnAWallFacingOpenFloorAndItsArrowKills() {
            string dir = HostRun.UserDir(HostRun.OnlyTrap(TrapType.Arrow));
            string level = Level(dir, "Walls", LevelGeneration.TileSet.Normal, new[] { "#######", "#.....#", "#S....#", "#######" });
            string output = HostRun.Play("--user-dir " + dir + " --level " + level, "wait 6",
                "mouse 0 3 1", "mouse 0 0 1", "mouse 0 3 0", "wait 0.5", "screen", Ready, "wait 2.5", "key D", "wait 0.4", "key D", "wait 1", "screen", "wait 7", "screen", "quit");

            string[] screens = HostRun.Screens(output);
            Assert.Contains("trap Arrow at (3,0) owner Player", screens[0]);
            Assert.Single(screens[0].Split('\n'), l => l.StartsWith("trap "));
            Assert.Contains("player 1 Player at (3,1) alive", screens[1]);
            Assert.Contains("text ScoreRow(Clone): Player  0/5  killed by Player (Arrow Shooter)", screens[2]);
        }

        // A floor trap is refused on a safe zone and a wall, placed on floor; a level jump pad
        // throws the player two tiles on, into the saw, and the death is credited to the saw's owner. A saw placed as
        // the build opens leaves its tile free for the next saw, which replaces it.
        [Fact]
        public void FloorTrapGoesOnFloorAndJumpPadThrowsThePlayerIntoIt() {
            string dir = HostRun.UserDir(HostRun.OnlyTrap(TrapType.Saw));
            string level = Level(dir, "Gauntlet", LevelGeneration.TileSet.Normal,
                new[] { "#####", "##G##", "#s.##", "##.##", "##.##", "##.##", "##S##", "#####" }, Trap(TrapType.Jump, 2, 2));
            string output = HostRun.Play("--user-dir " + dir + " --level " + level, "wait 6",
                "mouse 0 1 5", "mouse 0 3 5", "mouse 0 2 5", "wait 0.5", "screen", Ready, "wait 2.5", "key W", "wait 1", "screen", "key W", "wait 4", "screen", "quit");

            string[] screens = HostRun.Screens(output);
            Assert.Contains("trap Saw at (2,5) owner Player", screens[0]);
            Assert.Equal(2, screens[0].Split('\n').Count(l => l.StartsWith("trap ")));
            Assert.Contains("player 1 Player at (2,4) alive", screens[1]);
            Assert.Contains("text ScoreRow(Clone): Player  0/5  killed by Player (Saw)", screens[2]);

            output = HostRun.Play("--user-dir " + dir + " --level " + level, "wait 3.1", "mouse 0 2 5", "wait 2", "mouse 0 2 5", "wait 0.5", "quit");
            Assert.Equal(2, output.Split("TrapPlaced: Saw").Length - 1);
        }

        // A magic bridge over water rises under the player, who crosses it to the goal.
        [Fact]
        public void MagicBridgeCarriesThePlayerOverWater() {
            string dir = HostRun.NewUserDir();
            string level = Level(dir, "Bridge", LevelGeneration.TileSet.Normal, new[] { "#######", "#S.~.G#", "#######" }, Trap(TrapType.MagicBridge, 3, 1));
            string output = HostRun.Play("--user-dir " + dir + " --level " + level,
                HostRun.Commands("wait 6", Ready, "wait 2.5", HostRun.Repeat("key D", 4, "0.5"), "screen", "quit"));
            Assert.Contains("player 1 Player at (5,1) finished", output);
        }

        // In the run a sword guard patrols its corridor (turning at its end) and a spear guard charges the player
        // it sees and kills on touch, credited to nobody; the next round puts both back on their tiles. The one
        // death counts one in Statistics.xml (guards kill nobody before they are first put on their tiles).
        // A spear guard whose charge has run its length kills nobody ahead of it; a sword guard walks its whole column.
        [Fact]
        public void GuardsPatrolChargeKillOnTouchAndComeBack() {
            string dir = HostRun.NewUserDir();
            string level = Level(dir, "Guards", LevelGeneration.TileSet.Normal,
                new[] { "#######", "#.....#", "#######", "#S....#", "#######" },
                Trap(TrapType.SwordGuardSpawner, 4, 3, 90f), Trap(TrapType.SpearGuardSpawner, 5, 1, 270f));
            string output = HostRun.Play("--user-dir " + dir + " --level " + level,
                "wait 6", Ready, "wait 2.5", "screen", "wait 1.5", "screen", "wait 5", "screen", "wait 2.5", "screen", "quit");

            string[] screens = HostRun.Screens(output);
            Assert.Contains("player 1 Player at (1,1) alive", screens[0]);
            Assert.Contains("guard SwordGuard at (5,3) alive", screens[0]);
            Assert.Contains("guard SpearGuard at (3,1) alive", screens[0]);
            Assert.Contains("player 1 Player at (1,1) dead", screens[1]);
            Assert.Contains("guard SwordGuard at (3,3) alive", screens[1]);
            Assert.Contains("guard SpearGuard at (1,1) alive", screens[1]);
            Assert.Contains("text ScoreRow(Clone): Player  0/5  died", screens[2]);
            Assert.Contains("round 2/15", output);
            Assert.Contains("guard SwordGuard at (4,3) alive", screens[3]);
            Assert.Contains("guard SpearGuard at (5,1) alive", screens[3]);
            Assert.Contains("<TotalDeaths>1</TotalDeaths>", File.ReadAllText(Path.Combine(dir, "Statistics.xml")));
            string charge = Level(dir, "Charge", LevelGeneration.TileSet.Normal,
                new[] { "#############", "###########.#", "###########.#", "###########.#", "####S.....#.#", "#.........#.#", "#############" },
                Trap(TrapType.SpearGuardSpawner, 1, 1, 90f), Trap(TrapType.SwordGuardSpawner, 11, 5, 180f));
            screens = HostRun.Screens(HostRun.Play("--user-dir " + dir + " --level " + charge, HostRun.Commands("wait 6", Ready, "wait 2.5",
                "key S|wait 0.4|key W|wait 0.4", HostRun.Repeat("key D", 5, "0.4"), "wait 1.5", "screen", "key S", "wait 1", "screen", "quit")));
            Assert.Contains("guard SpearGuard at (8,1) alive", screens[0]);
            Assert.Contains("guard SwordGuard at (11,4) alive", screens[0]);
            Assert.Contains("player 1 Player at (9,1) alive", screens[1]);
            Assert.Contains("guard SwordGuard at (11,5) alive", screens[1]);
        }
    }
}
