/*
 * Builds, edits, resizes, tears down and saves a tile level held as a byte grid indexed [row,
 * column]. GenerateLevel instantiates one prefab per cell under a fresh root object named rootName
 * and keeps two LevelData values: originalLevel, a cloned snapshot, and loadedLevel, whose grid is
 * edited live by SetMapDataTile. Row 0 of the grid is placed at the largest world z, and world x
 * equals the column. ReloadLevel, SetTileSet and ResizeLevel all rebuild from originalLevel, while
 * SaveLevelToDisk and RenameLevel write XML through SaveDataToLocation. Placement and removal
 * tween tiles vertically with DOTween and play a random transition sound.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using DG.Tweening;

namespace com.lordelix.TIAD {
    public class LevelGeneration : Photon.PunBehaviour {
        /// <summary>
        /// Each value is the byte stored in a grid cell and the index into the tiles array; None
        /// (255) fits in a byte and marks an empty cell that PlaceTile skips.
        /// </summary>
        public enum Tile {
            None = 255,    // Used when trying to get invalid floor
            Wall = 0,
            Floor = 1,
            Crate = 2,
            Goal = 3,
            SpawnPoint = 4,
            Lava = 5,
            SafeZone = 6,
            Water = 7,
            Grass = 8,
            Tree = 9,

            // Keep new floors below old floor enums this is to avoid data issues
        };

        public enum TileSet {
            Normal,
            Snow
        }

        /// <summary>
        /// Per-tile replacement prefabs; PlaceTile uses snowPrefab only when the loaded tileset is
        /// Snow and the field is assigned, otherwise it falls back to the normal prefab.
        /// </summary>
        [Serializable]
        public struct TileSetPrefabs {
            public GameObject snowPrefab;
        }
    
        /// <summary>
        /// An entry is chosen by casting a Tile to int, so array order must follow the Tile values;
        /// secondaryTile set to anything but None spawns that tile underneath and lifts the main
        /// prefab by one unit.
        /// </summary>
        [Serializable]
        public struct TileData {
            public GameObject prefab;
            public TileSetPrefabs alternativesPrefabs;
            public Tile secondaryTile;
            public bool canTween;
        }

        /// <summary>
        /// Inclusive tile-unit limits sent to the camera and game controller; the Y pair covers
        /// world z, for example a 12-row grid gives minY 0 and maxY 11.
        /// </summary>
        public struct LevelBoundaries {
            public float minX;
            public float maxX;
            public float minY;
            public float maxY;

        }

        [Header("Preview Configuration")]
        [SerializeField]
        Camera previewCamera;
        [SerializeField]
        Vector3 previewMinPosition;
        [SerializeField]
        Vector3 previewMaxposition;
        [SerializeField]
        float previewCamSizeMin;
        [SerializeField]
        float previewCamSizeMax;

        public const string rootName = "__Level";
        static LevelGeneration instance = null;

        // Singleton stuff
        public static LevelGeneration Instance {
            // Lazily searches the scene on first use; Awake and Start also assign it so the cached
            // reference is this component.
            get {
                if (instance == null) {
                    instance = FindObjectOfType<LevelGeneration>();
                }
                return instance;
            }
            set {
                instance = value;
            }
        }

        [SerializeField]
        AudioClip[] transitionSounds;
        [SerializeField]
        TileData[] tiles;
        /// <summary>
        /// Snapshot taken with a cloned grid in GenerateLevel, UpdateOriginalLevelData and
        /// RenameLevel; rebuilding operations start from it, so cell edits made only in loadedLevel
        /// are lost on reload or resize unless UpdateOriginalLevelData runs first.
        /// </summary>
        LevelData originalLevel;
        /// <summary>
        /// Shares its grid array with whatever LevelData was passed to GenerateLevel, so
        /// SetMapDataTile also changes the caller's array.
        /// </summary>
        LevelData loadedLevel;

        public Action<LevelData> OnLevelLoadedCallback;

        public TileData[] GetTileTypes { get { return tiles; } }

        /// <summary>
        /// Set through SetLevelDirty and cleared only by SaveLevelToDisk.
        /// </summary>
        public bool IsLevelDirty { get; private set; }

        public TileSet CurrentTileset { get { return loadedLevel.TileSet; } }

        private Transform parentTransform;
        private GameObject parent;

        /// <summary>
        /// Returns an empty string when no LevelGeneration is found in the scene.
        /// </summary>
        public static string CurrentLevelFilePath {
            get {
                if (Instance != null) {
                    return instance.loadedLevel.LevelFilePath;
                }
                return string.Empty;
            }
        }

        public static byte[,] LoadedLevelBytes {
            get {
                if (Instance != null) {
                    return instance.loadedLevel.LevelBytes;
                }
                return null;
            }
        }



        void Start() {
            // TEMP, for some reason instance is NULL by editor play"
            instance = this;
        }

        void Awake() {
            // TEMP, for some reason instance is NULL by editor play"
            instance = this;
        }

        public void GenerateNextLevel(LevelData levelData, bool instant = false) {
            GenerateLevel(levelData, instant);
        }

        public void DestroyExistingLevel() {
            StartCoroutine(DestroyLevel());
        }

        public bool LevelExists() {
            return GameObject.Find(rootName) != null;
        }

        /// <summary>
        /// Clears any existing level first, then spawns every cell with its own random start delay
        /// so tiles rise in a staggered wave unless instant is set.
        /// </summary>
        void GenerateLevel(LevelData level, bool instant = false) {
            DestroyLevelInstant();
            
            WeatherEffectsController.SetWeather(level.TileSet);
            parent = new GameObject(rootName);
            parentTransform = parent.transform;

            // The clone is taken before loadedLevel is assigned, so the snapshot and the live grid
            // never share an array, even when level is originalLevel itself as in ReloadLevel.
            originalLevel = new LevelData(level.LevelFilePath, (byte[,])level.LevelBytes.Clone(), level.TileSet);
            loadedLevel = level;

            // Dimension 0 is rows (world z) and dimension 1 is columns (world x).
            int rowWidth = level.LevelBytes.GetLength(1);
            int rowCount = level.LevelBytes.GetLength(0);

            for (int y = 0; y < rowCount; y++) {
                for (int x = 0; x < rowWidth; x++) {
                    int tileIndex = level.LevelBytes[y, x];

                    Vector3 position = GetPosition3DFromTileIndex(x, y);

                    // Delays range over 0 to 1.25 s and each tile takes 0.75 s, so the whole wave
                    // finishes within 2 s.
                    float tweenDelay = UnityEngine.Random.Range(0f, 1.25f);
                    float tweenTime = 0.75f;
                    float tweenPos = -20f;
                    PlaceTile((Tile)tileIndex, position, instant,tweenDelay, tweenTime, tweenPos);
                }
            }

            // Limits are in tile units and inclusive, for example a 17-column by 16-row grid gives
            // maxX 16 and maxY 15.
            LevelBoundaries boundaries = new LevelBoundaries();
            boundaries.minX = 0;
            boundaries.maxX = rowWidth - 1;
            boundaries.minY = 0;
            boundaries.maxY = rowCount - 1;
            // The boundaries are passed by ref to the main camera's handler and then to the game
            // controller's handler.
            ExecuteEvents.Execute<ICameraAttachHandler>(Camera.main.gameObject, null, (x, y)=> { x.SetCameraBoundaries(ref boundaries); });
            ExecuteEvents.Execute<IBoundariesEventsHandler>(GameController.Instance.gameObject, null, (x, y) => { x.SetLevelBoundaries(ref boundaries); });

            // Receives the LevelData passed in, which shares its grid with loadedLevel.
            if (OnLevelLoadedCallback != null) {
                OnLevelLoadedCallback(level);
            }

            if (previewCamera != null) {
                UpdatePreviewCameraSize(rowWidth, rowCount);
            }
        }

        /// <summary>
        /// Flips rows into world z: with 5 rows, row 0 lands at z 4 and row 4 at z 0.
        /// </summary>
        Vector3 GetPosition3DFromTileIndex(int x, int y) {
            int height = loadedLevel.LevelBytes.GetLength(0);

            Vector3 position = new Vector3(x, 0, height - y-1);
            return position;
        }

        /// <summary>
        /// Inverts GetPosition3DFromTileIndex after rounding, so with 5 rows a position at (2.4, y,
        /// 3.6) maps to column 2, row 5 - 4 - 1 = 0.
        /// </summary>
        void GetPositionTileIndexFromTransform(Vector3 position, out int x, out int y) {
            int height = loadedLevel.LevelBytes.GetLength(0);

            x = Mathf.RoundToInt(position.x);
            y = height - Mathf.RoundToInt(position.z) - 1;
        }

        /// <summary>
        /// The position must round to a cell inside the grid, otherwise the array access throws.
        /// </summary>
        public Tile GetMapDataTile(Vector3 position) {
            int x, y;
            GetPositionTileIndexFromTransform(position, out x, out y);

            return (Tile)loadedLevel.LevelBytes[y, x];
        }

        /// <summary>
        /// Re-spawns whatever the grid records at this position with no tween; a cell holding None
        /// spawns nothing.
        /// </summary>
        public void RestoreTile(Vector3 position) {
            Tile type = GetMapDataTile(position);
            PlaceTile(type, position, instant:true);
        }

        /// <summary>
        /// Only writes the grid; the scene objects are left untouched.
        /// </summary>
        public void SetMapDataTile(Tile type, Vector3 position) {
            int x, y;
            GetPositionTileIndexFromTransform(position, out x, out y);

            loadedLevel.LevelBytes[y, x] = (byte)type;
        }

        /// <summary>
        /// LevelCompleted is reset on every call, including when dirty is false.
        /// </summary>
        public void SetLevelDirty(bool dirty) {
            IsLevelDirty = dirty;
            EditorMetaData.LevelCompleted = false;
        }

        /// <summary>
        /// Makes the current edits the baseline that ReloadLevel, SetTileSet and ResizeLevel
        /// rebuild from.
        /// </summary>
        public void UpdateOriginalLevelData() {
            originalLevel = new LevelData(loadedLevel.LevelFilePath, (byte[,])loadedLevel.LevelBytes.Clone(), loadedLevel.TileSet);
        }

        // When the player removes or places tile we need to
        // notify others to update their level
        [PunRPC]
        public void RpcGamePlaceTile(Tile type, Vector3 position, bool instant, float tweenDelay, float tweenTime, float posOffset) {
            // Passes the sender's delay, time and offset through, so every client runs the same
            // tween.
            PlaceTile(type, position, instant, tweenDelay, tweenTime, posOffset);
        }

        /// <summary>
        /// Outside edit state the cell is set to None in the grid; in edit state the grid keeps the
        /// old value and only the object is removed.
        /// </summary>
        public void RemoveTile(GameObject floorTile) {
            if (!GameController.IsInLevelEditState) {
                SetMapDataTile(Tile.None, floorTile.transform.position);
            }
            AnimatedDestroy(floorTile);
        }

        /// <summary>
        /// Shrinks the object to zero over 0.2 s and destroys it when the tween completes.
        /// </summary>
        public static void AnimatedDestroy(GameObject tile) {
            tile.transform.DOScale(0, 0.2f).OnComplete(() => {
                Destroy(tile);
            });
        }

        /// <summary>
        /// Spawns the prefab for one tile at a snapped grid position under the level root, adding
        /// an optional secondary tile beneath it, and then either records the spawn for replay or
        /// tweens it in.
        /// </summary>
        public void PlaceTile(Tile type, Vector3 position, bool instant, float tweenDelay = 0.0f, float tweenTime = 0.75f, float posOffset = -20.0f) {
            if (type == Tile.None) {
                return;
            }

            // Values outside the tiles array are ignored, so a grid byte with no configured entry
            // simply produces no object.
            int tileIndex = (int)type;
            if (tileIndex < 0 || tileIndex >= tiles.Length) {
                return;
            }

            TileData data = tiles[tileIndex];
            GameObject prefab = data.prefab;
            if (loadedLevel.TileSet == TileSet.Snow) {
                if (data.alternativesPrefabs.snowPrefab != null) {
                    prefab = data.alternativesPrefabs.snowPrefab;
                }
            }

            // Snaps to whole tiles on the ground plane, for example (3.4, 7, 1.6) becomes (3, 0,
            // 2).
            position.x = Mathf.Round(position.x);
            position.y = 0;
            position.z = Mathf.Round(position.z);

            Transform secondaryTransform = null;
            Transform mainTransform = null;

            // The secondary tile sits at ground level and the main prefab goes one unit above it,
            // for example Tree on Grass if configured that way.
            if (data.secondaryTile != Tile.None) {
                TileData secData = tiles[(int)data.secondaryTile];
                GameObject secondaryPrefab = secData.prefab;
                if (loadedLevel.TileSet == TileSet.Snow) {
                    if (secData.alternativesPrefabs.snowPrefab != null) {
                        secondaryPrefab = secData.alternativesPrefabs.snowPrefab;
                    }
                }

                GameObject secondaryInstance = Instantiate(secondaryPrefab, position, Quaternion.identity);
                secondaryTransform = secondaryInstance.transform;
                secondaryTransform.SetParent(parentTransform);
                position.y += 1;
            }

            // The prefab's own local offset is added so its authored height or shift is kept.
            position = position + prefab.transform.localPosition;

            GameObject instance = Instantiate(prefab, position, Quaternion.identity);
            mainTransform = instance.transform;
            mainTransform.SetParent(parentTransform);

            // While recording, the replay action is sent instead of tweening here, so no tween is
            // started in this branch.
            if (ReplaySystem.Instance.CurrentState == ReplaySystem.State.Recording) {
                Actions.SendPersistentAction(new SpawnTileReplayAction(instance, instant, tweenDelay, tweenTime, posOffset));
            } else {
                // Tiles flagged as not tweenable, or instant placement, appear at their final
                // position at once.
                if (data.canTween && !instant) {
                    if (secondaryTransform != null) {
                        TweenTransformIn(secondaryTransform, tweenDelay, tweenTime , posOffset);
                    }
                    TweenTransformIn(mainTransform, tweenDelay, tweenTime, posOffset);
                }
            }
        }

        /// <summary>
        /// Returns a new rows by cols grid filled with Floor, then copies the overlapping top-left
        /// block of the original.
        /// </summary>
        byte[,] ResizeArray(byte[,] original, int rows, int cols) {
            byte[,] newArray = new byte[rows, cols];
            for (int row = 0; row < rows; row++) {
                for (int col = 0; col < cols; col++) {
                    newArray[row, col] = (byte)Tile.Floor;
                }
            }

            // Copy existing data
            int copyRows = Mathf.Min(rows, original.GetLength(0));
            int copyCols = Mathf.Min(cols, original.GetLength(1));

            // Example: resizing 3x4 to 5x2 copies rows 0 to 2, columns 0 to 1; rows 3 and 4 stay
            // Floor and columns 2 and 3 are dropped.
            for (int row = 0; row < copyRows; row++) {
                for (int col = 0; col < copyCols; col++) {
                    newArray[row, col] = original[row, col];
                }
            }

            return newArray;
        }

        // Resizes the level the same way the player and camera bounds are set.
        // Resizing and saving is not the same as we save tiles relative to the map bounds.
        // e.g
        //00000111121000240
        //00000001200000320
        //00000001200000320
        //00000001201112220
        //00000001200000120
        //00000344400000120
        //01111122200000020
        //00044444400000120
        //00044444400000020
        //44444444444444444
        //44444444444444444
        //44444444444444444
        //44444444444444444
        //04444444444444440
        //22222222221211222
        //22222222221211222
        // results in 16x17 level. Resizing to instead 20x20 the actual data ouput saved on disk is going to look like
        //  00000000000000000000
        //  00000000000000000000
        //  00000111121000240000
        //  00000001200000320000
        //  00000001200000320000
        //  00000001201112220000
        //  00000001200000120000
        //  00000344400000120000
        //  01111122200000020000
        //  00044444400000120000
        //  00044444400000020000
        //  44444444444444444000
        //  44444444444444444000
        //  44444444444444444000
        //  44444444444444444000
        //  04444444444444440000
        //  22222222221211222000
        //  22222222221211222000
        //  00000000000000000000
        //  00000000000000000000
        public void ResizeLevel(int newRows, int newCols) {
            // Resizes from the originalLevel snapshot, not loadedLevel.
            int originalRowCount = originalLevel.LevelBytes.GetLength(0);
            int originalColCount = originalLevel.LevelBytes.GetLength(1);

            // Existing cells keep their row and column indices, so any growth or shrink happens at
            // the bottom and right of the array.
            byte[,] resizedArray = ResizeArray(originalLevel.LevelBytes, newRows, newCols);
            LevelData resizedLevelData = new LevelData(originalLevel.LevelFilePath, resizedArray, originalLevel.TileSet);
            
            SetLevelDirty(true);
            DestroyLevelInstant();
            // GenerateLevel takes a fresh snapshot, so the resized grid becomes the new
            // originalLevel.
            GenerateLevel(resizedLevelData, true);

            // Reposition traps
            int offsetTrapRowPosition = newRows - originalRowCount;
            // Because row r sits at z = rows - r - 1, keeping rows in place shifts every tile by
            // newRows - oldRows in z; traps move by the same amount to stay on their tiles, for
            // example 16 to 20 rows moves a trap from z 0 to z 4.
            var allTraps = FindObjectsOfType<TrapInstantiator>();
            foreach (var trap in allTraps) {
                Vector3 position = trap.transform.position;
                position.z += offsetTrapRowPosition;
                trap.transform.position = position;

                // If the trap is not within the boundaries destroy it.
                if (position.x >= newCols || position.z >= newRows || position.x < 0 || position.z < 0) {
                    // Traps whose shifted position falls outside 0 to newCols-1 in x or 0 to
                    // newRows-1 in z are removed.
                    Destroy(trap.gameObject);
                }
            }
        }

        /// <summary>
        /// Discards edits not copied into originalLevel and rebuilds without tweens.
        /// </summary>
        public void ReloadLevel() {
            DestroyLevelInstant();
            GenerateLevel(originalLevel, true);
        }

        public void SetTileSet(TileSet tileset) {
            // The tileset is changed on the snapshot because ReloadLevel rebuilds from it, which
            // also updates the weather through GenerateLevel.
            originalLevel.TileSet = tileset;
            ReloadLevel();
            SetLevelDirty(true);
        }

        public void DestroyLevelInstant() {
            // Only the server removes networked traps, and it does so for every client.
            if (this.isServer()) {
                GameObject[] traps = GameObject.FindGameObjectsWithTag(Tags.Trap);
                foreach (GameObject trap in traps) {
                    PhotonNetwork.Destroy(trap);
                }
            }

            // Unity destroys the root at the end of the frame, taking every tile parented to it.
            GameObject parent = GameObject.Find(rootName);
            Destroy(parent);

            // Tile and trap counters are reset together with the level.
            TrapCountModel.ForceReset();
            TileCountModel.ForceReset();
        }

        /// <summary>
        /// Animated teardown: after 1 s, traps and tiles fly up with random delays, and the root is
        /// destroyed once they have had time to finish.
        /// </summary>
        System.Collections.IEnumerator DestroyLevel() {

            GameObject parent = GameObject.Find(rootName);
            if (parent) {
                // Nothing happens when no root exists.
                yield return new WaitForSeconds(1f);
                // De-tween out
                try {
                    // Trap transform out
                    foreach (GameObject trap in GameObject.FindGameObjectsWithTag(Tags.Trap)) {
                        BaseTrap currentTrap = trap.GetComponent<BaseTrap>();
                        if (currentTrap != null) {
                            currentTrap.TrapAnimateOut();
                        }
                        // Each trap gets its own 0 to 1.25 s delay; it is removed over the network
                        // when its tween ends.
                        TweenTransformOutTrap(trap.transform, UnityEngine.Random.Range(0f, 1.25f));
                    }

                    // Floors transform out
                    foreach (Transform child in parent.transform) {
                        // Tiles keep their objects until the root is destroyed below.
                        TweenTransformOut(child, UnityEngine.Random.Range(0f, 1.25f));
                    }
                } catch {
                    // Any failure while starting the tweens falls back to immediate removal.
                    DestroyLevelInstant();
                }

                // Longest delay 1.25 s plus the 0.75 s tween gives 2 s, so every tile has left
                // before the root is destroyed.
                yield return new WaitForSeconds(2f);
                if (parent != null) {
                    Destroy(parent);
                }
            }
        }

        /// <summary>
        /// Moves the object from offset units on Y up or down to its current height with an
        /// overshooting ease; the default -20 means it rises from 20 units below.
        /// </summary>
        public void TweenTransformIn(Transform targetTransform, float delay, float tweenTime, float offset = -20.0f) {
            AudioSource audio = targetTransform.gameObject.AddComponent<AudioSource>();
            // transitionSounds must hold at least one clip, since the index is drawn from 0 to
            // Length - 1.
            audio.clip = transitionSounds[UnityEngine.Random.Range(0, transitionSounds.Length)];
            audio.pitch = UnityEngine.Random.Range(0.8f, 1.2f);
            audio.spatialBlend = 0.8f;
            audio.playOnAwake = false;
            // The target height is read before the object is moved to its start point.
            Vector3 final = targetTransform.position;
            Vector3 initial = final;
            initial.y += offset;
            targetTransform.position = initial;
            // The sound plays when the delayed tween actually starts, and the temporary
            // AudioSource is removed when it ends.
            targetTransform.DOMoveY(final.y, tweenTime).SetDelay(delay).SetEase(Ease.OutBack).OnStart(() => { audio.Play();}).OnComplete(() => { Destroy(audio); });
        }

        /// <summary>
        /// Mirror of TweenTransformIn: lifts the object 20 units over 0.75 s with an ease that
        /// pulls back first; the object itself is not destroyed here.
        /// </summary>
        public void TweenTransformOut(Transform targetTransform, float delay) {
            AudioSource audio = targetTransform.gameObject.AddComponent<AudioSource>();
            audio.clip = transitionSounds[UnityEngine.Random.Range(0, transitionSounds.Length)];
            audio.spatialBlend = 0.8f;
            audio.pitch = UnityEngine.Random.Range(0.8f, 1.2f);
            audio.playOnAwake = false;
            Vector3 final = targetTransform.position;
            final.y += 20;
            targetTransform.DOMoveY(final.y, 0.75f).SetDelay(delay).SetEase(Ease.InBack).OnStart(()=> { audio.Play(); }).OnComplete(() => { Destroy(audio); });
        }

        /// <summary>
        /// Tells the trap's handlers to disable it before it flies up 20 units, then removes it
        /// when the tween completes.
        /// </summary>
        private void TweenTransformOutTrap(Transform targetTransform, float delay) {
            Vector3 final = targetTransform.position;
            final.y += 20;
            ExecuteEvents.Execute<ITrapEventHandler>(targetTransform.gameObject, null, (x, y) => x.OnDisableTrap());
            targetTransform.DOMoveY(final.y, 0.75f).SetDelay(delay).SetEase(Ease.InBack).OnComplete(() => {
                DestroyTrap(targetTransform.gameObject);
            });
        }

        /// <summary>
        /// On clients this does nothing, since only the server destroys networked objects.
        /// </summary>
        void DestroyTrap(GameObject trap) {
            if (this.isServer()) {
                PhotonNetwork.Destroy(trap);
            }
        }

        /// <summary>
        /// Only runs in the editor; it overwrites the file at the loaded level's path and then
        /// clears the dirty flag.
        /// </summary>
        public void SaveLevelToDisk() {
            if (GameController.Instance.IsEditor) {
                // Get the level name according to the file path
                string filePath = loadedLevel.LevelFilePath;

                // Local message
                com.lordelix.TIAD.UI.ChatSystem.ShowSystemMessage(LocalisationManager.GetLocalisedString("system_message_level_saved"));

                // Save the XML file wherever the level filename is
                SaveDataToLocation(filePath);

                // Finally lets mark the level as not dirty
                IsLevelDirty = false;
            }
        }

        /// <summary>
        /// A level counts as playable only when both the spawn-point and goal checks pass; the
        /// result is stored in the file, not enforced.
        /// </summary>
        private bool IsLevelValid() {
            // Basic checks
            bool validSpawnPoints = CheckForSpawnPoints();
            bool validGoals = CheckForGoals();

            return validSpawnPoints && validGoals;
        }

        private bool CheckForGoals() {
            var goals = GameObject.FindGameObjectsWithTag(Tags.Goal);
            return goals.Length > 0;
        }

        /// <summary>
        /// Multiplayer levels need at least 4 spawn points and any other type needs 1.
        /// </summary>
        private bool CheckForSpawnPoints() {
            var spawnPoints = FindObjectsOfType<UnityEngine.Networking.NetworkStartPosition>();
            return spawnPoints.Length >= (EditorMetaData.CurrentLevelType == LevelXML.LevelType.Multiplayer ? 4 : 1);
        }

        /// <summary>
        /// Builds a LevelXML from the live grid, the current tileset, editor metadata and every
        /// trap instantiator in the scene, then serializes it to path, replacing any existing file.
        /// </summary>
        private void SaveDataToLocation(string path) {
            string levelBytesString = ConvertCurrentLevelToString();
            
            // Save the XML file
            LevelXML levelXML = new LevelXML();

            // Tile data in string format
            levelXML.TileData = levelBytesString;

            // Save tileset info
            levelXML.TileSet = CurrentTileset;

            // Save the level name
            levelXML.LevelName = Path.GetFileNameWithoutExtension(path);

            // Save the author name fetching it from the correct sources
            levelXML.LevelAuthor = SteamManager.Initialized ? Steamworks.SteamFriends.GetPersonaName() : Config.User.Player.PlayerName;

            // Is this level valid for gameplay? I.e there is a goal to reach
            levelXML.Playable = IsLevelValid();

            // Save the save metadata
            levelXML.Type = EditorMetaData.CurrentLevelType;
            // Challenge settings are copied from EditorMetaData as they are at save time.
            levelXML.ChallengeTimelimit = EditorMetaData.ChallengeTimer;
            levelXML.ChallengeTraps = EditorMetaData.PlayerTrapTypes;

            // Save all the traps and their properites
            List<LevelXML.Trap> trapList = new List<LevelXML.Trap>();
            // Objects with this tag but no TrapInstantiator component are skipped.
            GameObject[] levelTraps = GameObject.FindGameObjectsWithTag(Tags.TrapInstantiators);
            foreach (GameObject trap in levelTraps) {
                TrapInstantiator instantiator = trap.GetComponent<TrapInstantiator>();
                if (instantiator != null) {
                    LevelXML.Trap currentTrap = new LevelXML.Trap();
                    currentTrap.Position = trap.transform.position;
                    currentTrap.EulerRotation = trap.transform.rotation.eulerAngles;
                    // Every trap type falls to the default case and is stored unchanged.
                    switch (instantiator.type) {
                        default:
                            currentTrap.TrapType = instantiator.type;
                            break;
                    }
                    trapList.Add(currentTrap);
                }
            }
            levelXML.Traps = trapList;

            // Serialize to the custom levels folder
            XmlSerializer serializer = new XmlSerializer(typeof(LevelXML));
            // The writer is disposed by the using block, which flushes and closes the file even if
            // serialization throws.
            using (StreamWriter writer = new StreamWriter(path)) {
                serializer.Serialize(writer, levelXML);
            }
        }

        /// <summary>
        /// Saves under a new name in the Levels folder of the streaming assets path and then
        /// removes the old file.
        /// </summary>
        public void RenameLevel(string newName) {
            if (GameController.Instance.IsEditor) {
                // Old filepath
                string filePath = loadedLevel.LevelFilePath;

                // Create new file path
                string directory = Application.streamingAssetsPath + Path.DirectorySeparatorChar +"Levels" + Path.DirectorySeparatorChar;
                // For example newName "Bridge" gives <streamingAssetsPath>/Levels/Bridge.lvl.
                string newFilePath = directory + newName + ".lvl";

                // Local message
                com.lordelix.TIAD.UI.ChatSystem.ShowSystemMessage(LocalisationManager.GetLocalisedString("system_message_level_renamed"));

                // Update level
                originalLevel = new LevelData(Path.GetFullPath(newFilePath), (byte[,])originalLevel.LevelBytes.Clone(), originalLevel.TileSet);
                // loadedLevel is rebuilt from originalLevel's grid, so the file written below
                // holds the snapshot grid rather than cell edits not yet copied by
                // UpdateOriginalLevelData.
                loadedLevel = new LevelData(Path.GetFullPath(newFilePath), (byte[,])originalLevel.LevelBytes.Clone(), originalLevel.TileSet);

                // Alert UI
                if (OnLevelLoadedCallback != null) {
                    // Listeners get the renamed level so they can show the new path.
                    OnLevelLoadedCallback(originalLevel);
                }

                // Save file
                SaveDataToLocation(newFilePath);

                // Delete old file, unless it is the one just saved
                if (File.Exists(filePath) && !string.Equals(Path.GetFullPath(filePath), Path.GetFullPath(newFilePath), StringComparison.OrdinalIgnoreCase)) {
                    // The case-insensitive full-path check above keeps a rename to the same name,
                    // or one that differs only in letter case, from deleting the file just
                    // written.
                    File.Delete(filePath);
                }
            }
        }

        /// <summary>
        /// Writes one line per row, cells separated by commas and each line ending in a newline;
        /// for example rows {0,1,1} and {4,0,3} give "0,1,1\n4,0,3\n", and None cells appear as
        /// 255.
        /// </summary>
        string ConvertCurrentLevelToString() {
            int rowWidth = loadedLevel.LevelBytes.GetLength(1);
            int rowCount = loadedLevel.LevelBytes.GetLength(0);
            string levelBytesString = string.Empty;

            for (int i = 0; i < rowCount; i++) {
                for (int j = 0; j < rowWidth; j++) {
                    int tileType = loadedLevel.LevelBytes[i, j];
                    
                    // A comma goes before every cell except the first of a row.
                    levelBytesString += j == 0 ? tileType.ToString() : "," + tileType.ToString();
                }
                levelBytesString += "\n";
            }

            return levelBytesString;
        }

        /// <summary>
        /// Columns, which run along world x.
        /// </summary>
        public int GetLevelWidth() {
            int rowWidth = loadedLevel.LevelBytes.GetLength(1);
            return rowWidth;
        }

        public int GetLevelHeight() {
            int rowCount = loadedLevel.LevelBytes.GetLength(0);
            return rowCount;
        }

        public LevelData GetLoadedLevel() {
            return loadedLevel;
        }

        /// <summary>
        /// Scales the preview camera's position and orthographic size by the larger grid dimension,
        /// then shifts it along the shorter axis to keep the level centred.
        /// </summary>
        void UpdatePreviewCameraSize(int width, int height) {
            int minSize = 6; // Arbitrary number, we want to len determine when to zoom in
            int maxSize = 20;
            
            // Get the largest dimension
            int size = Mathf.Max(width, height);

            // Get position by using size, normalize it between min & max (which maybe are overkill?) and then calculate it
            float t = (float)(size - minSize) / (float)(maxSize - minSize);
            // t = (size - 6) / 14, so a largest side of 13 gives t 0.5; Lerp clamps t, so sides of
            // 6 or less use the minimum values and 20 or more use the maximum.
            Vector3 interpolatedPosition = Vector3.Lerp(previewMinPosition, previewMaxposition, t);

            // Adjust center
            int distance = Mathf.Abs(width - height);
            // Example: width 10 and height 14 give a distance of 4, so the camera moves 2 units
            // towards negative x.
            if (width < height) {
                interpolatedPosition.x -= distance * 0.5f;
            }
            else if(width > height) {
                interpolatedPosition.z -= distance * 0.5f;
            }
            
            // Get camera size
            float interpolatedSize = Mathf.Lerp(previewCamSizeMin, previewCamSizeMax, t);

            // The orthographic size comes from the same t, for example halfway between the minimum
            // and maximum sizes when t is 0.5.
            previewCamera.transform.position = interpolatedPosition;
            previewCamera.orthographicSize = interpolatedSize;
        }
    }
}
