// Runs the program as the start does, options then typed commands, and returns what it printed. Each run loads the
// program afresh (its own load context), so no static state carries over from an earlier run, as in a new process.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using Xunit;
using TrapType = TrapDefines.TrapType;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests {
    public static class HostRun {
        class FreshContext : AssemblyLoadContext {
            public FreshContext() : base(true) { }
            protected override Assembly Load(AssemblyName name) {
                string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return name.Name != "Tests" && File.Exists(path) && !name.Name.StartsWith("xunit") ? LoadFromAssemblyPath(path) : null;
            }
        }

        public static string NewUserDir() {
            string dir = Path.Combine(Path.GetTempPath(), "td-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // A new user folder whose User.xml holds the given custom game settings.
        public static string UserDir(string gameSettings) {
            string dir = NewUserDir();
            File.WriteAllText(Path.Combine(dir, "User.xml"),
                "<UserConfig><ConfigVersion>2</ConfigVersion><CustomGameSettings>" + gameSettings + "</CustomGameSettings></UserConfig>");
            return dir;
        }

        // Game settings that deal only the given traps.
        public static string OnlyTrap(params TrapType[] traps) {
            return "<TrapsConfiguration>" + string.Concat(Enum.GetValues(typeof(TrapType)).Cast<TrapType>()
                .Select(t => "<TrapSetting>" + (traps.Contains(t) ? "Normal" : "Off") + "</TrapSetting>")) + "</TrapsConfiguration>";
        }

        // A level shipped in StreamingAssets/Levels, by its name.
        public static string ShippedLevel(string name) {
            return Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "Levels", name + ".lvl");
        }

        // Commands written with '|' between them, one command list.
        public static string[] Commands(params string[] lines) {
            return lines.SelectMany(l => l.Split('|')).ToArray();
        }

        // The command given times over, each followed by a wait of the seconds given.
        public static string Repeat(string command, int times, string seconds = "0.2") {
            return string.Join("|wait " + seconds + "|", Enumerable.Repeat(command, times)) + "|wait " + seconds;
        }

        // What each `screen` printed, in order.
        public static string[] Screens(string output) {
            return output.Split("-- screen at ").Skip(1).ToArray();
        }

        public static string Play(string args, params string[] commands) {
            var output = new StringBuilder();
            var context = new FreshContext();
            try {
                Assembly host = context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
                Assembly stubs = context.LoadFromAssemblyName(new AssemblyName("Stubs"));
                stubs.GetType("UnityEngine.Debug").GetField("Output").SetValue(null, (Action<string>)(line => output.AppendLine(line)));
                if (args.Split(' ').Contains("-exhibit")) { // the game reads it from the command line, which this process lacks
                    context.LoadFromAssemblyName(new AssemblyName("TIAD")).GetType("com.lordelix.TIAD.ExhibitMode").GetProperty("Enabled").SetValue(null, true);
                }
                Type gameType = host.GetType("Host.Game");
                object game;
                try {
                    game = Activator.CreateInstance(gameType, new object[] { args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) });
                } catch (TargetInvocationException e) {
                    throw e.InnerException;
                }
                foreach (string c in commands) {
                    if ((bool)gameType.GetProperty("Finished").GetValue(game)) break;
                    gameType.GetMethod("Execute").Invoke(game, new object[] { c });
                }
            } finally {
                context.Unload();
            }
            return output.ToString();
        }
    }
}
