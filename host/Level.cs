// The level's parts the Unity project held: tile prefabs, the level builder and its scene objects, the level choice.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.lordelix.TIAD;
using UnityEngine;
using UnityEngine.Networking;

namespace Host {
    public static class Level {
        static LevelGeneration.TileData[] tiles;
        static readonly List<Material> materials = new List<Material>();

        public static void Register() {
            int projectile = LayerMask.NameToLayer(Layers.Projectile), noCollide = LayerMask.NameToLayer(Layers.ProjectileNoCollide);
            Physics.IgnoreLayerCollision(noCollide, projectile);
            Physics.IgnoreLayerCollision(noCollide, noCollide);
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer(Layers.PlayerNoProjectiles), projectile);
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer(Layers.PlayerNoProjectiles), noCollide);

            // Walls stand 2 high from the floor's bottom; floors' tops are at 0.5, where characters stand; lava and water
            // sit lower and have no BaseFloor, so whoever steps on them falls. Crates and trees stand on a secondary tile.
            // Lava, water and trees are the soundscape's sources.
            materials.Clear();
            Vector3 wall = new Vector3(1f, 2f, 1f), liquid = new Vector3(1f, 0.8f, 1f), onTop = new Vector3(1f, 1.5f, 1f);
            Vector3 topCenter = new Vector3(0f, -0.25f, 0f), wallCenter = new Vector3(0f, 0.5f, 0f);
            // Grass tiles grow the game's Foliage: blank grass and flower props.
            GameObject[] grass = { Build.Prefab("Environment/GrassProp", g => { }) }, flowers = { Build.Prefab("Environment/FlowerProp", g => { }) };
            Action<GameObject> foliage = go => Build.Add<Foliage>(go, "grassPrefabs", grass, "flowerPrefabs", flowers);
            tiles = new[] {
                Data(Tile(LevelGeneration.Tile.Wall, "Wall", Layers.Wall, wallCenter, wall), Tile(LevelGeneration.Tile.Wall, "SnowWall", Layers.Wall, wallCenter, wall)),
                Data(Floor(LevelGeneration.Tile.Floor, "Floor", true), Floor(LevelGeneration.Tile.Floor, "SnowFloor", true)),
                Data(Tile(LevelGeneration.Tile.Crate, "Crate", Layers.Wall, topCenter, onTop), null, LevelGeneration.Tile.Floor),
                Data(Goal()),
                Data(Floor(LevelGeneration.Tile.SpawnPoint, "SpawnPoint", false, go =>
                    Build.Object("StartPosition", go.transform, new Vector3(0f, 0.5f, 0f)).AddComponent<NetworkStartPosition>())),
                Data(Tile(LevelGeneration.Tile.Lava, "Lava", Layers.Floor, Vector3.zero, liquid, Soundscape(SoundscapeManager.SoundScape.Lava))),
                Data(Floor(LevelGeneration.Tile.SafeZone, "SafeZone", false)),
                Data(Tile(LevelGeneration.Tile.Water, "Water", Layers.Floor, Vector3.zero, liquid, Soundscape(SoundscapeManager.SoundScape.Water))),
                Data(Floor(LevelGeneration.Tile.Grass, "Grass", true, foliage), Floor(LevelGeneration.Tile.Grass, "SnowGrass", true, foliage)),
                Data(Tile(LevelGeneration.Tile.Tree, "Tree", Layers.Wall, topCenter, onTop, Tree),
                     Tile(LevelGeneration.Tile.Tree, "SnowTree", Layers.Wall, topCenter, onTop, Tree), LevelGeneration.Tile.Grass),
            };
            // Floor traps take on the material of the tile they replace, by its place in this library.
            Build.Asset<FloorMaterialLibrary>("Environment/FloorMaterials", library => {
                Build.Set(library, "materials", materials.ToArray());
                Build.Set(library, "grassMaterials", materials.Where(m => m.name.EndsWith("Grass")).ToList());
            });
            Traps.Register();
        }

        // The level builder, weather and the pool of projectiles and explosions; the --level choice; pathfinding on the
        // GameController object.
        public static void AddToScene(Game game, GameObject gameController) {
            Build.Add<LevelChoice>(Build.Object("LevelChoice"), "file", game.Option("level", null));
            GameObject level = Build.Object("LevelGeneration");
            level.AddComponent<PhotonView>();
            Build.Add<LevelGeneration>(level, "tiles", tiles, "transitionSounds", new[] { new AudioClip("tile_whoosh", 0.5f) });

            GameObject weather = Build.Object("Weather");
            GameObject snow = Build.Object("Snowfall", weather.transform);
            snow.AddComponent<ParticleSystem>();
            snow.SetActive(false);
            Build.Add<WeatherEffectsController>(weather, "snowEffect", snow);

            GameObject pool = Build.Object("NetworkedPool");
            pool.AddComponent<PhotonView>();
            Build.Add<NetworkedPoolSystem>(pool, "pooledObjects", Traps.Pooled.Select(p => new NetworkedPoolSystem.PooledObject { gameObject = p, amount = 5 })
                .Concat(new[] {
                    new NetworkedPoolSystem.PooledObject { gameObject = Extras.Explosion, amount = 2 },
                    new NetworkedPoolSystem.PooledObject { gameObject = Extras.TrapExplosion, amount = 4 }
                }).ToArray());

            gameController.AddComponent<AIPathfinding>();
        }

        // What LevelGeneration built under its root: how many tiles, how many of them the Snow set's, how many stand on a
        // secondary tile (crates and trees).
        public static string Built() {
            GameObject root = GameObject.Find(LevelGeneration.rootName);
            TileIdentifier[] built = root == null ? new TileIdentifier[0] : root.GetComponentsInChildren<TileIdentifier>();
            return "tiles built: " + built.Length + " (" + built.Count(t => t.name.StartsWith("Snow")) + " snow, " +
                   built.Count(t => t.transform.position.y > 0.9f) + " on a secondary tile)";
        }

        static LevelGeneration.TileData Data(GameObject prefab, GameObject snow = null, LevelGeneration.Tile secondary = LevelGeneration.Tile.None) {
            return new LevelGeneration.TileData {
                prefab = prefab, alternativesPrefabs = new LevelGeneration.TileSetPrefabs { snowPrefab = snow }, secondaryTile = secondary, canTween = true
            };
        }

        static GameObject Tile(LevelGeneration.Tile type, string name, string layer, Vector3 center, Vector3 size, Action<GameObject> more = null) {
            return Build.Prefab("Tiles/" + name, go => {
                Build.Layer(go, layer);
                Build.Box(go, size).center = center;
                Material material = new Material { name = name };
                materials.Add(material);
                go.AddComponent<MeshRenderer>().sharedMaterial = material;
                Build.Add<TileIdentifier>(go, "tileType", type);
                if (more != null) more(go);
            });
        }

        static GameObject Floor(LevelGeneration.Tile type, string name, bool canBuildOn, Action<GameObject> more = null) {
            return Tile(type, name, Layers.Floor, Vector3.zero, Vector3.one, go => {
                Build.Add<BaseFloor>(go, "CanBuildOn", canBuildOn);
                if (more != null) more(go);
            });
        }

        static Action<GameObject> Soundscape(SoundscapeManager.SoundScape soundscape) {
            return go => Build.Add<SoundscapeSource>(go, "soundscape", soundscape);
        }

        static void Tree(GameObject tree) {
            tree.AddComponent<TreeEffect>();
            Build.Add<SoundscapeSource>(tree, "soundscape", SoundscapeManager.SoundScape.Tree);
        }

        // The goal: a floor to stand on, and a trigger above it that finishes whoever enters.
        static GameObject Goal() {
            return Floor(LevelGeneration.Tile.Goal, "Goal", false, go => {
                go.tag = Tags.Goal;
                GameObject trigger = Build.Object("GoalTrigger", go.transform);
                Build.Box(trigger, new Vector3(0.3f, 1f, 0.3f), true).center = new Vector3(0f, 1f, 0f);
                Build.Add<GoalTrigger>(trigger, "particle", trigger.AddComponent<ParticleSystem>(), "audioSource", trigger.AddComponent<AudioSource>());
            });
        }
    }

    // What the lost menu set before a match: the level to play (--level FILE) or, while the user has chosen none, the
    // levels shipped in StreamingAssets/Levels. Added after ConfigLoader, so it wakes after the config is read.
    public class LevelChoice : MonoBehaviour {
        public string file;

        void Awake() {
            if (!string.IsNullOrEmpty(file)) {
                Config.Game.Level.LevelName = Path.GetFullPath(file);
            } else if (Config.User.Game.ActiveLevels.Count == 0) {
                string folder = Path.Combine(Application.streamingAssetsPath, "Levels");
                Config.User.Game.ActiveLevels.AddRange(Directory.GetFiles(folder, "*.lvl").OrderBy(f => f));
            }
        }
    }
}
