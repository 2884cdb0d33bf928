/*
 * Drives the main camera in modes chosen by state, each advanced once per frame in LateUpdate.
 * Character follow trails a target, with position and yaw picked from where the target sits
 * between the level's x bounds. Free mode lets the player pan, rotate and zoom inside the level
 * boundaries. The reset mode follows the target, falling back to the local player, faster until
 * close enough to hand over to free mode. The locked mode glides to a given transform, and None
 * leaves position alone. Other components drive it through the handler interfaces, and
 * SetCameraBoundaries supplies the free-mode clamps.
 */
using DG.Tweening;
using TrueSync;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
	[RequireComponent(typeof(Camera))]
	public class GameCamera : MonoBehaviour, ICameraAttachHandler, ICameraEffectsHandler
	{
		[SerializeField]
		private float smoothTime = 0.1f;

		private Transform localTransform;
		private Transform target;

		[SerializeField]
		private float targetXMin = -2f;

		[SerializeField]
		private float targetXMax = 2f;

		[SerializeField]
		private Transform audioListenerTransform;

		[SerializeField]
		private float yMinRotation = -15f;

		[SerializeField]
		private float yMaxRotation = 15f;

		/// <summary>
		/// Level minY and maxY, used as limits on world z in free mode and to place the new-level
		/// view.
		/// </summary>
		private float yMin;
		private float yMax;

		[SerializeField]
		private float xPosOffsetMin = -2f;

		[SerializeField]
		private float xPosOffsetMax = 2f;

		[SerializeField]
		private float rotationSpeed = 30f;

		private float keyPanSpeed = 15f;
		private float mousePanSpeed = 25f;
		private Vector3 defaultRotation;
		private Vector3 currentVelocity = Vector3.zero;
		/// <summary>
		/// Point the camera eases toward; TrackTarget moves only while it is set and not exactly
		/// zero, so after the target is lost it keeps heading to the last valid spot.
		/// </summary>
		private Vector3? currentTargetPos = Vector3.zero;

		[SerializeField]
		private Vector3 offset;

		[SerializeField]
		private Vector3 audioListenerOffset;

		private Transform lockToTransform;
		private Camera localCamera;

		private enum CameraState
		{
			None,
			CharacterFollow,
			ResetToFreemode,
			Freemode,
			LockToTransform
		}
		/// <summary>
		/// Starts as None, so the camera stays put until SetFreeMode, SetLookFromTransform or the
		/// Build phase picks a mode.
		/// </summary>
		private CameraState state;

		private bool pauseMovement;

		[SerializeField]
		float boundaryOffset;

		[SerializeField]
		private float freeMovementPanScalar = 0.001f;

		private Vector3 lastTouchPos;
		private bool isMoving;

		/// <summary>
		/// The scroll wheel moves targetZoomHeight, zoomHeight eases toward it, and UpdateFreeMode
		/// writes zoomHeight straight into the camera's y.
		/// </summary>
		private float targetZoomHeight;
		private float zoomHeight;
		private float currentZoomVelocity;

		void Start()
		{
			localTransform = GetComponent<Transform>();
			localCamera = GetComponent<Camera>();
			defaultRotation = localTransform.rotation.eulerAngles;
		}

		public void AttachToTarget(GameObject target, bool snap)
		{
			// Any attach, even to null, unpauses free-mode movement.
			pauseMovement = false;
			if (target == null)
			{
				this.target = null;
			}
			else
			{
				if (target.transform == this.target)
				{
					return;
				}

				this.target = target.transform;
				// A target outside the ±30 box keeps the previous currentTargetPos, so a snap then
				// jumps to that older spot.
				if(IsValidTarget(target.transform))
				{
					currentTargetPos = target.transform.position + offset;
				}

				if (snap) localTransform.position = currentTargetPos.Value;
				currentVelocity = Vector3.zero;
			}
		}

		/// <summary>
		/// Shortest unsigned gap in degrees between two angles in 0–360; e.g. 350 and 10 give 340,
		/// folded to 20.
		/// </summary>
		float GetAngleDifference(float x, float y)
		{
			var angle = Mathf.Abs(x - y);
			if (angle >= 180)
			{
				return Mathf.Abs(360 - angle);
			}
			return angle;
		}

		private void LateUpdate()
		{
			// In the Build phase free mode is requested every frame until the state is
			// ResetToFreemode or Freemode; it goes through Camera.main, which reaches this handler
			// when this is the main camera.
			if (GameController.Instance != null && GameController.Instance.GetActiveState() == GameController.GameState.Build &&
				state != CameraState.Freemode && state != CameraState.ResetToFreemode)
			{
				ExecuteEvents.Execute<ICameraAttachHandler>(Camera.main.gameObject, null, delegate (ICameraAttachHandler x, BaseEventData y)
				{
					x.SetFreeMode(true);
				});
			}

			// The reset glide needs a target, so it falls back to the local player's object.
			if(state == CameraState.ResetToFreemode && target == null && NetPlayer.GetLocalPlayerGameObject() != null)
			{
				target = NetPlayer.GetLocalPlayerGameObject().transform;
			}

			if (state == CameraState.Freemode)
			{
				// When paused, drag, edge pan, zoom and the bounds clamp are skipped, but keys,
				// stick and rotation still move the camera, without checking ControlsActive.
				if(pauseMovement == false)
				{
					UpdateFreeMode();
				}
				else
				{
					UpdatePanControls();
					UpdateCameraRotation();
				}
				ResetAudioListenerPosition();
			}
			else if(state == CameraState.LockToTransform)
			{
				MoveToLockedTransform();
				ResetAudioListenerPosition();
			}
			else if (state != CameraState.None) {
				TrackTarget();
			}

			//Lerps to larger camera field of view on big levels to give better view of the playfield
			float lerpScalar = Mathf.Clamp01(Mathf.InverseLerp(9f, 11f, localTransform.position.y));
			localCamera.fieldOfView = Mathf.Lerp(70, 85, lerpScalar);
		}

		void ResetAudioListenerPosition()
		{
			audioListenerTransform.localPosition = audioListenerOffset;
		}

		void UpdateFreeMode()
		{
			bool anyMenusActive = true;
			anyMenusActive = EventSystem.current.IsPointerOverGameObject();

			// A drag starts only when the pointer goes down away from UI, and it continues until
			// pointer up even if the pointer then crosses UI.
			if (GameInput.GetPointerDown(0, 2) && !anyMenusActive)
			{
				lastTouchPos = GameInput.GetPointerPosition(0);
				isMoving = true;
			}

			if(GameInput.GetPointerUp(0, 2))
			{
				isMoving = false;
			}

			if (isMoving)
			{
				var pointerPos = GameInput.GetPointerPosition(0);
				var moveDiff = pointerPos - lastTouchPos;
				// The screen-space delta is turned by the camera's rotation and flattened, so
				// dragging pans along the ground relative to where the camera faces.
				moveDiff = localTransform.rotation * moveDiff;
				var moveVec = moveDiff;
				moveVec *= freeMovementPanScalar;
				moveVec.y = 0.0f;
				localTransform.Translate(moveVec, Space.World);
				lastTouchPos = pointerPos;
			}
			else
			{
				// Edge panning needs a non-mobile platform without a pad, and never runs during a
				// drag.
				if (!Application.isMobilePlatform && !GameInput.UsingPad)
				{
				 	if (GameInput.ControlsActive)
						UpdatePanEdgeOfScreen();
				}
			}

			if (GameInput.ControlsActive)
			{
				UpdatePanControls();
				UpdateCameraRotation();
				UpdateCameraZoom();
			}

			// X is clamped to the level's x range and z to its y range, each widened by
			// boundaryOffset, and height is forced to the smoothed zoom.
			var worldPos = localTransform.position;
			worldPos.x = Mathf.Clamp(worldPos.x, targetXMin - boundaryOffset, targetXMax + boundaryOffset);
			worldPos.y = zoomHeight;
			worldPos.z = Mathf.Clamp(worldPos.z, yMin - boundaryOffset, yMax + boundaryOffset);
			localTransform.position = worldPos;
		}

		void UpdatePanEdgeOfScreen()
		{
			var edgeMovement = Vector3.zero;
			// The edge band is 2% of screen height on each side; on a 1080-pixel screen it is 21.6
			// pixels, so a pointer at the edge gives speed 1 and one 10.8 pixels in gives 0.5.
			// Left wins over right and bottom over top.
			var thresholdSize = Screen.height * 0.02f;

			var lastTouchPos = GameInput.GetPointerPosition(0);

			var distL = lastTouchPos.x;
			var distR = Screen.width - lastTouchPos.x;
			var distBottom = lastTouchPos.y;
			var distTop = Screen.height - lastTouchPos.y;
			if (distL < thresholdSize)
			{
				edgeMovement.x -= Mathf.InverseLerp(thresholdSize, 0.0f, distL);
			}
			else if (distR < thresholdSize)
			{
				edgeMovement.x += Mathf.InverseLerp(thresholdSize, 0.0f, distR);
			}

			if (distBottom < thresholdSize)
			{
				edgeMovement.z -= Mathf.InverseLerp(thresholdSize, 0.0f, distBottom);
			}
			else if (distTop < thresholdSize)
			{
				edgeMovement.z += Mathf.InverseLerp(thresholdSize, 0.0f, distTop);
			}

			edgeMovement = localTransform.rotation * edgeMovement;
			float camSpeed = mousePanSpeed;
			edgeMovement *= Time.deltaTime * camSpeed;
			localTransform.Translate(edgeMovement, Space.World);
		}

		void UpdatePanControls()
		{
			Vector3 input = Vector3.zero;
			Vector2 joyStickInput = GameInput.GetLeftStickRawVector();
			var rotationForInput = localTransform.rotation * new Vector3(joyStickInput.x, 0.0f, joyStickInput.y);
			if (GameInput.GetButtonAction(GameInput.ButtonAction.MoveLeft))
			{
				input.x--;
			}

			if (GameInput.GetButtonAction(GameInput.ButtonAction.MoveRight))
			{
				input.x++;
			}

			if (GameInput.GetButtonAction(GameInput.ButtonAction.MoveForward))
			{
				input.z++;
			}

			if (GameInput.GetButtonAction(GameInput.ButtonAction.MoveBackward))
			{
				input.z--;
			}

			// Keys are rotated and flattened before normalising, so diagonals are no faster; the
			// stick vector is added afterwards, unnormalised, with its height dropped.
			input = localTransform.rotation * input;
			input.y = 0.0f;
			input.Normalize();
			input.x += rotationForInput.x;
			input.z += rotationForInput.z;
			float camSpeed = keyPanSpeed;
			// Shift doubles the pan speed from 15 to 30 units per second.
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
			{
				camSpeed *= 2.0f;
			}
			input *= Time.deltaTime * camSpeed;
			localTransform.Translate(input, Space.World);
		}

		void UpdateCameraZoom()
		{
			// Each frame with scroll moves the target one unit whatever the wheel amount;
			// scrolling up lowers the camera, held between 8 and 11.
			var scroll = Input.GetAxis("Mouse ScrollWheel");
			if (scroll > 0)
			{
				targetZoomHeight -= 1.0f;
			}
			else if (scroll < 0)
			{
				targetZoomHeight += 1.0f;
			}
			targetZoomHeight = Mathf.Clamp(targetZoomHeight, 8.0f, 11.0f);
			zoomHeight = Mathf.SmoothDamp(zoomHeight, targetZoomHeight, ref currentZoomVelocity, 0.15f);
		}

		void UpdateCameraRotation()
		{
			// Right stick x is inverted; the rotate buttons override it at full speed, right
			// winning if both are held. Turning is about world up at up to 135 degrees per second.
			var dir = GameInput.GetRightStickRawVector().x * -1.0f;
			if (GameInput.GetButtonAction(GameInput.ButtonAction.RotateLeft)) dir = 1.0f;
			if (GameInput.GetButtonAction(GameInput.ButtonAction.RotateRight)) dir = -1.0f;
			localTransform.Rotate(new Vector3(0, -135.0f * Time.deltaTime * dir, 0), Space.World);
		}

		void TrackTarget()
		{
			if (target && IsValidTarget(target))
			{
				// Offset and yaw follow where the target sits between targetXMin and targetXMax;
				// with -2 and 2, x -2 gives lerp 0, an x offset of -2 and yaw -15, wrapped by
				// Repeat to 345, while x 0 gives offset 0 and yaw 0.
				var pos = offset;
				audioListenerTransform.transform.position = target.position;
				var basePos = target.position;
				basePos.y = 0;
				float lerpZ = Mathf.InverseLerp(targetXMin, targetXMax, basePos.x);
				lerpZ = Mathf.Clamp01(lerpZ);
				pos.x += Mathf.Lerp(xPosOffsetMin, xPosOffsetMax, lerpZ);
				var rot = defaultRotation;
				rot.y = Mathf.Lerp(yMinRotation, yMaxRotation, lerpZ);
				rot.y = Mathf.Repeat(rot.y, 360f);

				// angleDiff runs 0–1 and its Sin scales the turn step, so turning slows near the
				// goal: half a turn away allows about 0.84 of rotationSpeed per second.
				var angleDiff = GetAngleDifference(rot.y, localTransform.rotation.eulerAngles.y) / 180.0f;

				float recenterSpeed = rotationSpeed;
				if (state == CameraState.ResetToFreemode) recenterSpeed *= 4.0f;

				var eulerQuat = Quaternion.Euler(rot);
				localTransform.rotation = Quaternion.RotateTowards(localTransform.rotation, eulerQuat, Time.deltaTime * recenterSpeed * Mathf.Sin(angleDiff));
				currentTargetPos = basePos + pos;

				// Free mode takes over once the camera is within 0.1 units of its goal and
				// angleDiff is under 0.1, about 18 degrees.
				if (state == CameraState.ResetToFreemode)
				{
					var posDiff = Vector3.Distance(localTransform.position, currentTargetPos.Value);
					if (posDiff < 0.1f && angleDiff < 0.1f)
					{
						state = CameraState.Freemode;
					}
				}
			}

			if (currentTargetPos.HasValue && currentTargetPos != Vector3.zero)
			{
				float extraSmooth = smoothTime;
				if (state == CameraState.ResetToFreemode) extraSmooth *= 0.5f;
				localTransform.position = Vector3.SmoothDamp(localTransform.position, currentTargetPos.Value, ref currentVelocity, extraSmooth);
			}
		}

		bool IsValidTarget(Transform target)
		{
			// Strict bounds: a coordinate of exactly ±30 on any axis counts as invalid.
			return target.position.x > -30f && target.position.x < 30f && target.position.y > -30f && target.position.y < 30f && target.position.z > -30f && target.position.z < 30f;
		}

		void MoveToLockedTransform()
		{
			// Shares currentVelocity with target tracking, using a fifth of smoothTime and up to
			// 360 degrees per second of rotation.
			localTransform.position = Vector3.SmoothDamp(localTransform.position, lockToTransform.position, ref currentVelocity, smoothTime * 0.2f);
			localTransform.rotation = Quaternion.RotateTowards(localTransform.rotation, lockToTransform.rotation, Time.deltaTime * 360f);
		}

		public void CameraShake()
		{
			localCamera.DOShakePosition(0.3f, 0.25f, 10, 90, true);
		}

		public void SetFreeMode(bool enabled)
		{
			if (enabled)
			{
				state = CameraState.ResetToFreemode;
				// Free mode begins at the follow offset's height.
				targetZoomHeight = zoomHeight = offset.y;
			}
			else
			{
				isMoving = false;
				state = CameraState.CharacterFollow;
			}
		}

		public void PauseCameraMovement(bool pause)
		{
			pauseMovement = pause;
		}

		public void SetCameraBoundaries(ref LevelGeneration.LevelBoundaries levelBoundaries)
		{
			targetXMin = levelBoundaries.minX;
			targetXMax = levelBoundaries.maxX;
			yMin = levelBoundaries.minY;
			yMax = levelBoundaries.maxY;
		}

		public void ShowNewLevelCam()
		{
			// None stops all positioning in LateUpdate, leaving this fixed view until another mode
			// is chosen.
			state = CameraState.None;

			// E.g. maxX 10 and maxY 20 give a start of (1.5, 12, 3) and a look target of (5, -2.5,
			// 10).
			Vector3 startPos = new Vector3(targetXMax * 0.15f, 12f, yMax * 0.15f);
			Vector3 lookTarget = new Vector3(targetXMax * 0.5f, -2.5f, yMax * 0.5f);

			DOTween.Kill(localTransform, false);

			localTransform.position = startPos;
			localTransform.LookAt(lookTarget);
		}

		public void SetLookFromTransform(Transform lookFrom)
		{
			if (lookFrom != null)
			{
				state = CameraState.LockToTransform;
				lockToTransform = lookFrom;
			}
			else
			{
				state = CameraState.CharacterFollow;
				lockToTransform = null;
			}
		}

		public void CheckForDeathDetach(GameObject checkTarget)
		{
			// Only the current target detaches; TrackTarget then keeps easing to the last computed
			// position.
			if (checkTarget.transform == target)
			{
				AttachToTarget(null, false);
			}
		}

		public void LateGameCameraSetup()
		{
			SetFreeMode(false);
			// Follows the first player object found without game authority, snapping to it at
			// once.
			GameObject remotePlayer = null;
			foreach (var player in PlayerHelper.GetPlayers())
			{
				if (!player.GetComponent<CharacterMovement>().HasGameAuthority())
				{
					remotePlayer = player;
					break;
				}
			} if (remotePlayer != null)
				AttachToTarget(remotePlayer, true);
		}
	}
}
