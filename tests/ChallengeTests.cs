using System.IO;
using Xunit;

namespace Tests {
    public class ChallengeTests {
        // A locked level is refused; the first level deals only its own trap, finishing it shows the results and
        // saves the stars and best time to User.xml, which unlocks the next level.
        [Fact]
        public void ChallengeLevelIsPlayedToItsResultsAndItsStarsUnlockTheNext() {
            string dir = HostRun.NewUserDir();
            string locked = HostRun.Play("--user-dir " + dir + " --challenge Basics02", "wait 1");
            Assert.Contains("Challenge Basics02 is locked: it needs 1 stars, you have 0", locked);

            string output = HostRun.Play("--user-dir " + dir + " --challenge Basics01", "wait 3", "screen", "key Alpha1", "mouse 1 2 1",
                "mouse 0 2 1", "wait 0.5", "key R", "wait 2.5", "key D", "wait 2", "key D", "wait 4", "screen", "click Next", "wait 8", "screen");
            string[] screens = output.Split("-- screen at ");
            Assert.Contains("text LevelName: First Steps", screens[1]);
            Assert.Contains("text TrapName: JUMP PAD", screens[1]);
            Assert.Contains("text ChallengeTime: --.--", screens[1]);
            Assert.Contains("text CompletedText: ★ NEW Completed", screens[2]);
            Assert.Contains("text ChallengeTimeResult: ★ NEW Time", screens[2]);
            Assert.Contains("text LevelName: Mind the Gap", screens[3]);
            string user = File.ReadAllText(Path.Combine(dir, "User.xml"));
            Assert.Contains("<Name>First Steps</Name>", user);
            Assert.Contains("<TimeChallenge>true</TimeChallenge>", user);
            Assert.Contains("<BestTime>", user);
        }
    }
}
