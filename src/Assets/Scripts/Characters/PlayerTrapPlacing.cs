/*
 * Runs one player's trap-placement phase: EnterState shows the trap panel and builds the trap
 * list, OnSelectTrap spawns a preview build object, PlayerUpdate moves that preview from mouse,
 * touch-drag or pad input, and OnPlaceTrap validates it before PlaceActiveTrap sends the placement
 * to the player's NetTrapPlacement through an event. Every position passes through SnapToGrid, so
 * the level boundaries from SetLevelBoundaries must be set before any trap is selected. The
 * preview object, its TrapData and the last placed position and rotation are shared by all these
 * paths. UpdateTrapList keeps the remaining-trap count between calls so it can animate a single
 * removal and detect when the count reaches zero. Controller vibration gives feedback on success
 * and failure.
 */
using Photon;
using PlaceInventory;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using com.lordelix.TIAD.UI;
using DG.Tweening.Plugins.Core;
using System;
using System.Collections.Generic;
using System.Collections;

namespace com.lordelix.TIAD
{
	public class PlayerTrapPlacing : PunBehaviour, IBoundariesEventsHandler
	{
		[SerializeField]
		protected HidingPanel trapPanelUI;
		[SerializeField]
		protected TrapSelection trapSelectionUI;
		[SerializeField]
		protected TrapPositioningPanel trapPositioningPanel;
		[SerializeField]
		private TrapTutorialPanel trapTutorialPanel;
		[SerializeField]
		private float trapLineOffset = 75;
		/// <summary>
		/// Remaining-trap count saved at the end of the last UpdateTrapList call; it is compared
		/// with the next list to spot a single removal and the drop to zero.
		/// </summary>
		private int previousTrapCount = 0;

		/// <summary>
		/// The preview instance that input moves; it is destroyed and replaced on every new
		/// selection.
		/// </summary>
		protected BuildPlacementObject currentBuildObject;
		/// <summary>
		/// Set even when the trap has no build prefab, which is why PlaceActiveTrap checks both
		/// this and the preview.
		/// </summary>
		protected TrapData currentTrapData;

		protected Vector3 previousPosition = Vector3.zero; // persists through trap deselections, but not game states
		/// <summary>
		/// Used as the starting rotation of the next selected trap in every mode, while
		/// previousPosition is reused only in local multiplayer and only when it is not
		/// Vector3.zero.
		/// </summary>
		protected Quaternion previousRotation = Quaternion.identity;

		// Multi-local
		private NetTrapPlacement playerTrapPlacement;
		private NetPlayer localPlayer;
		private TrapLine trapLine;
		private Color playerColour = Color.white;
		/// <summary>
		/// Read after the delayed list animation so the done state still holds once the buttons are
		/// rebuilt.
		/// </summary>
		private bool declaredDone = false;
		private LocalPlayerInputs.InputMap inputMap;

		private LevelGeneration.LevelBoundaries boundaries;
		/// <summary>
		/// Horizontal plane at y = 0.5, the default snap height, so mouse, pad and drag rays can be
		/// projected without hitting any collider.
		/// </summary>
		private Plane groundPlane = new Plane(Vector3.up, new Vector3(0f, .5f, 0f));
		/// <summary>
		/// Time of the last one-cell pad step in local multiplayer; it enforces 0.15 s between
		/// steps.
		/// </summary>
		private float lastMoved = 0;
		private bool dragging = false;
		/// <summary>
		/// Set only when a touch drag starts, as the hit point minus the trap position; the mouse,
		/// pad and drag paths all subtract it so the trap keeps its grab point.
		/// </summary>
		private Vector3 offset;

		private PlayerInputActions CurrentInputActions
		{
			get
			{
				// The lookup is retried on each access until a map is found; the result is null
				// while no player is attached.
				if (inputMap == null && localPlayer != null)
				{
					inputMap = LocalPlayerInputs.GetDeviceMapForPlayer(localPlayer.gameObject);
				}
				return (inputMap != null) ? inputMap.InputActions : null;
			}
		}

		public void SetLevelBoundaries(ref LevelGeneration.LevelBoundaries levelBoundaries)
		{
			// Copies the boundaries into this component; the clamping in SnapToGrid reads this
			// field.
			this.boundaries = levelBoundaries;
		}

		// Multiplayer local methods, single player will never call these
		public void AttachPlayer(NetPlayer player)
		{
			localPlayer = player;
			// A null player only clears localPlayer; the cached NetTrapPlacement and colour keep
			// their earlier values.
			if(player != null) 
			{
				playerTrapPlacement = player.gameObject.GetComponent<NetTrapPlacement>();

				if(GameController.IsLocalMultiplayer) 
				{
					// In local multiplayer, the player's body colour picks the accessory colour
					// used to tint the trap line.
					playerColour = CustomisationOptions.Values.GetAccessoryColour(player.GetComponent<CharacterCustomise>().BodyColor);
				}
				else 
				{
					playerColour = Color.white;
				}
			}

			// The TrapLine is added only once per component and reused on later attaches.
			if (trapLine == null)
			{
				trapLine = this.gameObject.AddComponent<TrapLine>();
				trapLine.offset = trapLineOffset;
			}
		}

		public bool HasPlayerAttached()
		{
			return localPlayer != null;
		}

		public bool IsAttachedToPlayer(NetPlayer player)
		{
			if(localPlayer == null) 
			{
				return false;
			}

			return (localPlayer == player);
		}

		public bool IsAttachedToPlayer(NetTrapPlacement playerTraps)
		{
			if(localPlayer == null) 
			{
				return false;
			}

			// Requires an attached player, but compares against the NetTrapPlacement cached in
			// AttachPlayer or EnterState.
			return (playerTrapPlacement == playerTraps);
		}

		public void EnterState()
		{
			// Discards any preview left from an earlier session before the panel is shown again.
			this.DeselectTrap();

			if (localPlayer != null)
			{
				playerTrapPlacement = localPlayer.GetComponent<NetTrapPlacement>();
			}

			// Show trap panel ui
			trapPanelUI.Show();
			// In level edit state the list is not built here. Otherwise it is built instantly, so
			// no removal animation plays on entry.
			if (!GameController.IsInLevelEditState && playerTrapPlacement != null)
			{
				UpdateTrapList(playerTrapPlacement.GetTraps(), true);
			}

			this.declaredDone = false;
		}

		public void ExitState()
		{
			// Ending the drag first unpauses camera movement, so leaving the state mid-drag does
			// not leave the camera frozen.
			if (dragging)
			{
				EndTrapDragging();
			}

			// Hide trap panel ui
			trapSelectionUI.HideInfo();
			trapPanelUI.Hide(false);
			this.trapPositioningPanel.Hide();
			if (trapLine != null)
			{
				trapLine.DisableLine();
			}
			// Destroy Build Model
			if (currentBuildObject)
			{
				Destroy(currentBuildObject.gameObject);
				currentTrapData = null;
				currentBuildObject = null;
			}
		}

		public void PlayerUpdate()
		{
			// Cancelling here is only for single player.
			if (GameController.IsLocalMultiplayer)
			{
				// do nothing, cancellation only allowed on select phase
			}
			else if (GameInput.GetButtonActionDown(GameInput.ButtonAction.CancelTrapPlacement))
			{
				this.DeselectTrap(true);
			}

			// Override controls
			if (Application.isMobilePlatform)
			{
				this.UpdateTouchControls();
			}

			// These can run all the time, as they will do different things in different game states
			if (GameController.IsLocalMultiplayer)
			{
				this.UpdateMultiPlayerPadControls();
			}
			else
			{
				this.UpdateSinglePlayerPadControls();
				// Mouse
				if (!GameInput.UsingPad && !Application.isMobilePlatform)
				{
					this.UpdateMouseTrapPosition();
				}
			}

			// Redrawn on each call between the preview and the active trap button, in the player's
			// colour.
			if (trapLine != null)
			{
				trapLine.UpdateLine(currentBuildObject, trapSelectionUI.GetActiveButton(), playerColour, trapSelectionUI.isBottom);
			}
		}

		private Vector3 GetRandomPosition()
		{
			// Starts from the centre of the boundaries and adds an integer offset. Random.Range
			// with ints excludes the maximum, so each axis moves by -4 to 3: with an x range of 0
			// to 10 the result lies between 1 and 8.
			Vector3 position = new Vector3((boundaries.minX + boundaries.maxX) / 2, 0f, (boundaries.minY + boundaries.maxY) / 2);

			position.x += UnityEngine.Random.Range(-4, 4);
			position.z += UnityEngine.Random.Range(-4, 4);

			return position;
		}

		public void OnSelectTrap(TrapData trap)
		{
			trapSelectionUI.DeselectTrap();

			trapSelectionUI.ShowInfo(trap);

			currentTrapData = trap;

			// Without a prefab the info panel and trap data are still updated, but no preview
			// exists to move or place.
			if (trap.BuildPrefab == null)
			{
				Debug.LogWarning("Trap has no build prefab (" + trap.TrapName + ")");
				return;
			}
			
			// Where to place the trap
			Vector3 position = GetRandomPosition();

			// Single player aims from the screen centre, or from the mouse on desktop without a
			// pad, at the floor layer. If the ray misses, the random position stays.
			if (!GameController.IsLocalMultiplayer)
			{
				Vector3 screenPoint = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f);
				if (!Application.isMobilePlatform && !GameInput.UsingPad)
				{
					screenPoint = GameInput.GetPointerPosition(0); // use mouse
				}

				Ray cameraRay = Camera.main.ScreenPointToRay(screenPoint);
				RaycastHit hit;
				LayerMask floorLayer = Layers.GetLayerMask(Layers.Floor);
				if (Physics.Raycast(cameraRay, out hit, 100f, floorLayer, QueryTriggerInteraction.Collide))
				{
					position = hit.point;
				}
			}

			Quaternion rotation = previousRotation;

			if (GameController.IsLocalMultiplayer && previousPosition != Vector3.zero)
			{
				position = previousPosition;
			}

			// Re-selecting while a preview exists keeps its rotation. It also keeps its position
			// in local multiplayer, and on mobile when the new aim point is closer than the
			// configured distance.
			if (currentBuildObject)
			{
				float dist = Vector3.Distance(position, currentBuildObject.transform.position); // we're i presuming happy with where current build object is and so don't want to move

                // If dragging or in single player mode, pretend we're clicks else the player will not be able to easily adjust their trap placement if they don't get right the first time
                // This works on the assumption that the player will be chosing another trap if they are already on an existing one and want to move it WAAAY away from its current placement
                if (GameController.IsLocalMultiplayer || (Application.isMobilePlatform && dist < Config.Game.BuildState.DistanceToMoveTrapPlacement))
				{
					position = currentBuildObject.transform.position;
				}

                rotation = currentBuildObject.transform.rotation;
				Destroy(currentBuildObject.gameObject);
			}
			
			// Clamped and rounded here, so the new preview always starts on a grid cell inside the
			// level.
			position = SnapToGrid(position);

			currentBuildObject = Instantiate(trap.BuildPrefab, position, rotation);
			// Add custom player colour
			if(playerTrapPlacement != null) 
			{
				CharacterCustomise characterCustomise = playerTrapPlacement.gameObject.GetComponent<CharacterCustomise>();
                currentBuildObject.PlayerColour = CustomisationOptions.Values.GetAccessoryColour(characterCustomise.BodyColor);
			}
			trapPositioningPanel.Show(playerTrapPlacement, currentBuildObject);
		}

		/// <summary>
		/// Clamps x and z to the boundaries (minY/maxY bound z), then rounds. Example: (3.6, 2,
		/// -0.4) with 0–10 bounds gives (4, 0.5, 0). Mathf.Round sends .5 to the even integer, so
		/// 2.5 becomes 2.
		/// </summary>
		private Vector3 SnapToGrid(Vector3 pos, float yHeight = 0.5f)
		{
			// Clamp to boundaries
			pos.x = Mathf.Clamp(pos.x, boundaries.minX, boundaries.maxX);
			pos.z = Mathf.Clamp(pos.z, boundaries.minY, boundaries.maxY);

			// Snap to grid
			pos.x = Mathf.Round(pos.x);
			pos.y = yHeight;
			pos.z = Mathf.Round(pos.z);

			return pos;
		}

		private bool UpdateMultiPlayerPadControls()
		{
			if (currentBuildObject == null)
			{
				return false;
			}

			// Rate limit: at most one cell step every 0.15 s while input is held.
			if (Time.time - lastMoved < 0.15f)
			{
				return false;
			}

			// Left and DPad
			Vector2 leftStickVector = GameInput.GetLeftStickRawVector(this.CurrentInputActions);
			Vector2 dPadVector = GameInput.GetDPadVector(this.CurrentInputActions);
			// Returns true on any non-zero input, even when it stays under the tolerance and no
			// step is made.
			bool changed = leftStickVector.x != 0 || leftStickVector.y != 0
					|| dPadVector.x != 0 || dPadVector.y != 0;
			float tolerance = 0.4f; // Subjective value, use higher values for more responsiveness but less accuracy
			if (changed)
			{
				// Move object
				Vector3 pos = currentBuildObject.transform.position;
				// Stick and D-pad are summed per axis and turned into -1, 0 or 1. Stick 0.3 alone
				// gives no step, while stick 0.3 plus D-pad 1 gives 1.3 and a step of +1.
				float moveX = leftStickVector.x + dPadVector.x;
				if (moveX > tolerance)
				{
					moveX = 1f;
				}
				else if (moveX < -tolerance)
				{
					moveX = -1f;
				}
				else
				{
					moveX = 0f;
				}

				float moveZ = leftStickVector.y + dPadVector.y;
				if (moveZ > tolerance)
				{
					moveZ = 1f;
				}
				else if (moveZ < -tolerance)
				{
					moveZ = -1f;
				}
				else
				{
					moveZ = 0f;
				}

				if (moveX != 0 || moveZ != 0)
				{
					pos += new Vector3(moveX, 0f, moveZ);
					// Snapping after the step keeps the trap inside the boundaries when pushed
					// against an edge.
					pos = SnapToGrid(pos);
					currentBuildObject.transform.position = pos;

					lastMoved = Time.time;
					trapSelectionUI.OnTrapMoved();
				}
			}
			return changed;
		}

		private bool UpdateSinglePlayerPadControls()
		{
			if (currentBuildObject == null)
			{
				return false;
			}

			// Left and DPad
			Vector2 leftStickVector = GameInput.GetLeftStickRawVector();
			Vector2 rightStickVector = GameInput.GetRightStickRawVector();
			Vector2 dPadVector = GameInput.GetDPadVector();
			// Only the right stick's x counts. Any input places the preview where the screen
			// centre meets the ground plane, not by the stick amount.
			bool changed = leftStickVector.x != 0 || leftStickVector.y != 0
					|| rightStickVector.x != 0 || dPadVector.x != 0 || dPadVector.y != 0;
			if (changed)
			{
				// Move object
				Ray cameraRay = Camera.main.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0));
				float enter;
				if (groundPlane.Raycast(cameraRay, out enter))
				{
					Vector3 hitPoint = cameraRay.GetPoint(enter);
					hitPoint -= offset;
					hitPoint = SnapToGrid(hitPoint);
					currentBuildObject.transform.position = hitPoint;
				}
			}

			return changed;
		}

		private void UpdateMouseTrapPosition()
		{
			if (currentBuildObject == null)
			{
				return;
			}

			// Places the preview under the pointer every call, with no button needed.
			Ray cameraRay = Camera.main.ScreenPointToRay(GameInput.GetPointerPosition(0));

			float enter;
			if (groundPlane.Raycast(cameraRay, out enter))
			{
				Vector3 hitPoint = cameraRay.GetPoint(enter);
				hitPoint -= offset;
				hitPoint = SnapToGrid(hitPoint);
				currentBuildObject.transform.position = hitPoint;
			}
		}

		private void UpdateTouchControls()
		{
			if (currentBuildObject == null)
			{
				return;
			}

			// A drag starts only when the press hits the preview's UIBuild collider and is not
			// over UI.
			if (GameInput.GetPointerDown(0) && !GameInput.IsPointerOverUI(0))
			{
				Ray cameraRay = Camera.main.ScreenPointToRay(GameInput.GetPointerPosition(0));

				LayerMask buildObjectLayer = Layers.GetLayerMask(Layers.UIBuild);
				RaycastHit hit;
				if (Physics.Raycast(cameraRay, out hit, 100f, buildObjectLayer, QueryTriggerInteraction.Collide))
				{
					offset = hit.point - currentBuildObject.transform.position; // How far away were we from the trap?
					StartTrapDragging();
				}
			}

			if (dragging)
			{
				if (Input.GetMouseButtonUp(0))
				{
					EndTrapDragging();
				}
				else
				{
					this.UpdateTrapDragging();
				}
			}
		}

		private void StartTrapDragging()
		{
			dragging = true;
			// Sent through the event system to the main camera; it must be paired with
			// EndTrapDragging, or camera movement stays paused.
			ExecuteEvents.Execute<ICameraAttachHandler>(Camera.main.gameObject, null, (x, y) =>
			{
				x.PauseCameraMovement(true);
			});
		}

		private void EndTrapDragging()
		{
			dragging = false;
			ExecuteEvents.Execute<ICameraAttachHandler>(Camera.main.gameObject, null, (x, y) =>
			{
				x.PauseCameraMovement(false);
			});
		}

		private void UpdateTrapDragging()
		{
			Ray cameraRay = Camera.main.ScreenPointToRay(GameInput.GetPointerPosition(0));

			float enter;
			if (groundPlane.Raycast(cameraRay, out enter))
			{
				Vector3 hitPoint = cameraRay.GetPoint(enter);
				hitPoint -= offset; // move object relative to where we first clicked on it
				hitPoint = SnapToGrid(hitPoint); // Snap to integer grid
				currentBuildObject.transform.position = hitPoint;
			}
		}

		public void OnRotateTrap(bool clockwise)
		{
			if (currentBuildObject)
			{
				// Turns in 90° steps around the vertical axis, so the footprint stays aligned to
				// the grid.
				currentBuildObject.transform.Rotate(0, clockwise ? 90f : -90f, 0);
			}
		}

		public void OnPlaceTrap(Vector3 position, Quaternion rotation)
		{
			if (currentBuildObject == null)
			{
				return;
			}

			// Save data so we can replicate effect when changing to new trap
			previousPosition = currentBuildObject.transform.position;
			previousRotation = currentBuildObject.transform.rotation;

			// Try destroy tutorial marker
			var viewTutorialMarker = currentBuildObject.GetComponentInChildren<TutorialMarker>();
			if (viewTutorialMarker != null)
			{
				// Destroy only takes effect at the end of the frame. Unparenting first removes the
				// marker from the preview's hierarchy right away.
				viewTutorialMarker.gameObject.transform.SetParent(null);
				Destroy(viewTutorialMarker.gameObject);
			}

			currentBuildObject.transform.position = position;
			currentBuildObject.transform.rotation = rotation;

			//work out the validity of the BuildObject as it is here.
			currentBuildObject.CheckValidity();

			// An invalid spot plays the failure vibration and keeps the preview selected so it can
			// be moved and retried.
			if (!currentBuildObject.IsValidPosition())
			{
				StartCoroutine(FailPlaceTrapPattern());
				return;
			}

			this.PlaceActiveTrap();

			// Deselect trap after placing it, because we know at this point it is valid
			if(!GameController.IsInLevelEditState && !Cheats.IsCheatEnabled(Cheats.Type.InfiniteTraps))
			{
				this.DeselectTrap();
			}
		}

		public void DeclareDone()
		{
			// remove anything selected in build state
			this.DeselectTrap();
			this.trapSelectionUI.EnableTrapButtons(false);
			declaredDone = true;
		}

		public void DeclareNotDone()
		{
			this.trapSelectionUI.EnableTrapButtons(true);
			declaredDone = false;
		}

		private void DeselectTrap(bool keepPosition = false)
		{
			// Destroy Build Model
			if (currentBuildObject != null)
			{
				Destroy(currentBuildObject.gameObject);
				// Destroy is deferred to the end of the frame, so the transform can still be read
				// after the call.
				if (keepPosition)
				{
					// Save data so we can replicate effect when changing to new trap
					previousPosition = currentBuildObject.transform.position;
					previousRotation = currentBuildObject.transform.rotation;
				}
			}

			trapPositioningPanel.Hide();
			trapSelectionUI.DeselectTrap();
			trapSelectionUI.HideInfo();
		}

		// Called externally by placing raycast
		public void PlaceActiveTrap()
		{
			if (currentBuildObject != null && currentTrapData != null)
			{
				if (trapTutorialPanel != null)
				{
					this.trapTutorialPanel.RecordPlacedTrap(currentTrapData.type);
				}

				Vector3 position = currentBuildObject.transform.position;
				// Re-snaps to the trap's own YPos height instead of the default 0.5. Requires
				// playerTrapPlacement, since the event is sent to its GameObject.
				position = SnapToGrid(position, currentTrapData.YPos);

				ExecuteEvents.Execute<IPlaceTrapEventHandler>(playerTrapPlacement.gameObject, null, (x, y) =>
				{
					x.PlaceTrap(currentTrapData.type, position, currentBuildObject.transform.rotation);
				});

				StartCoroutine(PlaceTrapPattern());
			}
		}

		/// <summary>
		/// Success pulse: strength 0.9 until the summed frame times reach 0.15 s, then stop.
		/// </summary>
		private IEnumerator PlaceTrapPattern()
		{
			float time = 0;
			while (time < 0.15f)
			{
				time += Time.deltaTime;
				this.TryVibrate(0.9f);
				yield return new WaitForEndOfFrame();
			}
			this.StopVibration();
		}

		/// <summary>
		/// Failure pattern: left motor for about 0.165 s, stop, then a 0.1 s gap before the right
		/// motor runs until the second timer reaches 0.265 s.
		/// </summary>
		private IEnumerator FailPlaceTrapPattern()
		{
			float time = 0;
			while (time < 0.165f)
			{
				time += Time.deltaTime;
				this.TryVibrate(leftMotor: 0.86f, rightMotor: 0f);
				yield return new WaitForEndOfFrame();
			}
			time = 0;
			this.StopVibration();

			while (time < 0.265f)
			{
				time += Time.deltaTime;
				if (time > 0.1f)
				{
					this.TryVibrate(leftMotor: 0f, rightMotor: 0.86f);
				}
				yield return new WaitForEndOfFrame();
			}
			this.StopVibration();
		}

		// Quick hack to ensure right device is used in local multiplayer
		private InControl.InputDevice GetDevice()
		{
			// A keyboard map returns null so nothing vibrates. Otherwise the map's device is used,
			// falling back to InControl's active device, which is also what single player uses.
			InControl.InputDevice device = InControl.InputManager.ActiveDevice;
			if (this.CurrentInputActions != null)
			{
				if (this.inputMap != null && this.inputMap.IsKeyboard)
				{
					return null;
				}
				else if (this.CurrentInputActions.Device != null)
				{
					device = this.CurrentInputActions.Device;
				}
			}
			return device;
		}

		private void TryVibrate(float amount)
		{
			InControl.InputDevice device = this.GetDevice();
			if (device != null)
			{
				device.Vibrate(amount);
			}
		}

		private void TryVibrate(float leftMotor, float rightMotor)
		{
			InControl.InputDevice device = this.GetDevice();
			if (device != null)
			{
				device.Vibrate(leftMotor, rightMotor);
			}
		}

		private void StopVibration()
		{
			InControl.InputDevice device = this.GetDevice();
			if (device != null)
			{
				device.StopVibration();
			}
		}


		private IEnumerator UpdateTrapListDelayed(List<TrapDefines.TrapType> traps)
		{
			// A temporary object tagged as a build object at the last placed position lasts for
			// the 0.8 s of the animation; the lite list is shown with its buttons disabled until
			// then.
			GameObject fakeBuildObject = new GameObject("Fake Build Object");
			fakeBuildObject.tag = Tags.BuildObject;
			fakeBuildObject.transform.position = previousPosition;
			Destroy(fakeBuildObject, 0.8f);
			trapSelectionUI.SetTrapsLite(traps, playerTrapPlacement);
			trapSelectionUI.EnableTrapButtonsLite(false);
			yield return new WaitForSeconds(0.8f);
			// The full rebuild after the delay; if the player declared done in the meantime, the
			// buttons are disabled again and any selection is cleared.
			trapSelectionUI.SetTraps(traps, playerTrapPlacement, true);
			if (this.declaredDone)
			{
				trapSelectionUI.EnableTrapButtons(false);
				this.DeselectTrap();
			}
		}

		// returns true if placed last trap, or there are traps left to be used
		public bool UpdateTrapList(List<TrapDefines.TrapType> traps, bool instant = false)
		{
			if (playerTrapPlacement == null)
			{
				return false;
			}

			bool lastTrapJustDeleted = false;

			int deltaTraps = traps.Count - previousTrapCount;
			// The animation runs only when there is exactly one trap fewer than last time, both
			// counts are non-zero and instant is false. Example: 3 then 2 animates, 3 then 1
			// rebuilds at once.
			if (previousTrapCount > 0 && traps.Count > 0 && !instant && deltaTraps == -1)
			{
				// Animate trap destroy
				StartCoroutine(UpdateTrapListDelayed(traps));
			}
			else
			{
				// Build the new UI for the traps
				trapSelectionUI.SetTraps(traps, playerTrapPlacement, true);
			}
			
			// Fires only on the drop from a positive count to zero. It returns true outside
			// challenge mode and the level editor, where the player with game authority also
			// declares done.
			if (playerTrapPlacement.GetTrapCountRemaining() == 0 && previousTrapCount > 0)
			{
				this.trapSelectionUI.EnableTrapButtons(false);

                // Removing this so the local player won't go into wait state and instead waits with their hand up until everyone has finished 
                // but only do this if we're not in Challenge mode - will revert back to normal behaviour for challenge mode.
                if (!GameController.Instance.IsChallengeMode && !GameController.IsInLevelEditor)
                {
                    lastTrapJustDeleted = true;
                    if (this.playerTrapPlacement.HasGameAuthority())
                    {
                        this.playerTrapPlacement.DeclareDone(true);
                    }
                }
			}

			// Saved for the next call's comparison.
			previousTrapCount = playerTrapPlacement.GetTrapCountRemaining();
			return lastTrapJustDeleted;
		}

		public bool HasBuildPlacementObject()
		{
			return currentBuildObject != null;
		}

		public Vector3 GetBuildPlacementObjectPosition()
		{
			if (currentBuildObject == null)
			{
				// Returns the zero vector when there is no preview; callers need
				// HasBuildPlacementObject to tell that apart from a preview at the origin.
				return new Vector3();
			}
			return currentBuildObject.transform.position;
		}

		public void ResetTrapsChallengeMode() 
		{
			// Stops any running vibration pattern and delayed list update, then stops the motors
			// that a cut-off pattern may have left running.
			StopAllCoroutines();
			this.StopVibration();
		}

	}
}
