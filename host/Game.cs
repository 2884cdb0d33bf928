// The host's run: options, the first scene, typed commands and the `screen` print-out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host {
    public class Game {
        public const string Usage = "usage: host [--scene Game|Lobby|Editor] [--players N] [--level FILE] [--challenge NAME] " +
                                    "[--seed N] [--user-dir DIR] [--steam NAME] [--exhibit]";
        public readonly Dictionary<string, string> Options = new Dictionary<string, string>();
        public bool Finished { get { return Engine.QuitRequested; } }

        public Game(string[] args) {
            for (int i = 0; i < args.Length; i++) {
                string a = args[i];
                if (!a.StartsWith("--")) throw new ArgumentException("unknown argument " + a);
                bool flag = a == "--exhibit";
                if (!flag && i + 1 >= args.Length) throw new ArgumentException(a + " needs a value");
                Options[a.Substring(2)] = flag ? "" : args[++i];
            }
            Engine.Reset();
            UnityEngine.Random.InitState(int.Parse(Option("seed", "1")));
            Application.persistentDataPath = Path.GetFullPath(Option("user-dir", "user"));
            Scenes.Register(this);
            SceneManager.LoadNow(Option("scene", "Game"));
        }

        public string Option(string name, string fallback) {
            string v;
            return Options.TryGetValue(name, out v) ? v : fallback;
        }

        static float Seconds(string[] w, int i) {
            return w.Length > i ? float.Parse(w[i], CultureInfo.InvariantCulture) : Engine.FrameTime;
        }

        public void Execute(string line) {
            string[] w = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#")) return;
            Debug.Output("> " + line.Trim());
            try {
                switch (w[0]) {
                    case "wait": Engine.Run(Seconds(w, 1)); break;
                    case "key": Hold((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true), Seconds(w, 2)); break;
                    case "screen": Screen(); break;
                    case "quit": Application.Quit(); break;
                    default: Debug.Output("unknown command: " + w[0]); break;
                }
            } catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException) {
                Debug.Output("bad command: " + line.Trim() + " (" + e.Message + ")");
            }
        }

        void Hold(KeyCode key, float seconds) {
            Input.SetKey(key, true);
            Engine.Run(seconds);
            Input.SetKey(key, false);
            Engine.Step();
        }

        void Screen() {
            Debug.Output("-- screen at " + Time.time.ToString("F2", CultureInfo.InvariantCulture) + " s, scene " + SceneManager.GetActiveScene().name);
            foreach (GameObject go in Engine.AllSceneObjects()) {
                if (!go.activeInHierarchy) continue;
                foreach (Text t in go.GetComponents<Text>()) {
                    if (t.enabled && !string.IsNullOrEmpty(t.text)) Debug.Output("text " + go.name + ": " + t.text.Replace("\n", " / "));
                }
            }
        }
    }
}
