// The trap definitions the Unity project held (TrapDefines and one TrapData per type) and the prefabs of every trap whose
// classes are in src/: the trap (spawned by name through PhotonNetwork.Instantiate), its build ghost, pooled projectiles.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using com.lordelix.TIAD;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TrapType = TrapDefines.TrapType;

namespace Host {
    public static class Traps {
        public static readonly List<GameObject> Pooled = new List<GameObject>();
        static Material ok, fail;

        public static void Register() {
            Pooled.Clear();
            ok = new Material { name = "PlacementOk" };
            fail = new Material { name = "PlacementFail" };
            AudioClip placed = new AudioClip("trap_placed", 0.5f);
            Dictionary<TrapType, TrapData> data = Enum.GetValues(typeof(TrapType)).Cast<TrapType>().ToDictionary(t => t, t => Build.Asset<TrapData>("Traps/" + t, d => {
                string snake = Regex.Replace(t.ToString(), "(?<!^)([A-Z])", "_$1").ToLowerInvariant();
                d.type = t;
                d.TrapName = "trap_name_" + snake;
                d.TrapHelp = "trap_help_" + snake;
                d.Icon = new Sprite { name = t + "Icon" };
                d.HelpImage = new Sprite { name = t + "Help" };
                d.PlacementSound = placed;
                d.RatingModifiers = new TrapChanceModifier[0];
                d.TrapRating = 10;
            }));
            Build.Asset<TrapDefines>("Traps/TrapDefines", d => {
                d.traps = data.Select(kv => new TrapDefines.TrapDefinition { type = kv.Key, trap = kv.Value }).ToArray();
                d.TrapPlacementSprites = new[] { new Sprite { name = "Floor" }, new Sprite { name = "Water" }, new Sprite { name = "Walls" } };
                d.TrapTriggerSprites = new[] { new Sprite { name = "Static" }, new Sprite { name = "Triggered" }, new Sprite { name = "Timed" }, new Sprite { name = "Hidden" } };
            });

            // Ratings, times, speeds and distances below are plain picks: the lost TrapData assets and prefabs held the real ones.
            Action<GameObject> onFloor = c => c.AddComponent<FloorAreaCheck>();
            Action<GameObject> onWall = c => c.AddComponent<WallAreaCheck>();
            Action<GameObject> openAhead = c => Build.Add<WallAreaCheck>(c, "inverted", true);

            // Floor pads: each replaces the floor tile it stands on with its own floor.
            Pad<PitTrap>(data[TrapType.Pit], (go, t) => Opening(go, t));
            Pad<LavaTrap>(data[TrapType.Lava], (go, t) => {
                Opening(go, t);
                Set(t, "lavaPitObject", Inactive("LavaPit", go));
                Set(t, "particles", Inactive("LavaParticles", go).AddComponent<ParticleSystem>());
            });
            Hidden(data[TrapType.Flipper]);
            Pad<FlipperTrap>(data[TrapType.Flipper], (go, t) => Launcher(go, t, 3f, 1.5f, 0.5f));
            Pad<FlipperTrap>(data[TrapType.VisibleFlipper], (go, t) => Launcher(go, t, 3f, 1.5f, 0.5f));
            Pad<JumpTrap>(data[TrapType.Jump], (go, t) => Launcher(go, t, 2f, 1.5f, 0.4f));
            Hidden(data[TrapType.HiddenJump]);
            Pad<JumpTrap>(data[TrapType.HiddenJump], (go, t) => Launcher(go, t, 2f, 1.5f, 0.4f));
            Pad<FreezeTrap>(data[TrapType.Freeze], (go, t) => Set(t, "iceLayer", Inactive("Ice", go).transform));
            Pad<SlowTrap>(data[TrapType.Slow], (go, t) => Set(t, "gooLayer", Inactive("Goo", go).transform));
            Friendly(data[TrapType.Speed]);
            Pad<SpeedTrap>(data[TrapType.Speed], (go, t) => Set(t, "particles", new[] { Build.Object("Sparks", go.transform).AddComponent<ParticleSystem>() }));
            Friendly(data[TrapType.Shield]);
            Pad<ShieldTrap>(data[TrapType.Shield], (go, t) => Set(t, "particles", new[] { Build.Object("Glow", go.transform).AddComponent<ParticleSystem>() }));
            Friendly(data[TrapType.MagicBridge], TrapData.PlacementType.Water);
            Pad<SecretPlatformTrap>(data[TrapType.MagicBridge], (go, t) => {
                Transform floor = go.transform.Find("Floor");
                // The bridge stands at SecretPlatformTrap's full scale (1, 0.2, 1); there its box is a floor tile's.
                floor.localScale = new Vector3(1f, 0.2f, 1f);
                BoxCollider box = floor.GetComponent<BoxCollider>();
                box.size = new Vector3(1f, 5f, 1f);
                box.center = new Vector3(0f, -0.5f, 0f);
                Set(t, "floorTransform", floor);
                Set(t, "trapCollider", floor.GetComponent<Collider>());
                Set(t, "timesToTrigger", -1);
            }, new Vector3(2.6f, 1f, 2.6f), c => c.AddComponent<EmptyAreaCheck>());
            Hidden(data[TrapType.Mine]);
            Pad<MineTrap>(data[TrapType.Mine], (go, t) => {
                Bomb(go, t);
                Set(t, "triggerSound", go.AddComponent<AudioSource>());
                t.transform.Find("BombModel").gameObject.SetActive(false);
            });

            // Floor traps without a trigger.
            data[TrapType.Bomb].TrapTrigger = TrapData.TriggerType.Timed;
            FloorTrap<BombTrap>(data[TrapType.Bomb], (go, t) => {
                Bomb(go, t);
                GameObject canvas = Build.Object("BombCanvas", go.transform);
                canvas.AddComponent<Canvas>();
                Set(t, "canvasObject", canvas);
                Set(t, "bombTextTimer", Build.Text(canvas.transform, "BombTimer"));
                Set(t, "flashImage1", Build.Image(canvas.transform, "BombLight1"));
                Set(t, "flashImage2", Build.Image(canvas.transform, "BombLight2"));
                Set(t, "tickSound", go.AddComponent<AudioSource>());
            }, onFloor);
            data[TrapType.HammerTower].TrapTrigger = TrapData.TriggerType.Timed;
            FloorTrap<HammerTrap>(data[TrapType.HammerTower], Hammer, onFloor);
            Friendly(data[TrapType.Floor], TrapData.PlacementType.Water);
            data[TrapType.Floor].RatingModifiers = new TrapChanceModifier[] { ScriptableObject.CreateInstance<OnRequiresLavaModifier>() };
            FloorTrap<ClearFloorTrap>(data[TrapType.Floor], (go, t) => Set(t, "allInLayer", true),
                c => Build.Add<TileTypeCheck>(c, "validTiles", new[] { LevelGeneration.Tile.Water, LevelGeneration.Tile.Lava }));
            FloorTrap<ClearFloorTrap>(data[TrapType.ClearFloor], (go, t) => {
                Set(t, "allInLayer", true);
                Set(t, "clearTraps", true);
                UnityEngine.Object.DestroyImmediate(go.transform.Find("Floor").gameObject);
                t.floorRenderer = null;
            }, onFloor);

            // The coin, and the saws that kill on touch.
            Friendly(data[TrapType.Coin]);
            data[TrapType.Coin].TrapRating = 0; // coins come CoinsPerTurn at a time, not in the draw
            Coin(data[TrapType.Coin], onFloor);
            Saw(data[TrapType.Saw], onFloor);
            Saw(data[TrapType.SawPillar], onFloor);

            // Launchers: on a wall, firing into the open tile ahead.
            BasicProjectile arrow = Projectile<Arrow>("Arrow", 6f);
            BasicProjectile saw = Projectile<FlyingSaw>("FlyingSaw", 5f, (go, p) =>
                Set(p, "rotation", Build.Add<RotationScript>(go, "rotation", new Vector3(0f, 720f, 0f))));
            BasicProjectile fireball = Projectile<BasicProjectile>("Fireball", 4f);
            BasicProjectile grabber = Projectile<Grabber>("Grabber", 6f, (go, p) => {
                Set(p, "killsOnHit", false); // it drags back whom it catches
                Set(p, "chainEndTransform", Build.Object("ChainEnd", go.transform, new Vector3(0f, 0f, -0.2f)).transform);
                Set(p, "fallbackTransform", Build.Object("Fallback", go.transform, new Vector3(0f, 0f, -1f)).transform);
                Set(p, "returnSound", new AudioClip("grabber_return", 0.5f));
            });
            Launcher<RepeatedProjectileSpawner>(data[TrapType.Arrow], arrow, new[] { 0f }, null, onWall, openAhead);
            Launcher<RepeatedProjectileSpawner>(data[TrapType.TriShot], arrow, new[] { -30f, 0f, 30f }, null, onWall, openAhead);
            Launcher<RepeatedProjectileSpawner>(data[TrapType.SawLauncher], saw, new[] { 0f }, null, onWall, openAhead);
            Launcher<RepeatedProjectileSpawner>(data[TrapType.Fireball], fireball, new[] { 0f }, null, onWall, openAhead);
            Launcher<GrabberSpawner>(data[TrapType.Grabber], grabber, new[] { 0f }, (go, t) => {
                t.GrabberReturnPosition = Build.Object("GrabberReturn", go.transform, new Vector3(0f, 0.25f, 0.6f)).transform;
                t.CharacterDropPosition = Build.Object("CharacterDrop", go.transform, new Vector3(0f, 0f, 1f)).transform;
            }, onWall, openAhead);

            Guards.Register(data[TrapType.SwordGuardSpawner], data[TrapType.SpearGuardSpawner], data[TrapType.AxeGuardSpawner]);
            // TimedPlatform, WallSpikes, Acid and Puncher have no class in src/: they stay disabled. The guard spawners are enabled
            // (the editor offers them for challenge levels); the build never deals them.
            foreach (TrapData d in data.Values) d.Enabled = d.Prefab != null;
        }

        static void Hidden(TrapData d) {
            d.Hidden = true;
            d.TrapTrigger = TrapData.TriggerType.Hidden;
        }

        static void Friendly(TrapData d, TrapData.PlacementType placement = TrapData.PlacementType.Floor) {
            d.Friendly = true;
            d.TrapPlacement = placement;
        }

        static void Set(object target, string field, object value) { Build.Set(target, field, value); }

        static GameObject Inactive(string name, GameObject parent) {
            GameObject go = Build.Object(name, parent.transform);
            go.SetActive(false);
            return go;
        }

        // A trap's root: tag Trap, its PhotonView, a collider (a trigger on floor traps) and the trap class with its data.
        public static GameObject Root<T>(TrapData data, string layer, Vector3 box, bool trigger, Action<GameObject, T> fill) where T : BaseTrap {
            data.Prefab = Build.Prefab("Trap" + data.type, go => {
                go.tag = Tags.Trap;
                Build.Layer(go, layer);
                go.AddComponent<PhotonView>();
                Build.Box(go, box, trigger);
                T trap = Build.Add<T>(go, "trapData", data, "colourSwapMeshRenderers", new MeshRenderer[0]);
                if (fill != null) fill(go, trap);
            });
            return data.Prefab;
        }

        // The ghost shown while placing: the trap's area checks, at its spot and (for wall traps) the tile ahead.
        public static void Ghost(TrapData data, params Action<GameObject>[] checks) {
            data.BuildPrefab = Build.Prefab("Build" + data.type, go => {
                go.tag = Tags.BuildObject;
                Build.Layer(go, Layers.UIBuild);
                Build.Box(go, Vector3.one, true);
                Build.Add<BuildPlacementObject>(go, "trapData", data);
                for (int i = 0; i < checks.Length; i++) {
                    GameObject check = Build.Object("AreaCheck" + i, go.transform, new Vector3(0f, 0f, i));
                    check.AddComponent<MeshRenderer>();
                    checks[i](check);
                    Build.Add<BaseAreaCheck>(check, "okMaterial", ok, "failMaterial", fail, "okBoxMaterial", ok, "failBoxMaterial", fail);
                }
            }).GetComponent<BuildPlacementObject>();
        }

        // A ClearFloorTrap: takes the place of the floor tile below with its own floor (child "Floor", on the Floor layer).
        static void FloorTrap<T>(TrapData data, Action<GameObject, T> more, Action<GameObject> check, Vector3? box = null) where T : ClearFloorTrap {
            Root<T>(data, Layers.Trap, box ?? new Vector3(0.8f, 1f, 0.8f), true, (go, trap) => {
                GameObject floor = Build.Object("Floor", go.transform, new Vector3(0f, -0.4f, 0f));
                Build.Layer(floor, Layers.Floor);
                Build.Box(floor, Vector3.one).center = new Vector3(0f, -0.1f, 0f);
                Build.Add<BaseFloor>(floor, "CanBuildOn", true);
                trap.floorRenderer = floor.AddComponent<MeshRenderer>();
                Set(trap, "secondaryFloorRenderers", new Renderer[0]);
                more(go, trap);
            });
            Ghost(data, check);
        }

        // A floor pad: set off by whoever steps into its trigger area.
        static void Pad<T>(TrapData data, Action<GameObject, T> more, Vector3? box = null, Action<GameObject> check = null) where T : ClearFloorTrap {
            if (data.TrapTrigger == TrapData.TriggerType.Static) data.TrapTrigger = TrapData.TriggerType.Triggered;
            FloorTrap<T>(data, (go, trap) => {
                Build.Add<TriggerArea>(go, "triggerTrap", trap);
                more(go, trap);
            }, check ?? (c => c.AddComponent<FloorAreaCheck>()), box);
        }

        // Pit and lava: the floor gives way; whoever stands on it when it does dies, credited to the trap's owner.
        static void Opening(GameObject go, PitTrap trap) {
            Transform floor = go.transform.Find("Floor");
            Set(trap, "floorTransform", floor);
            Set(trap, "trapCollider", floor.GetComponent<Collider>());
            Set(trap, "disappearSound", go.AddComponent<AudioSource>());
            Build.Add<DangerTrackArea>(go, "triggerTrap", trap, "registerAsKillTrap", true);
        }

        // Flipper and jump pads: every time, whoever is on the pad jumps to the target ahead.
        static void Launcher(GameObject go, BaseFloorTrap trap, float distance, float height, float time) {
            Set(trap, "flipTarget", Build.Object("Target", go.transform, new Vector3(0f, 0f, distance)).transform);
            Set(trap, "triggerArea", go.GetComponent<TriggerArea>());
            Set(trap, "animator", go.AddComponent<Animator>());
            Set(trap, "jumpHeight", height);
            Set(trap, "jumpTime", time);
            Set(trap, "timesToTrigger", -1);
            Set(trap, "retriggerDelay", 0.5f);
        }

        static void Bomb(GameObject go, BaseBombTrap trap) {
            Set(trap, "explosion", Extras.Explosion);
            Set(trap, "trapExplosion", Extras.TrapExplosion);
            Set(trap, "bombArea", go.AddComponent<BombArea>());
            Set(trap, "bombModel", Build.Object("BombModel", go.transform).transform);
        }

        // The hammer tower: the arm on the rotator swings the head onto the tile ahead (HammerFling plays the lost clip).
        static void Hammer(GameObject go, HammerTrap trap) {
            Transform rotator = Build.Object("Rotator", go.transform).transform;
            rotator.localRotation = Quaternion.Euler(-90f, 0f, 0f);
            GameObject arm = Build.Object("Arm", rotator);
            GameObject head = Build.Object("Head", arm.transform, new Vector3(0f, 0f, 1f));
            Build.Box(head, new Vector3(0.6f, 0.6f, 0.6f), true);
            Build.Add<KillTouch>(head, "allowTrigger", true, "crushPlayers", true);
            GameObject hit = Build.Object("GroundHit", rotator, new Vector3(0f, -1f, 0.1f));
            GameObject particle = Inactive("GroundHitParticle", go);
            Build.Add<HammerFling>(go, "animator", go.AddComponent<Animator>(), "arm", arm.transform);
            Build.Add<HammerTrap>(go, "rotator", rotator, "animator", go.GetComponent<Animator>(), "hitSound", go.AddComponent<AudioSource>(),
                "wooshSound", go.AddComponent<AudioSource>(), "floorHitTemplate", particle.AddComponent<ParticleSystem>(),
                "hitLocations", new[] { hit.transform }, "hitTransform", head.transform,
                "wallCheckTransform", Build.Object("WallCheck", rotator, new Vector3(0f, -1f, 0f)).transform,
                "refireTime", 1f, "rotateSpeed", 0.5f, "initialFireDelay", 1f, "hammerColourSwapMeshRenderers", new MeshRenderer[0]);
        }

        // The coin: one object that is the pickup, its bobbing and its collection effect (it sits at scale 0.15).
        static void Coin(TrapData data, Action<GameObject> check) {
            Root<PickupColliderTrigger>(data, Layers.Trap, new Vector3(5f, 6f, 5f), true, (go, t) => {
                Build.Add<PickupBounce>(go, "bobMagnitude", 0.1f, "bobFrequency", 3f, "spinSpeed", 90f);
                Build.Add<PickupCollectionEffect>(go, "collectSound", go.AddComponent<AudioSource>());
            });
            Ghost(data, check);
        }

        // Saw and saw pillar: a blade in its own floor slot that kills whoever touches it.
        static void Saw(TrapData data, Action<GameObject> check) {
            FloorTrap<ClearFloorTrap>(data, (go, t) => {
                GameObject blade = Build.Object("Blade", go.transform);
                Build.Box(blade, new Vector3(0.7f, 1f, 0.7f), true);
                Build.Add<KillTouch>(blade, "allowTrigger", true, "dismemberPlayers", true);
            }, check);
        }

        static void Launcher<T>(TrapData data, BasicProjectile projectile, float[] angles, Action<GameObject, T> more, params Action<GameObject>[] checks)
            where T : RepeatedProjectileSpawner {
            data.TrapPlacement = TrapData.PlacementType.Walls;
            data.TrapTrigger = TrapData.TriggerType.Timed;
            data.RatingModifiers = new TrapChanceModifier[] { ScriptableObject.CreateInstance<OnRequiresWallsModifier>() };
            Root<T>(data, Layers.WallTrap, Vector3.one, false, (go, trap) => {
                Transform[] points = new Transform[angles.Length];
                for (int i = 0; i < angles.Length; i++) {
                    points[i] = Build.Object("SpawnPoint" + i, go.transform, new Vector3(0f, 0.25f, 0.7f)).transform;
                    points[i].localRotation = Quaternion.Euler(0f, angles[i], 0f);
                }
                Build.Add<T>(go, "isWallTrap", true, "projectile", projectile, "spawnPoints", points, "initialFireDelay", 0.5f, "refireTime", 2f);
                if (more != null) more(go, trap);
            });
            Ghost(data, checks);
        }

        // A pooled projectile: flies straight from its spawn point, kills (or grabs) the character it hits.
        static BasicProjectile Projectile<T>(string name, float speed, Action<GameObject, T> more = null) where T : BasicProjectile {
            GameObject prefab = Build.Prefab("Projectiles/" + name, go => {
                go.tag = Tags.Projectile;
                Build.Layer(go, Layers.Projectile);
                go.AddComponent<PhotonView>();
                go.AddComponent<PhotonTransformView>();
                go.AddComponent<Rigidbody>().useGravity = false;
                Build.Box(go, new Vector3(0.2f, 0.2f, 0.4f));
                T projectile = Build.Add<T>(go, "launchSpeed", speed, "lifeTime", 3f);
                if (more != null) more(go, projectile);
            });
            Pooled.Add(prefab);
            return prefab.GetComponent<T>();
        }
    }

    // The hammer's lost "Fling" animation clip: swings the arm down onto the tile ahead and back, calling the clip's events.
    public class HammerFling : MonoBehaviour {
        public Animator animator;
        public Transform arm;

        void Update() {
            if (!animator.Triggers.Remove("Fling")) return;
            HammerTrap hammer = GetComponent<HammerTrap>();
            hammer.PlayWooshSound();
            arm.DOLocalRotate(new Vector3(90f, 0f, 0f), 0.2f).OnComplete(() => {
                hammer.AnimateGroundHit();
                arm.DOLocalRotate(Vector3.zero, 0.4f).SetDelay(0.3f);
            });
        }
    }
}
