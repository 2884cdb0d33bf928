// The parts every play scene holds beside the match: pause menu, exhibit mode, screenshots and version, quality,
// sound, chat input and the bomb's explosions (the level's pool holds them).
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using com.lordelix.TIAD;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host {
    public static class Extras {
        // The bomb's explosions (its explosion and trapExplosion fields), pooled by the scene's NetworkedPoolSystem.
        public static GameObject Explosion, TrapExplosion;

        static readonly string[] Videos = { "Build_Your_Traps", "Race_To_The_Goal", "Bombs_Away" };
        static Light sun;
        static Renderer water;

        // Once per run, before the level's pool takes the explosions: attract videos, explosions and the sound print.
        public static void Register() {
            foreach (string video in Videos) {
                Resources.Register("Video/" + video, new MovieTexture { name = video, audioClip = new AudioClip(video, 4f) });
            }
            Explosion = Effect("Effects/Explosion", 1f);
            TrapExplosion = Effect("Effects/TrapExplosion", 0.5f);
            string last = null;
            float lastTime = 0f;
            AudioSource.Started = source => {
                if (source.clip == null) return;
                // One line for a clip repeated within a second (a level's tiles whooshing in, footsteps).
                bool repeat = source.clip.name == last && Time.unscaledTime - lastTime < 1f;
                last = source.clip.name;
                lastTime = Time.unscaledTime;
                if (!repeat) Debug.Output("Sound: " + source.clip.name + (source.loop ? " (loop)" : ""));
            };
        }

        static GameObject Effect(string path, float seconds) {
            return Build.Prefab(path, go => {
                go.AddComponent<PhotonView>();
                go.AddComponent<ParticleSystem>().startLifetime = seconds;
                go.AddComponent<AudioSource>().clip = new AudioClip(go.name, seconds);
                go.AddComponent<PooledParticle>();
                go.AddComponent<ParticleStopAction>();
            });
        }

        public static void AddToScene(GameObject gameController, Canvas canvas) {
            bool lobby = gameController.GetComponent<LobbyGameController>() != null;
            Transform ui = canvas.transform;
            GameObject tools = Build.Object("Tools");
            Screenshot screenshot = tools.AddComponent<Screenshot>();
            tools.AddComponent<PosterScreenshot>();
            tools.AddComponent<VersionNumber>();
            Build.Add<DisableOnMobile>(tools, "componentTarget", screenshot, "destroy", true);
            PauseMenu(ui);
            Graphics();
            Sound();
            if (gameController.GetComponent<EditorGameController>() == null) Exhibit(ui, !lobby);

            // The chat line: what is typed is sent as the local player's chat message.
            InputField chat = Build.Field(ui, "ChatInput");
            chat.onValueChanged.AddListener(text => {
                NetPlayer player = NetPlayer.GetLocalNetPlayer();
                if (text == "" || player == null) return;
                player.SendChatMessage(text);
                chat.text = "";
            });
        }

        // The pause menu (Esc or Start): resume, controller reassignment, help, lobby, exit and quality; the help page
        // and the host's player list beside it.
        static void PauseMenu(Transform ui) {
            GameObject pause = Build.Object("Pause", ui);
            GameObject menu = GameUI.Panel("PauseMenu", pause.transform, false);
            CanvasGroup group = Build.Group(menu, 0f);
            GameObject main = GameUI.Panel("PauseButtons", menu.transform);
            Build.Add<UIPlatformScaling>(main, "rectScalar", new Vector2(1.5f, 1.5f));
            Transform m = main.transform;
            Button resume = Build.Button(m, "Resume", label: "Resume"), reassign = Build.Button(m, "Reassign", label: "Reassign controllers"),
                help = Build.Button(m, "Help", label: "Help"), lobby = Build.Button(m, "Lobby", label: "Back to lobby"),
                exit = Build.Button(m, "Exit", label: "Exit to menu"), quality = Build.Button(m, "Quality");
            exit.gameObject.AddComponent<HideOnExhibitMode>();
            QualityController qualityController = Build.Add<QualityController>(quality.gameObject, "buttonText", Build.Text(quality.transform, "QualityLabel"));
            quality.onClick.AddListener(qualityController.SetNextQuality);
            Button[] order = { resume, reassign, help, lobby, exit, quality };
            for (int i = 0; i < order.Length; i++) {
                order[i].navigation = new Navigation {
                    selectOnUp = order[(i + order.Length - 1) % order.Length], selectOnDown = order[(i + 1) % order.Length]
                };
            }

            GameObject reassignMenu = GameUI.Panel("ReassignMenu", menu.transform, false);
            var slots = new ReassignControllerUIPanel[4];
            for (int i = 0; i < 4; i++) {
                GameObject slot = GameUI.Panel("Slot" + (i + 1), reassignMenu.transform);
                Build.Text(slot.transform, "SlotButton", "Press " + "ABXY"[i]);
                slots[i] = Build.Add<ReassignControllerUIPanel>(slot, "playerText", Build.Text(slot.transform, "SlotPlayer"),
                    "statusText", Build.Text(slot.transform, "SlotStatus"));
            }
            GameObject hint = Build.Text(reassignMenu.transform, "ReassignHint", "Controllers changed: press your button to take your player").gameObject;
            hint.SetActive(false);

            GameObject helpPage = GameUI.Panel("HelpPage", pause.transform);
            Build.Text(helpPage.transform, "HelpText", "Build: Tab picks a trap, WASD or arrows move it, Q/E or Z/X turn it, Space places it, R readies. " +
                "Run: WASD or arrows step one tile, reach the goal; hold G to give up. Esc: menu. F2: screenshot. F7: version.");
            HelpPage page = Build.Add<HelpPage>(helpPage, "backButton", Build.Button(helpPage.transform, "HelpBack", label: "Back"));
            helpPage.SetActive(false);
            GameObject admin = GameUI.Panel("PlayerAdmin", pause.transform, false);
            PlayerAdmin playerAdmin = Build.Add<PlayerAdmin>(admin, "playersText", Build.Text(admin.transform, "PlayersList"));

            Build.Add<PausePanel>(pause, "canvasGroup", group, "resumeButton", resume, "reassignButton", reassign,
                "helpButton", help, "exitButton", exit, "lobbyButton", lobby, "mainContainer", main, "reassignContainer", reassignMenu,
                "reassignControllerPanels", slots, "reassignText", hint, "helpPage", page, "playerAdmin", playerAdmin);
        }

        // Quality-dependent parts: the sun's light is off at the lowest level, the water falls back to a plain material
        // below Medium. They take the level the scene starts with.
        static void Graphics() {
            GameObject sunObject = Build.Object("Sun");
            sun = sunObject.AddComponent<Light>();
            Build.Add<QualityDisable>(sunObject, "components", new Behaviour[] { sun },
                "qualityConfig", new[] { new QualityDisable.QualityConfig { qualityIndex = 0, enabled = false } });
            GameObject waterObject = Build.Object("WaterSurface");
            water = waterObject.AddComponent<MeshRenderer>();
            water.sharedMaterial = new Material { name = "WaterReflective" };
            Build.Add<QualityMaterialChange>(waterObject, "fallbackMaterial", new Material { name = "WaterPlain" });
        }

        // Music themes on the scene's MusicController; ambient loops whose volume follows the listener's distance to
        // lava, water and trees (the tiles carry the soundscape sources, see Level).
        static void Sound() {
            Build.Set(UnityEngine.Object.FindObjectOfType<MusicController>(), "themes", Enum.GetValues(typeof(MusicController.MusicThemes))
                .Cast<MusicController.MusicThemes>().Where(t => t != MusicController.MusicThemes.None)
                .Select(t => new MusicController.ThemeClip { theme = t, clip = new AudioClip("Music" + t, 90f) }).ToArray());
            var scapes = new[] { SoundscapeManager.SoundScape.Lava, SoundscapeManager.SoundScape.Water, SoundscapeManager.SoundScape.Tree };
            Build.Add<SoundscapeManager>(Build.Object("Soundscape"), "soundscapes", scapes.Select(s => new SoundscapeManager.SoundScapeConfig {
                type = s, sound = new AudioClip("Ambient" + s, 10f), minimumDistance = 1f, maximumDistance = 6f, maxVolume = 0.8f
            }).ToArray());
        }

        // Exhibit mode (-exhibit): the AFK timer (back to the lobby from a match; the attract videos in the lobby until
        // a pad is touched) and the banner shown only then. Without -exhibit the timer removes itself.
        static void Exhibit(Transform ui, bool returnToLobby) {
            GameObject afk = Build.Object("ExhibitAFK");
            ExhibitAFKDetection detection = Build.Add<ExhibitAFKDetection>(afk, "autoReturnToLobby", returnToLobby,
                "onAFKAction", new UnityEvent(), "onReturnedAction", new UnityEvent());
            Build.Add<HideOnExhibitMode>(Build.Text(ui, "ExhibitBanner", "Pick up a controller and play!").gameObject, "inverted", true);
            if (returnToLobby) return;

            GameObject attract = GameUI.Panel("Attractor", ui);
            CanvasGroup group = Build.Group(attract, 0f);
            GameObject screen = GameUI.Panel("Video", attract.transform);
            PlayVideo video = Build.Add<PlayVideo>(screen, "image", screen.AddComponent<RawImage>(), "looping", false);
            Type videoType = typeof(AttractorVideo).GetNestedType("Video", System.Reflection.BindingFlags.NonPublic);
            Array videos = Array.CreateInstance(videoType, Videos.Length);
            for (int i = 0; i < Videos.Length; i++) {
                object v = Activator.CreateInstance(videoType, true);
                Build.Set(v, "fileName", Videos[i]);
                Build.Set(v, "text", Videos[i].Replace('_', ' ').ToUpper());
                videos.SetValue(v, i);
            }
            AttractorVideo attractor = Build.Add<AttractorVideo>(attract, "videos", videos, "canvasGroup", group,
                "videoText", Build.Text(attract.transform, "VideoText"), "video", video);
            attract.SetActive(false);
            ((UnityEvent)Build.Get(detection, "onAFKAction")).AddListener(attractor.Play);
            ((UnityEvent)Build.Get(detection, "onReturnedAction")).AddListener(attractor.Stop);
        }

        // What `screen` adds: the sounds playing with their volumes, and the quality level with its effects.
        public static void Screen() {
            var playing = Engine.AllSceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<AudioSource>())
                .Where(s => s.isPlaying).Select(s => s.clip.name + " " + s.volume.ToString("F2", CultureInfo.InvariantCulture));
            Debug.Output("sounds: " + string.Join(", ", playing));
            Debug.Output("graphics: " + QualitySettings.names[QualitySettings.GetQualityLevel()] + " quality, sun light " +
                (sun.enabled ? "on" : "off") + ", water " + water.sharedMaterial.name +
                ", grass props " + GameObject.FindGameObjectsWithTag(Tags.Foliage).Sum(f => f.transform.childCount));
        }
    }

    // The explosion's particle system as Unity runs it: it plays (with its sound) when the pool hands the object out,
    // and its stop action deactivates the object once the particles are done or were stopped, so the pool can reuse it.
    public class ParticleStopAction : MonoBehaviour {
        void OnEnable() {
            StartCoroutine(Play());
        }

        IEnumerator Play() {
            yield return null;
            ParticleSystem particles = GetComponent<ParticleSystem>();
            particles.Play();
            GetComponent<AudioSource>().Play();
            Vector3 p = transform.position;
            Debug.Output("Effect: " + name + " at (" + Mathf.RoundToInt(p.x) + "," + Mathf.RoundToInt(p.z) + ")");
            for (float t = 0f; t < particles.startLifetime && particles.isPlaying; t += Time.deltaTime) yield return null;
            gameObject.SetActive(false);
        }
    }
}
