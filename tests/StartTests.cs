using System.IO;
using Xunit;

namespace Tests {
    public class StartTests {
        // The configs load; User.xml is created with four Guest profiles, read back on the next start, and a
        // broken one is logged and replaced; with Steam the cloud copy comes first.
        [Fact]
        public void UserConfigIsCreatedReadBackAndResetWhenBroken() {
            string dir = HostRun.NewUserDir();
            string user = Path.Combine(dir, "User.xml");
            string first = HostRun.Play("--user-dir " + dir, "wait 0.5", "quit");
            Assert.Contains("Running Trapper's Delight version", first);
            Assert.DoesNotContain("Exception", first);
            string created = File.ReadAllText(user);
            for (int i = 1; i <= 4; i++) Assert.Contains("<PlayerName>Guest " + i + "</PlayerName>", created);

            File.WriteAllText(user, created.Replace("<PlayerName>Guest 2</PlayerName>", "<PlayerName>Alice</PlayerName>"));
            HostRun.Play("--user-dir " + dir, "wait 0.5", "quit");
            Assert.Contains("<PlayerName>Alice</PlayerName>", File.ReadAllText(user));

            File.WriteAllText(user, "<UserConfig><Game>broken");
            string broken = HostRun.Play("--user-dir " + dir, "wait 0.5", "quit");
            Assert.Contains("Resetting config", broken);
            Assert.Contains("<PlayerName>Guest 2</PlayerName>", File.ReadAllText(user));

            // With Steam the cloud copy is read first and both copies are written back.
            string cloud = Path.Combine(dir, "steam_remote", "User.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(cloud));
            File.WriteAllText(cloud, File.ReadAllText(user).Replace("<PlayerName>Guest 3</PlayerName>", "<PlayerName>Cloudy</PlayerName>"));
            HostRun.Play("--user-dir " + dir + " --steam Alice", "wait 0.5", "quit");
            Assert.Contains("<PlayerName>Cloudy</PlayerName>", File.ReadAllText(user));
        }
    }
}
