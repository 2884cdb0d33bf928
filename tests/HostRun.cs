// Runs the program as the start does: options, then typed commands; returns what it printed.
using System;
using System.IO;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests {
    public static class HostRun {
        public static string NewUserDir() {
            string dir = Path.Combine(Path.GetTempPath(), "td-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Play(string args, params string[] commands) {
            var output = new StringBuilder();
            Action<string> previous = UnityEngine.Debug.Output;
            UnityEngine.Debug.Output = line => output.AppendLine(line);
            try {
                var game = new Host.Game(args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                foreach (string c in commands) {
                    if (game.Finished) break;
                    game.Execute(c);
                }
            } finally {
                UnityEngine.Debug.Output = previous;
            }
            return output.ToString();
        }
    }
}
