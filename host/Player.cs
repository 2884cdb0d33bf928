// The player prefab with every player component, the hats, and the scene's spawner and camera rig.
using com.lordelix.TIAD;
using com.lordelix.TIAD.statistics;
using InControl;
using UnityEngine;

namespace Host {
    public static class Player {
        static GameObject prefab;

        static int Players(Game game) { return int.Parse(game.Option("players", "1")); }

        // The pads of players 2..N, the hats and the avatar.
        public static void Register(Game game) {
            for (int i = 1; i < Players(game); i++) InputManager.AttachDevice(new InputDevice("Pad " + i));
            Build.Asset<HatDefines>("Hats/HatDefines", defines => Build.Set(defines, "hats", new[] {
                Hat("Bowler", false), Hat("Top Hat", true), Hat("Beanie", false),
                Hat("Crown", false, SteamStats.AchievementType.GET_ALL_STARS),
                Hat("Wizard Hat", true, SteamStats.AchievementType.FINISH_ALL_CHALLENGE_LEVELS)
            }));
            GameObject marker = Build.Prefab("DeathMarker", m =>
                Build.Add<DeathMarkerCustomise>(m, "sprites", new[] { Build.Object("Skull", m.transform).AddComponent<SpriteRenderer>() }));
            prefab = Build.Prefab("Player", p => Avatar(p, marker));
        }

        static HatData Hat(string name, bool detail, SteamStats.AchievementType? achievement = null) {
            HatData hat = ScriptableObject.CreateInstance<HatData>();
            hat.hatMesh = new Mesh { name = name };
            hat.hasDetailTexture = detail;
            hat.requiresAchievement = achievement.HasValue;
            hat.achievement = achievement.GetValueOrDefault();
            return hat;
        }

        // Local positions are in the avatar's units: its scale is 0.2, so 5 units are 1 tile.
        static void Avatar(GameObject p, GameObject marker) {
            p.tag = Tags.Player;
            Build.Layer(p, Layers.Player);
            p.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
            p.AddComponent<PhotonView>();
            Rigidbody body = p.AddComponent<Rigidbody>();
            body.isKinematic = true;
            body.useGravity = false;

            // Standing on a tile (y 0.5) the collision box spans y 0.4-1.4 and half a tile across.
            GameObject collision = Build.Object("Collision", p.transform);
            Build.Layer(collision, Layers.Player);
            Build.Box(collision, new Vector3(2.5f, 5f, 2.5f)).center = new Vector3(0f, 2f, 0f);
            Renderer legs = Part(p.transform, "Legs", 1f), torso = Part(p.transform, "Body", 2.5f), head = Part(p.transform, "Head", 4f);

            GameObject anchor = Build.Object("HatAnchor", p.transform, new Vector3(0f, 5f, 0f));
            GameObject hat = Build.Object("Hat", anchor.transform);
            hat.tag = Tags.Hat;
            Build.Layer(hat, Layers.Effects);
            BoxCollider hatCollider = Build.Box(hat, Vector3.one);
            hatCollider.enabled = false;
            Rigidbody hatBody = hat.AddComponent<Rigidbody>();
            hatBody.isKinematic = true;
            Build.Add<HatEffects>(hat, "hatRigidbody", hatBody, "floatingMovement", new Vector3(0.3f, 0f, 0.2f), "floatSpeed", 2f, "floatMaxTime", 4f);
            MeshFilter hatMesh = hat.AddComponent<MeshFilter>();
            Renderer hatRenderer = Paint(hat.AddComponent<MeshRenderer>());

            GameObject pointer = Build.Object("Pointer", p.transform, new Vector3(0f, 9f, 0f));
            pointer.transform.localScale = Vector3.zero;
            pointer.SetActive(false);
            GameObject ice = Build.Object("IceBlock", p.transform);
            ice.SetActive(false);
            GameObject shield = Build.Object("Shield", p.transform);
            shield.SetActive(false);
            GameObject torch = Build.Object("Torch", p.transform, new Vector3(2f, 3f, 0f));
            GameObject focus = Build.Object("CustomiseFocus", p.transform, new Vector3(0f, 6f, 15f));
            focus.transform.localRotation = Quaternion.Euler(15f, 180f, 0f);

            Build.Add<CharacterMovement>(p, "queueInputs", true, "colliisonObject", collision);
            p.AddComponent<PlayerInput>();
            p.AddComponent<PlayerGiveup>();
            Build.Add<CharacterFloorCheck>(p, "floorHelper", Build.Object("FloorHelper", p.transform, new Vector3(0f, 2.5f, 0f)).transform);
            Build.Add<PlayerFX>(p, "bloodParticle", Particles(p, "Blood"), "footstep", Sound(p, "Footstep"), "hitImpacts", Sound(p, "HitImpact"),
                "freezeSounds", Sound(p, "Freeze"), "torchLight", torch.AddComponent<Light>(), "torchTransform", torch.transform,
                "torchParticle", torch.AddComponent<ParticleSystem>(), "iceBlock", ice.transform, "frozenParticles", Particles(p, "Frozen"),
                "slowParticles", Particles(p, "Slow"), "slowSounds", Sound(p, "Slow"), "slowEndSounds", Sound(p, "SlowEnd"),
                "speedParticles", Particles(p, "Speed"), "shieldRenderer", Paint(shield.AddComponent<MeshRenderer>()),
                "shieldSounds", Sound(p, "Shield"), "shieldEndSounds", Sound(p, "ShieldEnd"), "shieldHitSounds", Sound(p, "ShieldHit"),
                "detachableLimbs", new[] { legs.transform, torso.transform, head.transform });
            p.AddComponent<PlayerHitPhysics>();
            p.AddComponent<PlayerKillTracker>();
            p.AddComponent<PlayerCoinCollection>();
            Build.Add<PlayerHat>(p, "hat", hatCollider, "hatParent", anchor.transform, "hatPhysics", hatBody);
            Build.Add<PlayerPointerArrow>(p, "pointer", pointer, "meshRenderer", Paint(pointer.AddComponent<MeshRenderer>()));
            Build.Add<PlayerDeathMarker>(p, "deathMarkerPrefab", marker);
            Build.Add<CharacterCustomise>(p, "hatRenderers", new[] { hatRenderer }, "bodyRenders", new[] { torso }, "legRenderers", new[] { legs },
                "skinRenderers", new[] { head }, "hatMesh", hatMesh);
            Build.Add<AttachCamera>(p, "characterFocusTransform", focus.transform);
            p.AddComponent<PlayerGIFMoments>();
            p.AddComponent<NetPlayer>();
            p.AddComponent<PlayerScore>();
            p.AddComponent<NetTrapPlacement>();
            p.AddComponent<BonusTraps>();
            p.AddComponent<AutoSpawn>();
        }

        // A body part; a dismembered avatar's limbs are clones of these parts: each thuds when it lands hard.
        static Renderer Part(Transform parent, string name, float height) {
            GameObject part = Build.Object(name, parent, new Vector3(0f, height, 0f));
            Renderer renderer = Paint(part.AddComponent<MeshRenderer>());
            AudioSource thud = part.AddComponent<AudioSource>();
            thud.clip = new AudioClip("LimbThud", 0.3f);
            Build.Add<RigidbodySound>(part, "audioSource", thud);
            return renderer;
        }

        static Renderer Paint(Renderer renderer) {
            renderer.sharedMaterial = new Material { name = renderer.name };
            return renderer;
        }

        static ParticleSystem Particles(GameObject p, string name) {
            return Build.Object(name + "Particles", p.transform).AddComponent<ParticleSystem>();
        }

        static AudioSourceController Sound(GameObject p, string name) {
            GameObject go = Build.Object(name + "Sound", p.transform);
            go.AddComponent<AudioSource>().clip = new AudioClip(name, 0.3f);
            return go.AddComponent<AudioSourceController>();
        }

        // The spawner, the play mode, and the camera rig on the Main Camera (GameController swaps in LocalPlayCamera in local play).
        public static void AddToScene(Game game, GameObject gameController) {
            Build.Add<PlayMode>(Build.Object("PlayMode"), "players", Players(game));
            GameObject spawner = Build.Object("PlayerSpawner");
            spawner.AddComponent<PhotonView>();
            Build.Add<PlayerSpawner>(spawner, "playerPrefab", prefab, "force", false);

            GameObject cam = GameObject.Find("Main Camera");
            GameObject listener = Build.Object("AudioListener", cam.transform);
            listener.AddComponent<AudioListenerManager>();
            Build.Add<GameCamera>(cam, "audioListenerTransform", listener.transform, "offset", new Vector3(0f, 8f, -4f), "boundaryOffset", 2f);
        }

        // The camera as `screen` shows it: the script driving it and where it stands.
        public static string Camera() {
            UnityEngine.Camera cam = UnityEngine.Camera.main;
            if (cam == null) return "camera none";
            MonoBehaviour rig = (MonoBehaviour)cam.GetComponent<LocalPlayCamera>() ?? cam.GetComponent<GameCamera>();
            return "camera " + (rig == null ? "fixed" : rig.GetType().Name) + " at " + cam.transform.position;
        }
    }

    // What the main menu chose before the match: local play (offline, one avatar per device) for more than one player,
    // else online. Wakes after ConfigLoader (built first) and before GameController.Start reads it.
    public class PlayMode : MonoBehaviour {
        public int players;

        void Awake() {
            Config.User.Server.LocalPlay = players > 1;
            PhotonNetwork.offlineMode = players > 1;
        }
    }
}
