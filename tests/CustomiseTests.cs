using System.IO;
using Xunit;

namespace Tests {
    public class CustomiseTests {
        // J17: each local player's profile in User.xml (name, hat, colours) is put on their avatar and kept in User.xml.
        [Fact]
        public void LocalProfilesDressTheAvatarsAndStaySaved() {
            string dir = HostRun.NewUserDir();
            string user = Path.Combine(dir, "User.xml");
            File.WriteAllText(user, "<UserConfig><ConfigVersion>2</ConfigVersion><LocalPlayers><Players>" +
                "<PlayerConfig><PlayerName>Alice</PlayerName><HatTypeIndex>2</HatTypeIndex><BodyColourIndex>5</BodyColourIndex>" +
                "<LegColourIndex>1</LegColourIndex><SkinColourIndex>3</SkinColourIndex></PlayerConfig>" +
                "<PlayerConfig><PlayerName>Bob</PlayerName><HatTypeIndex>1</HatTypeIndex><BodyColourIndex>7</BodyColourIndex></PlayerConfig>" +
                "</Players></LocalPlayers></UserConfig>");
            string output = HostRun.Play("--user-dir " + dir + " --players 2", "wait 4", "screen");
            Assert.Matches(@"player 1 Alice at \(\d,\d\) alive score 0 coins 0 hat 2 body 5 legs 1 skin 3", output);
            Assert.Matches(@"player 2 Bob at \(\d,\d\) alive score 0 coins 0 hat 1 body 7 legs 0 skin 0", output);
            string saved = File.ReadAllText(user);
            Assert.Matches(@"<PlayerName>Alice</PlayerName>\s*<HatTypeIndex>2</HatTypeIndex>", saved);
            Assert.Contains("<BodyColourIndex>7</BodyColourIndex>", saved);
        }
    }
}
