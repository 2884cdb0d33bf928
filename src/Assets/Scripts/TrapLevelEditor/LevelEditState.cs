/*
 * Runs the level editor as a game state with two modes, tile painting and trap placement, switched
 * by a button or key through the CurrentEditMode property. Each frame, Update refreshes the undo
 * and redo buttons and polls input while the state is active. Every 2.5 seconds it also respawns
 * all players. In tile mode, a right-button stroke paints single cells and a left-button drag
 * fills a rectangle; in trap mode, input goes to the PlayerTrapPlacing component. Every tile or
 * trap change is made through a command object recorded into an UndoSystem group, so a whole
 * stroke or drag undoes in one step.
 */
using System;
using System.Collections.Generic;
using com.lordelix.TIAD.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace com.lordelix.TIAD
{
    public class LevelEditState : BaseGameState, IBoundariesEventsHandler, IEditorEvents, IBuildGameStateEventsHandler
    {
        public enum EditMode
        {
            Tiles,
            Traps
        }

        [SerializeField]
        private HidingPanel tileSelectionPanel;
        [SerializeField]
        private TileSelection tileSelection;
        [SerializeField]
        private DragSelectAreaMesh areaMesh;
        [SerializeField]
        private Button undoButton;
        [SerializeField]
        private Button redoButton;
        [SerializeField]
        private Button toggleModeButton;
        [SerializeField]
        private Button toggleModeButton2;
        [SerializeField]
        private Text toggleModeText;
        [SerializeField]
        private Text toggleModeText2;
        [SerializeField]
        private GameObject deleteHelp;
        [SerializeField]
        private GameObject dragTilesHelp;
        [SerializeField]
        private GameObject singleTileHelp;

        [SerializeField]
        private HidingPanel trapSelectionPanel;
        [SerializeField]
        private TrapSelection trapSelection;
        [SerializeField]
        private PlayerTrapPlacing trapPlacing;

        /// <summary>
        /// Tile type written by both placement methods; changed through OnSetActiveTileType.
        /// </summary>
        private LevelGeneration.Tile activeTileType = LevelGeneration.Tile.Floor;
        private UndoSystem undoSystem = new UndoSystem();
        private EditMode currentEditMode;
        /// <summary>
        /// Trap types never offered in the editor's trap list, whatever the level type;
        /// UpdateTrapList checks a copy of it.
        /// </summary>
        private TrapDefines.TrapType[] excludedTraps = { 
            TrapDefines.TrapType.Bomb,
            TrapDefines.TrapType.Floor,
            TrapDefines.TrapType.Lava,
            TrapDefines.TrapType.Mine,
            TrapDefines.TrapType.ClearFloor
        };
        /// <summary>
        /// Set through SetLevelBoundaries. SnapToGrid and IsWithinBoundaries use minY and maxY as
        /// limits on world z.
        /// </summary>
        private LevelGeneration.LevelBoundaries boundaries;

        // Undo and redo support
        private KeyCode undoKey = KeyCode.Z;
        private KeyCode redoKey = KeyCode.Y;

        // Delete a trap
        private KeyCode deleteTrapKey = KeyCode.Delete;

        // Finish the level
        private KeyCode toggleStateKey = KeyCode.T;

        // Plane to check for mouse click
        private Plane groundPlane = new Plane(Vector3.up, new Vector3(0, 0.5f, 0));

        /// <summary>
        /// Time of the last forced respawn in Update, compared against a 2.5 second interval.
        /// </summary>
        private float lastRespawnTime;
        private bool cameraDisable = false;

        // Single tile placement
        private bool startedSingleTilePlacement;
        /// <summary>
        /// Cells painted during the current right-button stroke. The list is recreated at the start
        /// of each stroke, so each cell is painted at most once per stroke.
        /// </summary>
        private List<Vector3> previousPlacedPositions;

        // Tile dragging
        private bool startedDragTilePlacement;
        /// <summary>
        /// Snapped cell where the left-button drag began; together with currentDragTilePosition it
        /// spans the rectangle filled on release.
        /// </summary>
        private Vector3 startedDragTilePosition;
        private Vector3 currentDragTilePosition;

        /// <summary>
        /// Setting the mode cancels any stroke or drag in progress by clearing both flags. It
        /// refreshes the panels only while the state is active, then starts or stops trap
        /// placement. ToggleMode goes through this setter, while EnterState and ExitState read the
        /// field directly.
        /// </summary>
        private EditMode CurrentEditMode
        {
            get { return currentEditMode; }
            set
            {
                currentEditMode = value;
                startedSingleTilePlacement = false;
                startedDragTilePlacement = false;

                if (ActiveState)
                {
                    ShowPanels();
                }
                // If the new state is the trap mode, then make sure we setup the placement 
                // - it will release it automatically when exiting    
                if (currentEditMode == EditMode.Traps)
                {
                    // Trap mode binds placement to the local network player before entering it,
                    // and clears any selection in the trap list.
                    trapPlacing.AttachPlayer(NetPlayer.GetLocalNetPlayer());
                    trapPlacing.EnterState();
                    trapSelection.DeselectTrap();

                    // Hides a drag rectangle that may still be shown, since the drag flag was just
                    // cleared.
                    areaMesh.Hide();
                }
                else
                {
                    trapPlacing.ExitState();
                }
            }
        }

        protected override GameController.GameState StateType
        {
            get
            {
                return GameController.GameState.LevelEditState;
            }
        }

        protected void Start()
        {
            undoButton.onClick.AddListener(Undo);
            redoButton.onClick.AddListener(Redo);
            toggleModeButton.onClick.AddListener(ToggleMode);
        }

        /// <summary>
        /// Returns the editor to a clean start. Every player respawns at one random spawn point if
        /// any exists, every object tagged as a trap is removed, and the level is reloaded.
        /// </summary>
        private void RestartGame()
        {
            Transform spawnPoint = GetSpawnPoint();
            if (spawnPoint != null)
            {
                foreach (GameObject playerObject in PlayerHelper.GetPlayers())
                {
                    ExecuteEvents.Execute<ICharacterRespawnHandler>(playerObject, null, (x, y) => x.Respawn(spawnPoint.position, Quaternion.identity));
                }
            }

            GameObject[] traps = GameObject.FindGameObjectsWithTag(Tags.Trap);
            foreach (GameObject trapObj in traps)
            {
                ExecuteEvents.Execute<ITrapEventHandler>(trapObj, null, (x, y) => x.RemoveTrap(false, true));
            }

            LevelGeneration.Instance.ReloadLevel();
        }

        private void ShowPanels()
        {
            // Help objects and button captions follow the mode. The captions name the mode the
            // toggle would switch to, so in trap mode they offer tiles.
            deleteHelp.SetActive(currentEditMode == EditMode.Traps);
            dragTilesHelp.SetActive(currentEditMode == EditMode.Tiles);
            singleTileHelp.SetActive(currentEditMode == EditMode.Tiles);

            toggleModeText.text = currentEditMode == EditMode.Traps ? LocalisationManager.GetLocalisedString("level_editor_tiles_button") : LocalisationManager.GetLocalisedString("level_editor_traps_button");
            toggleModeText2.text = currentEditMode == EditMode.Traps ? LocalisationManager.GetLocalisedString("level_editor_switch_to_tiles_button") : LocalisationManager.GetLocalisedString("level_editor_switch_to_traps_button");

            // Change whether we are displaying trap or tile selection
            if (currentEditMode == EditMode.Tiles)
            {
                tileSelectionPanel.Show();
                trapSelectionPanel.Hide(false);
            }
            else
            {
                tileSelectionPanel.Hide(false);
                trapSelectionPanel.Show();
            }
        }

        protected override void EnterState()
        {
            // UpdateTrapList clears placed traps and rebuilds the trap list before RestartGame
            // reloads the level; RestartGame runs only on the master client or offline. The camera
            // is then freed and players made invincible for editing; ExitState undoes both.
            base.EnterState();

            // Load up the traps from the game/state
            UpdateTrapList();

            StartCoroutine(ScreenWipe.Instance.ShowScreen());

            // Make sure we start with the correct music
            MusicController.PlayTheme(MusicController.MusicThemes.LevelEditor, -1, false);

            // Restart the game if we are entering the level editor
            // We want to make sure everything is clean
            if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
            {
                RestartGame();
            }

            ExecuteEvents.Execute<ICameraAttachHandler>(Camera.main.gameObject, null, (x, y) => x.SetFreeMode(true));

            foreach (GameObject playerObject in PlayerHelper.GetPlayers())
            {
                ExecuteEvents.Execute<ICharacterStateHandler>(playerObject, null, (x, y) => x.OnSetInvincible(true));
            }

            ShowPanels();

            toggleModeButton2.gameObject.SetActive(true);

            // The mode is kept between visits to this state, so trap placement resumes if the
            // editor was left in trap mode.
            if (currentEditMode == EditMode.Traps)
            {
                trapPlacing.EnterState();
            }
        }

        #region IEditorEvents implementation

        // Change the available traps if the level type has changed
        public void OnChangedLevelType(LevelXML.LevelType levelType)
        {
            UpdateTrapList();
        }

        /// <summary>
        /// Rebuilds the trap selection from every enabled trap type not in excludedTraps; for
        /// Multiplayer levels, TrapDefines.NonUserTraps are dropped too. Placed traps are removed
        /// first. Without a local network player nothing happens, not even the removal.
        /// </summary>
        private void UpdateTrapList()
        {
            NetPlayer netPlayer = NetPlayer.GetLocalNetPlayer();
            if (netPlayer == null)
            {
                return;
            }

            TrapRemovalManager.Instance.RemoveAllTraps();

            List<TrapDefines.TrapType> filteredTraps = new List<TrapDefines.TrapType>();
            List<TrapDefines.TrapType> newExcludedTraps = new List<TrapDefines.TrapType>(excludedTraps);

            Array traps = Enum.GetValues(typeof(TrapDefines.TrapType));
            foreach (TrapDefines.TrapType thisTrap in traps)
            {

                TrapData trapData = TrapDefines.GetTrapData(thisTrap);

                // Skip the trap if its not enabled!
                if (!trapData.Enabled)
                {
                    continue;
                }

                // Skip unwanted traps
                if (newExcludedTraps.Contains(thisTrap))
                {
                    continue;
                }

                // If we are playing a standard level, exclude special/non user traps
                if (EditorMetaData.CurrentLevelType == LevelXML.LevelType.Multiplayer && TrapDefines.NonUserTraps.Contains(thisTrap))
                {
                    continue;
                }

                filteredTraps.Add(thisTrap);
            }

            trapSelection.SetTraps(filteredTraps, netPlayer.GetComponent<NetTrapPlacement>(), forceActive: true);
        }
        #endregion

        /// <summary>
        /// Reverses EnterState: the camera leaves free mode, invincibility is removed, both
        /// selection panels and the second toggle button are hidden, and trap placement stops if it
        /// was running.
        /// </summary>
        protected override void ExitState()
        {
            base.ExitState();

            ExecuteEvents.Execute<ICameraAttachHandler>(Camera.main.gameObject, null, (x, y) => x.SetFreeMode(false));

            foreach (GameObject playerObject in PlayerHelper.GetPlayers())
            {
                ExecuteEvents.Execute<ICharacterStateHandler>(playerObject, null, (x, y) => x.OnSetInvincible(false));
            }

            tileSelectionPanel.Hide(false);
            trapSelectionPanel.Hide(false);

            toggleModeButton2.gameObject.SetActive(false);

            if (currentEditMode == EditMode.Traps)
            {
                trapPlacing.ExitState();
            }
        }

        // Snap to tile position in world space
        private Vector3 SnapToGrid(Vector3 pos)
        {
            // Clamping comes before rounding. With minX 0 and maxX 10, x 3.6 gives 4 and x 12.2
            // gives 10. y is set to 0 so results compare as plain grid cells.
            pos.x = Mathf.Clamp(pos.x, boundaries.minX, boundaries.maxX);
            pos.z = Mathf.Clamp(pos.z, boundaries.minY, boundaries.maxY);

            pos.x = Mathf.Round(pos.x);
            pos.y = 0;
            pos.z = Mathf.Round(pos.z);
            return pos;
        }

        /// <summary>
        /// Picks one NetworkStartPosition at random, or returns null when the scene has none.
        /// Random.Range with ints excludes its upper bound, so every index from 0 to Count-1 can be
        /// chosen.
        /// </summary>
        private Transform GetSpawnPoint()
        {
            NetworkStartPosition[] spawnPoints = UnityEngine.Object.FindObjectsOfType<NetworkStartPosition>();

            List<Transform> spawnTransforms = new List<Transform>();
            foreach (NetworkStartPosition startPos in spawnPoints)
            {
                spawnTransforms.Add(startPos.transform);
            }

            Transform spawnPoint = null;
            if (spawnTransforms.Count > 0)
            {
                spawnPoint = spawnTransforms[UnityEngine.Random.Range(0, spawnTransforms.Count)];
            }
            return spawnPoint;
        }

        protected override void Update()
        {
            base.Update();

            // Update our undo/redo buttons
            undoButton.interactable = undoSystem.CanUndo();
            // Refreshed every frame, even when the state is not active.
            redoButton.interactable = undoSystem.CanRedo();

            // Only respond to controls when we are ticking the state
            // - this means that if state change we stop listening
            // for controls
            if (ActiveState && GameInput.ControlsActive)
            {
                UpdateControls();
            }

            // Half-hearted level reset!
            if (ActiveState && Time.time - lastRespawnTime > 2.5f)
            {
                // Players are respawned every 2.5 seconds whether or not they died, at a random
                // spawn point or at (1, 0.5, 1) when none exists.
                lastRespawnTime = Time.time;
                Transform spawnPoint = GetSpawnPoint();

                if (spawnPoint != null)
                {
                    foreach (GameObject playerObject in PlayerHelper.GetPlayers())
                    {
                        ExecuteEvents.Execute<ICharacterRespawnHandler>(playerObject, null, (x, y) => x.Respawn(spawnPoint.position, Quaternion.identity));
                    }
                }
                else
                {
                    foreach (GameObject playerObject in PlayerHelper.GetPlayers())
                    {
                        ExecuteEvents.Execute<ICharacterRespawnHandler>(playerObject, null, (x, y) => x.Respawn(new Vector3(1, 0.5f, 1), Quaternion.identity));
                    }
                }
            }
        }

        #region IBoundariesEventsHandler implementation
        public void SetLevelBoundaries(ref LevelGeneration.LevelBoundaries levelBoundaries)
        {
            // New boundaries clear the undo history, so no command recorded for the previous
            // layout can be replayed into the new one.
            boundaries = levelBoundaries;
            undoSystem.ClearUndoHistory();
        }
        #endregion

        #region IEditorEvents implementation
        public void OnSetActiveTileType(LevelGeneration.Tile tileType)
        {
            activeTileType = tileType;
            // Keeps the stored type and the selection panel's highlight in step.
            tileSelection.Select(tileType);
        }
        #endregion

        /// <summary>
        /// In tile mode, both placement methods run each frame, one per mouse button. In trap mode
        /// the delete key is read with GetKey, so holding it deletes under the cursor every frame.
        /// Undo, redo and the mode toggle react only on the frame the key goes down.
        /// </summary>
        private void UpdateControls()
        {
            if (currentEditMode == EditMode.Tiles)
            {
                UpdateSingleTilePlacement();
                UpdateDragTilePlacement();
            }
            else
            {
                if (Input.GetKey(deleteTrapKey))
                {
                    DeleteTrapUnderCursor();
                }
                // Have the trap placement update the local controls
                trapPlacing.PlayerUpdate();
            }

            // Undo/Redo
            if (Input.GetKeyDown(undoKey))
            {
                Undo();
            }
            if (Input.GetKeyDown(redoKey))
            {
                Redo();
            }
            if(Input.GetKeyDown(toggleStateKey))
            {
                ToggleMode();
            }
        }

        public void ToggleMode()
        {
            if(currentEditMode == EditMode.Tiles)
            {
                CurrentEditMode = EditMode.Traps;
            }
            else
            {
                CurrentEditMode = EditMode.Tiles;
            }
        }

        public void Undo()
        {
            undoSystem.UndoAction();
        }

        public void Redo()
        {
            undoSystem.RedoAction();
        }

        // Cheap way to avoid duplicate instantiations
        private bool IsValidPosition(Vector3 position)
        {
            // Snapped positions are whole-number cells, so a squared distance under 0.75 matches
            // only the same cell. A neighbour one cell away gives 1 and passes; the same cell
            // gives 0 and is rejected.
            foreach (Vector3 posVec in previousPlacedPositions)
            {
                if ((posVec - position).sqrMagnitude < 0.75f)
                {
                    return false;
                }
            }

            return true;
        }

        private bool IsWithinBoundaries(Vector3 position)
        {
            // Allows a one-cell margin past the boundaries and is given the unsnapped point. With
            // maxX 10, x 10.9 passes and snaps to 10, while 11.2 is rejected.
            if (position.x < boundaries.minX - 1 || position.x > boundaries.maxX + 1 || position.z < boundaries.minY - 1 || position.z > boundaries.maxY + 1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Right-button painting. The first frame with the button held over the game world opens an
        /// undo group and a fresh list of painted cells. While it is held, each new cell under the
        /// cursor is painted once. Releasing the button or moving over UI closes the group, so the
        /// stroke undoes as one step.
        /// </summary>
        private void UpdateSingleTilePlacement()
        {
            bool mouseDown = Input.GetMouseButton(1);

            if (mouseDown && !GameInput.IsPointerOverUI(0))
            {
                // Started placing
                if (!startedSingleTilePlacement)
                {
                    undoSystem.StartGroup();
                    startedSingleTilePlacement = true;
                    previousPlacedPositions = new List<Vector3>();
                }

                Ray ray = Camera.main.ScreenPointToRay(GameInput.GetPointerPosition(0));
                RaycastHit hit;
                const float maxDistance = 21.0f;
                LayerMask tileMask = Layers.GetLayerMask(Layers.Floor) | Layers.GetLayerMask(Layers.Wall) | Layers.GetLayerMask(Layers.OtherTiles);     // Push Through not included. It is not an interactable tile

                float distance = 0.0f;
                if (groundPlane.Raycast(ray, out distance))
                {
                    Vector3 groundHitPosition = ray.GetPoint(distance);
                    Vector3 unsnappedPosition = groundHitPosition;
                    groundHitPosition = SnapToGrid(groundHitPosition);

                    if (IsValidPosition(groundHitPosition) && IsWithinBoundaries(unsnappedPosition))
                    {
                        Vector3 upperPosition = groundHitPosition;

                        upperPosition.y += 15.0f; // The boundary layers have their collider from the bounds of [bottom, upwards]. Floor should be at the bottom of the bounds

                        // see what the reverting tile data is
                        LevelGeneration.Tile revertTile = LevelGeneration.Tile.None;

                        // The downward ray starts 15 units above the cell and reaches 21 units,
                        // down to y -6, to find the tile already there for the command's revert
                        // tile. With no hit, the revert tile stays None.
                        ray = new Ray(upperPosition, Vector3.down);

                        if (Physics.Raycast(ray, out hit, maxDistance, tileMask, QueryTriggerInteraction.Collide))
                        {
                            revertTile = LevelGeneration.Instance.GetMapDataTile(hit.collider.transform.position);
                        }

                        PlaceTileCommand action = new PlaceTileCommand(activeTileType, revertTile, groundHitPosition);
                        // The command is executed before it is recorded, so the undo system holds
                        // only changes already applied.
                        action.OnAction();
                        undoSystem.RecordAction(action);

                        previousPlacedPositions.Add(groundHitPosition);
                    }
                }
            }
            else if (startedSingleTilePlacement) // We just stopped mouse-click
            {
                undoSystem.EndGroup();
                startedSingleTilePlacement = false;
            }
        }

        /// <summary>
        /// Left-button drag that fills a rectangle. A drag can only start outside UI and within the
        /// boundaries plus margin. Once started, it continues over UI and past the boundaries,
        /// where SnapToGrid clamps the cell.
        /// </summary>
        private void UpdateDragTilePlacement()
        {
            // If we didn't start a drag from outside, dont do anything if the pointer is over a ui element
            if (GameInput.IsPointerOverUI(0) && !startedDragTilePlacement)
            {
                return;
            }

            if (Input.GetMouseButton(0))
            {
                Ray ray = Camera.main.ScreenPointToRay(GameInput.GetPointerPosition(0));

                float distance = 0.0f;
                if (groundPlane.Raycast(ray, out distance))
                {
                    Vector3 groundHitPosition = ray.GetPoint(distance);
                    Vector3 unsnappedPosition = groundHitPosition;
                    groundHitPosition = SnapToGrid(groundHitPosition);

                    if (IsWithinBoundaries(unsnappedPosition) || startedDragTilePlacement)
                    {
                        if (!startedDragTilePlacement)
                        {
                            areaMesh.Show();
                            startedDragTilePlacement = true;
                            startedDragTilePosition = groundHitPosition;
                        }

                        currentDragTilePosition = groundHitPosition;
                        // The preview is padded half a cell on each side to cover whole tiles.
                        // Start (2,0,3) and current (5,0,1) draw from x 1.5 to 5.5 and z 0.5 to
                        // 3.5.
                        float minX = Mathf.Min(startedDragTilePosition.x, currentDragTilePosition.x) - 0.5f;
                        float maxX = Mathf.Max(startedDragTilePosition.x, currentDragTilePosition.x) + 0.5f;
                        float minZ = Mathf.Min(startedDragTilePosition.z, currentDragTilePosition.z) - 0.5f;
                        float maxZ = Mathf.Max(startedDragTilePosition.z, currentDragTilePosition.z) + 0.5f;
                        areaMesh.DrawArea(new Vector3(minX, 0.0f, minZ), new Vector3(maxX, 0.0f, maxZ));
                    }
                }
            }
            // Finished dragging - lets lay the tiles
            else if (startedDragTilePlacement)
            {
                // Start the placement group recording
                undoSystem.StartGroup();

                // On release the unpadded corners are used, so the same example fills x 2 to 5 and
                // z 1 to 3, which is 12 cells in one undo group. Snapped corners are whole
                // numbers, so the int casts are exact.
                float minX = Mathf.Min(startedDragTilePosition.x, currentDragTilePosition.x);
                float maxX = Mathf.Max(startedDragTilePosition.x, currentDragTilePosition.x);
                float minZ = Mathf.Min(startedDragTilePosition.z, currentDragTilePosition.z);
                float maxZ = Mathf.Max(startedDragTilePosition.z, currentDragTilePosition.z);

                for (int x = (int)minX; x <= maxX; x++)
                {
                    for (int z = (int)minZ; z <= maxZ; z++)
                    {
                        Vector3 position = new Vector3(x, 0.0f, z);

                        LevelGeneration.Tile revertTile = LevelGeneration.Tile.None;

                        // Here the revert tile comes from map data rather than from a downward
                        // raycast as in single placement.
                        revertTile = LevelGeneration.Instance.GetMapDataTile(position);

                        PlaceTileCommand action = new PlaceTileCommand(activeTileType, revertTile, position);
                        action.OnAction();
                        undoSystem.RecordAction(action);
                    }
                }

                // Finish off the undo group
                undoSystem.EndGroup();
                areaMesh.Hide();
                startedDragTilePlacement = false;
            }
        }

        /// <summary>
        /// Finds objects tagged TrapInstantiators within 0.75 units of the snapped cursor cell. The
        /// distance is measured in 3D from a point at y 0, so a trap's height counts toward the
        /// limit. Each match gets its own undo group, so deleting two at once takes two undos.
        /// </summary>
        private void DeleteTrapUnderCursor()
        {
            // Only if we are focussing on the game!
            if (!ActiveState || CurrentEditMode != EditMode.Traps)
            {
                return;
            }

            Ray ray = Camera.main.ScreenPointToRay(GameInput.GetPointerPosition(0));

            float distance = 0.0f;
            if (groundPlane.Raycast(ray, out distance))
            {
                Vector3 groundHitPosition = ray.GetPoint(distance);
                groundHitPosition = SnapToGrid(groundHitPosition);

                GameObject[] traps = GameObject.FindGameObjectsWithTag(Tags.TrapInstantiators);  
                foreach (GameObject trapObj in traps)
                {
                    // Check if we can see this trap
                    float distToTrap = Vector3.Distance(groundHitPosition, trapObj.transform.position);
                    if (distToTrap < 0.75f)
                    {
                        undoSystem.StartGroup();
                        DeleteTrapCommand action = new DeleteTrapCommand(trapObj);
                        action.OnAction();
                        undoSystem.RecordAction(action);
                        undoSystem.EndGroup();
                    }
                }
            }
        }

        #region NetTrapPlacement Events
        public void OnSelectTrap(TrapData trap, NetTrapPlacement player)
        {
            // This and the other trap events are ignored unless the state is active and in trap
            // mode. The selection list is cleared before the chosen trap goes to the placement
            // component.
            if (!ActiveState || CurrentEditMode != EditMode.Traps)
            {
                return;
            }

            trapSelection.DeselectTrap();
            trapPlacing.OnSelectTrap(trap);
        }

        public void OnRotateTrap(bool clockwise, NetTrapPlacement player)
        {
            if (!ActiveState || CurrentEditMode != EditMode.Traps)
            {
                return;
            }

            trapPlacing.OnRotateTrap(clockwise);
        }

        public void OnPlaceTrap(NetTrapPlacement player, Vector3 position, Quaternion rotation)
        {
            if (!ActiveState || CurrentEditMode != EditMode.Traps)
            {
                return;
            }

            trapPlacing.OnPlaceTrap(position, rotation);
        }

        public void OnReadyButtonPressed(NetTrapPlacement player)
        {
        }

        public void OnPlayerDoneUpdateUI(GameObject player, bool done)
        {
        }

        public void UpdateTrapList(List<TrapDefines.TrapType> traps, NetTrapPlacement player)
        {
        }
        #endregion

        public void OnPlaceEditorTrap(TrapDefines.TrapType type, Vector3 position, Quaternion rotation)
        {
            // Only place if active state!
            if (!ActiveState || CurrentEditMode != EditMode.Traps)
            {
                return;
            }

            undoSystem.StartGroup();

            PlaceTrapCommand action = new PlaceTrapCommand(type, position, rotation);
            action.OnAction();
            undoSystem.RecordAction(action);

            undoSystem.EndGroup();
        }


        #region IBuildGameStateEventsHandler
        public void ResetTrapsChallengeMode()
        {
        }
        #endregion
    }
}
