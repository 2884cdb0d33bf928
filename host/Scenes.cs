// What the Unity scenes held, built in code: one builder per scene name. Systems every scene needs are in Common.
using System.Collections.Generic;
using com.lordelix.TIAD;
using com.lordelix.TIAD.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Host {
    public static class Scenes {
        public static void Register(Game game) {
            SceneManager.Builders.Clear();
            SceneManager.Builders.Add(new KeyValuePair<string, System.Action>("Game", () => BuildGame(game)));
            SceneManager.Builders.Add(new KeyValuePair<string, System.Action>("Lobby", () => Lobby.Scene(game)));
            SceneManager.Builders.Add(new KeyValuePair<string, System.Action>("Editor", () => Editor.Scene(game)));
        }

        // Assets that live for the whole run: built before the first scene.
        public static void RegisterAssets(Game game) {
            Player.Register(game);
            Extras.Register();
            Level.Register();
        }

        static void BuildGame(Game game) {
            Canvas canvas = Common();
            string challenge = game.Option("challenge", null);
            if (challenge != null) Build.Add<ChallengeChoice>(Build.Object("ChallengeChoice"), "levelName", challenge);
            GameObject gc = Controller<GameController>();
            GameStates(gc);
            Level.AddToScene(game, gc);
            Player.AddToScene(game, gc);
            GameUI.AddToScene(gc, canvas);
            Extras.AddToScene(gc, canvas);
        }

        // The GameController object: its PhotonView and the controller, whose state changes are printed.
        public static GameObject Controller<T>() where T : GameController {
            GameObject gc = Build.Object("GameController");
            gc.AddComponent<PhotonView>();
            gc.AddComponent<T>().OnStateChanged += state => Debug.Output("State: " + state);
            return gc;
        }

        // Every state of a match (and of the editor's test-play) beside the controller.
        public static void GameStates(GameObject gc) {
            gc.AddComponent<LevelGenGameState>();
            gc.AddComponent<BuildGameState>();
            gc.AddComponent<CountdownGameState>();
            gc.AddComponent<CharacterGameState>();
            gc.AddComponent<ReplayGameState>();
            gc.AddComponent<EndGameState>();
            gc.AddComponent<ChallengeResultsGameState>();
        }

        // Config, input, sound, screen wipe, chat and the other services the states call without checking.
        public static Canvas Common() {
            GameObject config = Build.Object("ConfigLoader");
            Build.Add<ConfigLoader>(config,
                "gameConfigFile", Resources.Load<TextAsset>("GameConfig"),
                "trapPresetsConfigFile", Resources.Load<TextAsset>("TrapPresets"),
                "challengeLevelsFile", Resources.Load<TextAsset>("ChallengeLevels"));
            Build.Object("EventSystem").AddComponent<EventSystem>();
            Build.Object("GameInputUpdater").AddComponent<GameInputUpdater>();

            GameObject cam = Build.Object("Main Camera");
            cam.tag = "MainCamera";
            cam.transform.position = new Vector3(0f, 12f, -8f);
            cam.transform.LookAt(Vector3.zero);
            cam.AddComponent<Camera>();
            cam.AddComponent<AudioListener>();

            GameObject music = Build.Object("Music");
            music.AddComponent<AudioSource>();
            music.AddComponent<MusicController>();

            GameObject sounds = Build.Object("UISounds");
            var configured = new List<UISoundsManager.SoundConfiguration>();
            foreach (UISoundsManager.SoundType type in System.Enum.GetValues(typeof(UISoundsManager.SoundType))) {
                AudioSource source = Build.Object(type.ToString(), sounds.transform).AddComponent<AudioSource>();
                source.clip = new AudioClip(type.ToString(), 0.3f);
                configured.Add(new UISoundsManager.SoundConfiguration { type = type, sound = source });
            }
            Build.Add<UISoundsManager>(sounds, "configuredSounds", configured.ToArray());
            GameObject removal = Build.Object("TrapRemovalManager");
            removal.AddComponent<PhotonView>();
            removal.AddComponent<TrapRemovalManager>();

            Canvas canvas = Build.Object("Canvas").AddComponent<Canvas>();
            GameObject wipe = Build.Object("ScreenWipe", canvas.transform);
            Build.Add<ScreenWipe>(wipe, "canvasGroup", Build.Group(wipe), "messageText", Build.Text(wipe.transform, "WipeMessage"));
            GameObject chat = Build.Object("Chat", canvas.transform);
            Build.Add<ChatSystem>(chat, "chatText", Build.Text(chat.transform, "ChatText"));
            GameObject tutorial = Build.Object("Tutorial", canvas.transform);
            Build.Add<TutorialSystem>(tutorial, "tutorialText", Build.Text(Build.Object("Tip", tutorial.transform).transform, "TipText"));
            return canvas;
        }
    }

    // What the challenge menu did before a match: pick the level by name or file, if the user's stars unlock it.
    // Added after ConfigLoader, so it wakes after the config is read.
    public class ChallengeChoice : MonoBehaviour {
        public string levelName;

        void Awake() {
            int stars = Config.User.ChallengeLevels.GetTotalCollectedStarCount();
            foreach (ChallengeLevelsXML.Group group in Config.ChallengeLevels.Groups) {
                foreach (ChallengeLevelsXML.Level level in group.Levels) {
                    if (level.Name != levelName && level.File != levelName) continue;
                    if (level.StarRequirement > stars) {
                        Debug.Log("Challenge " + levelName + " is locked: it needs " + level.StarRequirement + " stars, you have " + stars);
                        Application.Quit();
                    } else {
                        CurrentChallengeData.SetChallengeLevel(level);
                    }
                    return;
                }
            }
            Debug.Log("No challenge level " + levelName);
            Application.Quit();
        }
    }
}
