using Xunit;

namespace Tests {
    public class StartTests {
        [Fact]
        public void StartRunsFramesAndAnswersScreen() {
            string output = HostRun.Play("--user-dir " + HostRun.NewUserDir(), "wait 1", "screen", "quit");
            Assert.Contains("Scene loaded: Game", output);
            Assert.Contains("-- screen at 1.00 s", output);
            Assert.Contains("Application.Quit", output);
        }
    }
}
