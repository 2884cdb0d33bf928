using Xunit;
using TrapType = TrapDefines.TrapType;

namespace Tests {
    public class WholeMatchTests {
        // A whole match with two local players on Frostbite (Guest 1 on the keyboard at (1,1), Guest 2 on pad 1 at
        // (6,1)), score limit 1, only saws dealt: Guest 1 places a saw in Guest 2's way and runs to the goal; Guest 2
        // dies on it, credited to Guest 1; the replay plays the round again; the podium names the winner.
        [Fact]
        public void TwoPlayersPlayAMatchToItsEnd() {
            string dir = HostRun.UserDir("<ScoreLimit>1</ScoreLimit><CoinsPerTurn>0</CoinsPerTurn>" + HostRun.OnlyTrap(TrapType.Saw));
            string[] script = HostRun.Commands("wait 6", "key Tab", "wait 0.2", HostRun.Repeat("key A", 7), HostRun.Repeat("key S", 7),
                HostRun.Repeat("key D", 6), HostRun.Repeat("key W", 3), "key Space", "wait 1", "screen", "key R", "pad 1 Action1", "wait 3",
                HostRun.Repeat("pad 1 DPadUp", 2, "0.4"), HostRun.Repeat("key W|wait 0.2", 5), "screen", "wait 3.8", "screen", "wait 1.5", "screen",
                "wait 6", "screen");
            string output = HostRun.Play("--user-dir " + dir + " --players 2 --level " + HostRun.ShippedLevel("Frostbite"), script);
            string[] screens = output.Split("-- screen at ");
            Assert.Contains("trap Saw at (6,3) owner Guest 1", screens[1]);
            Assert.Contains("player 1 Guest 1 at (1,6) finished", screens[2]);
            Assert.Contains("player 2 Guest 2 at (6,2) dead", screens[2]);
            Assert.Contains("player 1 Guest 1 at (1,1)", screens[3]);
            Assert.Contains("player 2 Guest 2 at (6,2) dead", screens[4]);
            Assert.Contains("player 1 Guest 1 at (1,3)", screens[4]);
            Assert.Contains("text ScoreRow(Clone): Guest 2  0/1  killed by Guest 1 (Saw)", screens[4]);
            Assert.Contains("text EndGameText: <size=48>The winner is</size> / <color=#FFFFFF>Guest 1</color>", screens[5]);
        }
    }
}
