// The host's run: options, the first scene, typed commands and the `screen` print-out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using com.lordelix.TIAD;
using com.lordelix.TIAD.UI;
using InControl;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host {
    public class Game {
        public const string Usage = "usage: host [--scene Game|Lobby|Editor] [--players N] [--level FILE] [--challenge NAME] " +
                                    "[--seed N] [--user-dir DIR] [--steam NAME] [-exhibit]";
        public readonly Dictionary<string, string> Options = new Dictionary<string, string>();
        public bool Finished { get { return Engine.QuitRequested; } }

        public Game(string[] args) {
            for (int i = 0; i < args.Length; i++) {
                string a = args[i];
                if (a == "-exhibit") continue; // the game's own flag: ExhibitMode reads it from the command line
                if (!a.StartsWith("--")) throw new ArgumentException("unknown argument " + a);
                if (i + 1 >= args.Length) throw new ArgumentException(a + " needs a value");
                Options[a.Substring(2)] = args[++i];
            }
            Engine.Reset();
            foreach (InputDevice pad in InputManager.Devices.ToArray()) InputManager.DetachDevice(pad);
            UnityEngine.Random.InitState(int.Parse(Option("seed", "1")));
            Application.persistentDataPath = Path.GetFullPath(Option("user-dir", "user"));
            SteamManager.Init(Option("steam", null));
            Scenes.Register(this);
            Scenes.RegisterAssets(this);
            SceneManager.LoadNow(Option("scene", "Game"));
        }

        public string Option(string name, string fallback) {
            string v;
            return Options.TryGetValue(name, out v) ? v : fallback;
        }

        static float Seconds(string[] words, int i) {
            return words.Length > i ? float.Parse(words[i], CultureInfo.InvariantCulture) : Engine.FrameTime;
        }

        public void Execute(string line) {
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) return;
            Debug.Output("> " + line.Trim());
            try {
                switch (words[0]) {
                    case "wait": Engine.Run(Seconds(words, 1)); break;
                    case "key": Hold(words[1].Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k, true)).ToArray(), Seconds(words, 2)); break;
                    case "pad": Pad(int.Parse(words[1]), (InputControlType)Enum.Parse(typeof(InputControlType), words[2], true), Seconds(words, 3)); break;
                    case "mouse": Mouse(words); break;
                    case "click": Click(words[1]); break;
                    case "type": Type(words[1], string.Join(" ", words.Skip(2))); break;
                    case "screen": Screen(); break;
                    case "quit": Application.Quit(); break;
                    default: Debug.Output("unknown command: " + words[0]); break;
                }
            } catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException) {
                Debug.Output("bad command: " + line.Trim() + " (" + e.Message + ")");
            }
        }

        static float Float(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        static GameObject Named(string name) {
            return Engine.AllSceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        void Pad(int number, InputControlType control, float seconds) {
            InputDevice pad = InputManager.Devices[number - 1];
            pad.SetControl(control, 1f);
            Engine.Run(seconds);
            pad.SetControl(control, 0f);
            Engine.Step();
        }

        // The mouse over a point of the level (height 0), button held for the time given; `mouse B X Z X2 Z2 [S]` drags:
        // the button goes down over X,Z, the pointer moves to X2,Z2 while it is held, then it comes up.
        void Mouse(string[] words) {
            KeyCode button = KeyCode.Mouse0 + int.Parse(words[1]);
            bool drag = words.Length > 5;
            Pointer(words[2], words[3]);
            if (drag) {
                Input.SetKey(button, true);
                Engine.Step();
                Pointer(words[4], words[5]);
            }
            Hold(new[] { button }, Seconds(words, drag ? 6 : 4));
        }

        static void Pointer(string x, string z) {
            Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(Float(x), 0f, Float(z)));
        }

        void Click(string name) {
            GameObject go = Named(name);
            Button button = go == null ? null : go.GetComponent<Button>();
            if (button == null || !button.enabled || !button.IsInteractable()) {
                Debug.Output("no button " + name + " to click");
                return;
            }
            button.onClick.Invoke();
            Engine.Step();
        }

        // Text into an input field, or the option so worded chosen on a dropdown.
        void Type(string name, string text) {
            GameObject go = Named(name);
            InputField field = go == null ? null : go.GetComponent<InputField>();
            Dropdown dropdown = go == null ? null : go.GetComponent<Dropdown>();
            int option = dropdown == null ? -1 : dropdown.options.FindIndex(o => o.text == text);
            if (field == null && option < 0) {
                Debug.Output("no input field or dropdown option " + text + " on " + name);
                return;
            }
            if (field != null) field.text = text;
            else dropdown.value = option;
            Engine.Step();
        }

        // The keys held together (e.g. LeftShift+F2) for the time given.
        void Hold(KeyCode[] keys, float seconds) {
            foreach (KeyCode key in keys) Input.SetKey(key, true);
            Engine.Run(seconds);
            foreach (KeyCode key in keys) Input.SetKey(key, false);
            Engine.Step();
        }

        // What the player would see: the texts showing (with the players' rows' pips and coins), the level with players
        // and traps, each player's state.
        void Screen() {
            Debug.Output("-- screen at " + Time.time.ToString("F2", CultureInfo.InvariantCulture) + " s, scene " + SceneManager.GetActiveScene().name);
            foreach (GameObject go in Engine.AllSceneObjects()) {
                if (!go.activeInHierarchy || go.GetComponentsInParent<CanvasGroup>().Any(g => g.enabled && g.alpha <= 0f)) continue;
                foreach (Text t in go.GetComponents<Text>()) {
                    if (t.enabled && !string.IsNullOrEmpty(t.text)) Debug.Output("text " + go.name + ": " + t.text.Replace("\n", " / "));
                }
                if (go.GetComponent<PlayerInfoPanel>() != null) Debug.Output(GameUI.Row(go.transform));
            }
            foreach (string label in GUI.DrawnLabels) Debug.Output("label: " + label);
            Debug.Output(Player.Camera());
            LevelGeneration level = LevelGeneration.Instance;
            if (level != null && level.LevelExists()) PrintLevel(level);
            Extras.Screen();
        }

        static string Cell(Vector3 p) {
            return "(" + Mathf.RoundToInt(p.x) + "," + Mathf.RoundToInt(p.z) + ")";
        }

        void PrintLevel(LevelGeneration level) {
            byte[,] bytes = LevelGeneration.LoadedLevelBytes;
            int height = bytes.GetLength(0), width = bytes.GetLength(1);
            char[][] rows = Enumerable.Range(0, height).Select(y => Enumerable.Range(0, width).Select(x => bytes[y, x] == 255 ? ' ' : TileChars[Math.Min(bytes[y, x], TileChars.Length - 1)]).ToArray()).ToArray();
            GameObject[] players = Engine.AllSceneObjects().Where(g => g.activeInHierarchy && g.GetComponent<CharacterMovement>() != null).ToArray();
            BaseTrap[] traps = UnityEngine.Object.FindObjectsOfType<BaseTrap>();
            BuildPlacementObject[] ghosts = UnityEngine.Object.FindObjectsOfType<BuildPlacementObject>();
            foreach (BaseTrap trap in traps) Mark(rows, height, trap.transform.position, '*');
            foreach (BuildPlacementObject ghost in ghosts) Mark(rows, height, ghost.transform.position, '+');
            for (int i = 0; i < players.Length; i++) Mark(rows, height, players[i].transform.position, Tags.IsNPC(players[i]) ? 'N' : (char)('1' + i));
            Debug.Output("level " + System.IO.Path.GetFileNameWithoutExtension(LevelGeneration.CurrentLevelFilePath) + " " + width + "x" + height + " (x right, z up; #wall .floor G goal S spawn L lava ~water blank hole * trap + trap being placed N guard digits players)");
            for (int y = 0; y < height; y++) Debug.Output("  " + new string(rows[y]));
            Debug.Output(Level.Built());
            CharacterGameState run = UnityEngine.Object.FindObjectOfType<CharacterGameState>();
            var finished = run == null || GameController.Instance.GetActiveState() <= GameController.GameState.Countdown ? null : (List<GameObject>)Build.Get(run, "finishedPlayers");
            for (int i = 0; i < players.Length; i++) {
                GameObject p = players[i];
                CharacterMovement move = p.GetComponent<CharacterMovement>();
                PlayerScore score = p.GetComponent<PlayerScore>();
                PlayerCoinCollection coins = p.GetComponent<PlayerCoinCollection>();
                CharacterCustomise look = p.GetComponent<CharacterCustomise>();
                string state = move.Dead ? "dead" : finished != null && finished.Contains(p) ? "finished" : "alive";
                Debug.Output((Tags.IsNPC(p) ? "guard " : "player " + (i + 1) + " ") + p.name + " at " + Cell(p.transform.position) + " " + state +
                             (score != null ? " score " + score.Score : "") + (coins != null ? " coins " + coins.CoinsCollected : "") +
                             (look != null ? " hat " + look.HatType + " body " + look.BodyColor + " legs " + look.LegColor + " skin " + look.SkinColor : ""));
            }
            foreach (BuildPlacementObject ghost in ghosts) {
                Debug.Output("placing " + ghost.name.Replace("(Clone)", "") + " at " + Cell(ghost.transform.position) + " facing " + Mathf.RoundToInt(ghost.transform.eulerAngles.y));
            }
            foreach (BaseTrap trap in traps) {
                Debug.Output("trap " + trap.TrapType + " at " + Cell(trap.transform.position) + (trap.Owner != null ? " owner " + trap.Owner.gameObject.name : ""));
            }
        }

        // The level's tiles by their byte, as `screen` prints them (the last for any other tile).
        public const string TileChars = "#.CGSLs~,T?";

        static void Mark(char[][] rows, int height, Vector3 p, char c) {
            int x = Mathf.RoundToInt(p.x), y = height - Mathf.RoundToInt(p.z) - 1;
            if (y >= 0 && y < rows.Length && x >= 0 && x < rows[y].Length) rows[y][x] = c;
        }
    }
}
