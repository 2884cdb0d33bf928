/*
 * Chooses the next level, parses its XML into a grid of tile bytes and spreads that grid to every
 * client. The master or offline instance picks a level in EnterState, and CreateLevelFromFilePath
 * reads the file, flattens the grid and sends it through RpcLoadLevel. Each client rebuilds the
 * grid and runs LevelUpdate, which tears down the old level and generates the new one. On the
 * master it also spawns trap instantiators, announces the level and moves the game on. Late
 * joiners get the current grid through RpcOnLateConnected, and OnPhotonSerializeView keeps level
 * name and author in step.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Random = UnityEngine.Random;
using com.lordelix.TIAD.PunCallbacks;
using com.lordelix.TIAD.UI;
using com.lordelix.TIAD.statistics;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
    public class LevelGenGameState : BaseGameState, IEditorLoadLevelEvents, INetworkGameEvents, IPunObservable
    {
        // Level
        private string levelName = string.Empty;
        private string levelAuthor = string.Empty;
        /// <summary>
        /// Level names from user config, read in Start; the deck is refilled from this list.
        /// </summary>
        private List<string> availableLevels;
        /// <summary>
        /// Names not yet drawn in the current cycle.
        /// </summary>
        private List<string> currentLevelDeck;
        /// <summary>
        /// Grid indexed as [row, column], that is [height, width].
        /// </summary>
        private byte[,] levelBytes;
        /// <summary>
        /// Set once a grid is built from an RPC, so a later late-join RPC does not rebuild the
        /// level.
        /// </summary>
        private bool levelLoaded = false;
        LevelXML newLevelXML;
        /// <summary>
        /// Raw comma-separated tile text taken from the level XML.
        /// </summary>
        private string levelStringData;

        protected override GameController.GameState StateType
        {
            get { return GameController.GameState.LevelGeneration; }
        }

        protected override float TimeLimit
        {
            get { return -1; }
        }

        protected void Start()
        {
            availableLevels = Config.User.Game.ActiveLevels;
        }

        /// <summary>
        /// A preset level name from config takes priority. Otherwise, with levels A, B and C, the
        /// deck is filled and each call draws and removes one random name; after three draws the
        /// empty deck is refilled. Each level plays once per cycle, though the last of one cycle
        /// can repeat as the first of the next. availableLevels must hold at least one name.
        /// </summary>
        private string GetRandomLevelName()
        {
            // If there's a preset level set, return it
            if(!string.IsNullOrEmpty(Config.Game.Level.LevelName))
            {
                return Config.Game.Level.LevelName;
            }

            // Use a random deck reshuffle system
            if (currentLevelDeck == null || currentLevelDeck.Count == 0)
            {
                currentLevelDeck = new List<string>(availableLevels);
            }
            string level = currentLevelDeck[UnityEngine.Random.Range(0, currentLevelDeck.Count)];
            currentLevelDeck.Remove(level);
            return level;
        }

        public void LoadLevel(string levelName, bool fromResources)
        {
            CreateLevelFromFilePath(levelName, fromResources);
        }

        /// <summary>
        /// Reads the level XML into newLevelXML, turns its TileData into levelBytes, stores
        /// challenge and editor metadata, and then broadcasts the grid. Clients receive the grid,
        /// not the file, so this only needs to run where the file can be read.
        /// </summary>
        private void CreateLevelFromFilePath(string levelName, bool fromResources)
        {
            levelStringData = string.Empty;

            XmlSerializer serializer = new XmlSerializer(typeof(LevelXML));
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            // DTDs are ignored and no resolver is set, so parsing fetches no external resources.
            readerSettings.DtdProcessing = DtdProcessing.Ignore;
            readerSettings.XmlResolver = null;

            if (fromResources)
            {
                // Resource levels are looked up under ChallengeLevels by name; otherwise levelName
                // is used as a file path.
                TextAsset levelXML = Resources.Load<TextAsset>("ChallengeLevels/" + levelName);

                // The asset text is copied into a memory stream and rewound to the start so an
                // XmlReader can read it just like the file case.
                var stream = new MemoryStream();
                var writer = new StreamWriter(stream);
                writer.Write(levelXML.text);
                writer.Flush();
                stream.Position = 0;
                newLevelXML = (LevelXML)serializer.Deserialize(XmlReader.Create(stream, readerSettings));
            }
            else
            {
                using (var streamReader = new StreamReader(levelName))
                {
                    newLevelXML = (LevelXML)serializer.Deserialize(XmlReader.Create(streamReader, readerSettings));
                }
            }

            levelStringData = newLevelXML.TileData;

            StringReader stringReader = new StringReader(levelStringData);
            var lines = new List<string>();

            string line;
            while ((line = stringReader.ReadLine()) != null)
            {
                lines.Add(line);
            }

            // Each line is one row and the column count comes from the first line: "0,1,2" and
            // "3,4,5" give a 2 by 3 grid with levelBytes[1, 0] equal to 3. A row shorter than the
            // first leaves its last cells at zero, and each value must parse as a byte from 0 to
            // 255 or byte.Parse throws.
            int height = lines.Count;
            int width = lines[0].Split(',').Length;
            levelBytes = new byte[height, width];
            for (var h = 0; h < height; ++h)
            {
                var line_byte_values = lines[h].Split(',');

                for (var w = 0; w < line_byte_values.Length; w++)
                {
                    levelBytes[h, w] = byte.Parse(line_byte_values[w]);
                }
            }

            // Set challenge trap data
            if (GameController.Instance.IsChallengeMode)
            {
                CurrentChallengeData.SetTraps(newLevelXML.ChallengeTraps);
                CurrentChallengeData.SetTimelimit(newLevelXML.ChallengeTimelimit);
            }

            // Editor metadata is stored in every mode, not only in the editor.
            EditorMetaData.ChallengeTimer = newLevelXML.ChallengeTimelimit;
            EditorMetaData.CurrentLevelType = newLevelXML.Type;
            EditorMetaData.PlayerTrapTypes = newLevelXML.ChallengeTraps;

            // Flattened row by row so the whole grid travels as one RPC argument.
            byte[] levelData = FlattenArray(levelBytes);
            LevelGeneration.TileSet tileset = newLevelXML.TileSet;
            // Send the level data with row/column lengths to the clients to unflatten as multidimensional array
            photonView.RPC("RpcLoadLevel", PhotonTargets.All, levelData, levelBytes.GetLength(1), levelBytes.GetLength(0), levelName, tileset);
        }

        /// <summary>
        /// Creates one empty, tagged object per trap in the XML, carrying a TrapInstantiator set to
        /// that trap type with instant spawning off; the tag lets LevelUpdate find and destroy
        /// these before the next level.
        /// </summary>
        private void SpawnWorldTraps()
        {
            foreach(LevelXML.Trap trap in newLevelXML.Traps)
            {
                GameObject trapInstantiatorObj = new GameObject("Trap " + trap.TrapType + " instantiator");
                trapInstantiatorObj.tag = Tags.TrapInstantiators;
                trapInstantiatorObj.transform.position = trap.Position;
                trapInstantiatorObj.transform.rotation = Quaternion.Euler(trap.EulerRotation);
                TrapInstantiator trapInstantiator = trapInstantiatorObj.AddComponent<TrapInstantiator>();
                trapInstantiator.InstantSpawn = false;
                trapInstantiator.type = trap.TrapType;
            }
        }

        /// <summary>
        /// Shown with the last argument false, whereas the serialized path passes true.
        /// </summary>
        [PunRPC]
        private void RpcShowLevelDetails(string levelName, string levelAuthor)
        {
            GameLevelDetailsOverlay.ShowLevelDetails(levelName, levelAuthor, false);
        }

        /// <summary>
        /// Row-major copy where index = column + row × width, so with width 3 the cell [1, 2] lands
        /// at index 5.
        /// </summary>
        byte[] FlattenArray(byte[,] array)
        {
            byte[] flattenedArray = new byte[array.GetLength(0) * array.GetLength(1)];
            for (int r = 0; r < array.GetLength(0); r++)
            {
                for (int c = 0; c < array.GetLength(1); c++)
                {
                    var index = c + r * array.GetLength(1);
                    flattenedArray[index] = array[r, c];
                }
            }
            return flattenedArray;
        }

        /// <summary>
        /// Width must be positive so UnflattenArray can divide by it. Width × height, computed as a
        /// long to avoid int overflow, must exactly equal the array length. A height of zero passes
        /// only with an empty array.
        /// </summary>
        private static bool IsValidLevelSize(byte[] array, int width, int height)
        {
            return array != null && width > 0 && height >= 0 && (long)width * height == array.Length;
        }

        /// <summary>
        /// Inverse of FlattenArray: with width 3, index 5 gives row 5 / 3 = 1 and column 5 % 3 = 2.
        /// </summary>
        byte[,] UnflattenArray(byte[] array, int width, int height) {
            byte[,] unflattenedArray = new byte[height, width];
            for (int i = 0; i < array.Length; i++) {
                int col = i % width;
                int row = i / width;
                unflattenedArray[row, col] = array[i];
            }
            return unflattenedArray;
        }

        /// <summary>
        /// Every client covers the screen, turns replay off and clears levelLoaded. Only the master
        /// or offline instance picks and loads a level, which reaches the others through
        /// RpcLoadLevel.
        /// </summary>
        protected override void EnterState()
        {
            base.EnterState();
            ScreenWipe.Instance.ShowScreen();
            ReplaySystem.Instance.CurrentState = ReplaySystem.State.Off;

            levelLoaded = false;
            // Generate the level
            if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
            {
                // In the editor nothing is loaded here. Workshop challenge levels are read from a
                // file path, other challenge levels from Resources, and normal games draw from the
                // deck.
                if (!GameController.Instance.IsEditor)
                {
                    if(CurrentChallengeData.IsChallengeMode)
                    {
                        LoadLevel(CurrentChallengeData.CurrentLevel.File, !CurrentChallengeData.CurrentLevel.WorkshopLevel);
                    }
                    else
                    {
                        string randomLevel = GetRandomLevelName();
                        LoadLevel(randomLevel, false);
                    }
                }
            }

            // Reset the failure count fof the game controller
            GameController.Instance.ResetFailureCount();


            GameObject[] players = PlayerHelper.GetPlayers();
            foreach (GameObject p in players)
            {
                // Make sure the player is still in the map to avoid warping back to world origin
                CharacterMovement movement = p.GetComponent<CharacterMovement>();
                if (!movement.Dead && movement.Spawned)
                {
                    movement.ForceKillLevelGenState();
                }
            }
        }

        /// <summary>
        /// Leaving the state clears every player's death markers from the finished level.
        /// </summary>
        protected override void ExitState()
        {
            base.ExitState();

            // Reset all player death markers
            foreach (var player in PlayerHelper.GetPlayers())
            {
                ExecuteEvents.Execute<ICharacterShowDeathMarkers>(player, null, (x, y) => x.ResetDeathMarkers());
            }             
        }

        /// <summary>
        /// Runs on every client, the sender included. A grid that fails the size check is dropped
        /// without marking a level as loaded.
        /// </summary>
        [PunRPC]
        private void RpcLoadLevel(byte[] levelData, int width, int height, string levelName, LevelGeneration.TileSet tileset)
        {
            if (!IsValidLevelSize(levelData, width, height))
            {
                return;
            }

            byte[,] levelTiles = UnflattenArray(levelData, width, height);
            LevelData data = new LevelData(levelName, levelTiles, tileset);

            levelLoaded = true;

            StartCoroutine(LevelUpdate(data));
        }

        /// <summary>
        /// Removing the old level is instant in the editor; in a normal game DestroyExistingLevel
        /// runs and the coroutine waits 4 seconds before building.
        /// </summary>
        private IEnumerator LevelUpdate(LevelData levelData)
        {
            LevelGeneration.Instance.SetLevelDirty(false);

            if (LevelGeneration.Instance.LevelExists())
            {
                if(GameController.Instance.IsEditor)
                {
                    LevelGeneration.Instance.DestroyLevelInstant();
                }
                else
                {
                    LevelGeneration.Instance.DestroyExistingLevel();
                    yield return new WaitForSeconds(4);
                }
            }

            // Destroy all trap instantiators
            foreach (GameObject trapInstantiator in GameObject.FindGameObjectsWithTag(Tags.TrapInstantiators))
            {
                Destroy(trapInstantiator);
            }

            // Every client generates the level; only the steps after this are limited to the
            // master.
            LevelGeneration.Instance.GenerateNextLevel(levelData, GameController.Instance.IsEditor);

            if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
            {
                if(newLevelXML != null)
                {
                    levelName = newLevelXML.LevelName;
                    levelAuthor = newLevelXML.LevelAuthor;
                
                    // A challenge level with no name in its XML takes the challenge entry's name
                    // and no author.
                    if(GameController.Instance.IsChallengeMode && string.IsNullOrEmpty(levelName))
                    {
                        levelName = CurrentChallengeData.CurrentLevel.Name;
                        levelAuthor = string.Empty;
                    }

                    // Show level name and pass to connected peers
                    if(!string.IsNullOrEmpty(levelName))
                    {
                        photonView.RPC("RpcShowLevelDetails", PhotonTargets.All, levelName, levelAuthor);
                    }

                    DiscordController.Instance.SetLevelName(levelName);
                    // Traps are spawned only after the new level has been generated.
                    SpawnWorldTraps();
                }
                
            }
            // Outside the editor, clients show the new level camera for 2 seconds. The master then
            // asks for the edit state in the editor, or for the next state otherwise.
            if (!GameController.Instance.IsEditor)
            {
                // Show and hide the new stage for a few seconds before moving to round start
                ExecuteEvents.Execute<ICameraAttachHandler>(Camera.main.gameObject, null, (x, y) => x.ShowNewLevelCam());
                yield return new WaitForSeconds(2);
            }
            if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
            {
                if (GameController.Instance.IsEditor)
                {
                    ExecuteEvents.Execute<IGameStateChangeRequestHandler>(gameObject, null, (x, y) => x.EnterState(GameController.GameState.LevelEditState));
                }
                else
                {
                    ExecuteEvents.Execute<IGameStateChangeRequestHandler>(gameObject, null, (x, y) => x.MoveToNextState());
                }
            }
        }

        /// <summary>
        /// Sent to all clients when a player joins, but only a client that has not yet loaded a
        /// level builds it. The level name arrives empty, and GenerateNextLevel gets true as its
        /// second argument, the value the editor path also passes.
        /// </summary>
        [PunRPC]
        public void RpcOnLateConnected(byte[] levelData, int width, int height, string levelName, LevelGeneration.TileSet tileset) 
        {
            if(!levelLoaded)
            {
                if (!IsValidLevelSize(levelData, width, height))
                {
                    return;
                }

                byte[,] levelTiles = UnflattenArray(levelData, width, height);
                LevelData data = new LevelData(levelName, levelTiles, tileset);
                levelLoaded = true;
                LevelGeneration.Instance.GenerateNextLevel(data, true);
            }
        }

        /// <summary>
        /// Only the master answers a join, not an offline instance; it resends
        /// LevelGeneration.LoadedLevelBytes if a level exists, which also replaces the levelBytes
        /// field.
        /// </summary>
        public void OnGamePlayerConnected()
        {
            if(PhotonNetwork.isMasterClient)
            {
                levelBytes = LevelGeneration.LoadedLevelBytes;
                if(levelBytes != null)
                {
                    byte[] levelData = FlattenArray(levelBytes);
                    photonView.RPC("RpcOnLateConnected", PhotonTargets.All, levelData, levelBytes.GetLength(1), levelBytes.GetLength(0), string.Empty, LevelGeneration.Instance.CurrentTileset);
                }
            }
        }

        public void OnGamePlayerDisconnected(GameObject player) { }
        public void OnNetPlayerCreated(GameObject player) { }
        public void OnNetPlayerDestroyed(GameObject player) { }

        /// <summary>
        /// The writer sends name then author, and readers must take them in the same order. Readers
        /// then update the Discord level name and show the details overlay with the last argument
        /// true.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting)
            {
                stream.SendNext(levelName);
                stream.SendNext(levelAuthor);
            }
            else
            {
                levelName = (string)stream.ReceiveNext();
                levelAuthor = (string)stream.ReceiveNext();
                DiscordController.Instance.SetLevelName(levelName);
                GameLevelDetailsOverlay.ShowLevelDetails(levelName, levelAuthor, true);
            }
        }
    }
}
