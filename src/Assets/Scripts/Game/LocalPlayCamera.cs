/*
 * Frames all living, non-invincible players and every object tagged as a build object in one
 * shared view. While tracking, each LateUpdate takes their centroid and x/z extent, turns the
 * extent into a camera height and fog end distance, and eases the camera toward a point offset
 * from the centroid, with yaw set by where the centroid sits between the level's x bounds. It
 * offers the same handler interfaces as GameCamera, but most calls do nothing; free mode and
 * attach switch tracking on, and the new-level view switches it off.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
	[RequireComponent(typeof(Camera))]
	public class LocalPlayCamera : MonoBehaviour, ICameraAttachHandler, ICameraEffectsHandler
	{
		[SerializeField]
		private Vector3 offset = new Vector3(0, 8, -3);

		[SerializeField]
		private float smoothTime = 0.3f;

		private Transform localTransform;

		[SerializeField]
		private float targetXMin = -3f;

		[SerializeField]
		private float targetXMax = 2f;

		[SerializeField]
		private float yMinRotation = -15f;

		[SerializeField]
		private float yMaxRotation = 15f;

		private float yMax;

		[SerializeField]
		private float xPosOffsetMin = 2.5f;

		/// <summary>
		/// Min is positive and max negative, so the sideways offset moves opposite to the
		/// centroid's x.
		/// </summary>
		[SerializeField]
		private float xPosOffsetMax = -2.5f;

		[SerializeField]
		private float rotationSpeed = 200.0f;

		[SerializeField]
		private float minZoom = 8f;
		[SerializeField]
		private float maxZoom = 11f;

		private Vector3 defaultRotation;
		private Vector3 currentVelocity = Vector3.zero;
		private Vector3? currentTargetPos = Vector3.zero;
		private Camera localCamera;

		[SerializeField]
		private float offsetScalar = 0.3f;

		private enum CameraState
		{
			None,
			Tracking
		}
		private CameraState state;

		private float targetZoomHeight;
		private float zoomHeight;
		private float currentZoomVelocity;

		[SerializeField]
		float boundaryOffset;

		/// <summary>
		/// Last centroid, reused when nothing is tracked so the camera holds its framing; cleared
		/// by SetFreeMode(true) and ShowNewLevelCam.
		/// </summary>
		private Vector3? previousTargetPositon;

		float GetAngleDifference(float x, float y)
		{
			var angle = Mathf.Abs(x - y);
			if (angle >= 180)
			{
				return Mathf.Abs(360 - angle);
			}
			return angle;
		}

		void Start()
		{
			localTransform = GetComponent<Transform>();
			localCamera = GetComponent<Camera>();
			defaultRotation = localTransform.rotation.eulerAngles;
		}

		private void LateUpdate()
		{
			if (state == CameraState.Tracking)
			{
				TrackPlayers();
			}

			// Field of view widens from 70 to 85 as height goes from minZoom+1 to maxZoom, 9 to 11
			// with the defaults.
			float lerpScalar = Mathf.Clamp01(Mathf.InverseLerp(minZoom + 1, maxZoom, localTransform.position.y));
			localCamera.fieldOfView = Mathf.Lerp(70, 85, lerpScalar);
		}

		float CalculateZoomHeight(float distance)
		{
			// In Build the extent counts as at least 5 and the height gets one extra unit.
			if (GameController.Instance.GetActiveState() == GameController.GameState.Build)
			{
				distance = Mathf.Max(distance, 5.0f);
			}
			// E.g. distance 10 gives lerp 0.5, fog end 21.5 and height 8 + 3 × 0.5 = 9.5 with
			// default zooms, or 10.5 in Build; 20 or more gives the maximum.
			float lerp = Mathf.InverseLerp(0.0f, 20.0f, distance);
			lerp = Mathf.Clamp01(lerp);

			float defaultEndLerp = 20.0f;
			float desiredEndLerp = 23.0f;
			RenderSettings.fogEndDistance = Mathf.Lerp(defaultEndLerp, desiredEndLerp, lerp);
			float result = minZoom + (maxZoom - minZoom) * lerp;
			if (GameController.Instance.GetActiveState() == GameController.GameState.Build)
			{
				result += 1.0f;
			}
			return result;
		}

		void TrackPlayers()
		{
			// zoomHeight starts at 0, so the first tracking frame seeds it from the camera's
			// current height.
			if (zoomHeight < minZoom)
				zoomHeight = localTransform.position.y;

			var center = Vector3.zero;
			int numTracked = 0;
			var minx = Vector3.zero;
			var maxx = Vector3.zero;
			foreach (var player in PlayerHelper.GetPlayers())
			{
				CharacterMovement mov = player.GetComponent<CharacterMovement>();
				if (mov.Dead == true)
				{
					continue;
				}
				if (mov.IsInvincible == true)
				{
					continue;
				}

				var playerPos = player.transform.position;
				// The first tracked object seeds both corners, y included; later ones widen only x
				// and z, so both corners share a y and dist measures the x/z diagonal.
				if (numTracked == 0)
				{
					minx = playerPos;
					maxx = playerPos;
				}
				else
				{
					minx.x = Mathf.Min(minx.x, playerPos.x);
					minx.z = Mathf.Min(minx.z, playerPos.z);
					maxx.x = Mathf.Max(maxx.x, playerPos.x);
					maxx.z = Mathf.Max(maxx.z, playerPos.z);
				}
				center += playerPos;
				numTracked++;
			}
			// Build objects count like players toward extent and centroid, and seed the corners
			// when no player was tracked.
			foreach (var build in GameObject.FindGameObjectsWithTag(Tags.BuildObject))
			{
				var buildPos = build.transform.position;
				if (numTracked == 0)
				{
					minx = buildPos;
					maxx = buildPos;
				}
				else
				{
					minx.x = Mathf.Min(minx.x, buildPos.x);
					minx.z = Mathf.Min(minx.z, buildPos.z);
					maxx.x = Mathf.Max(maxx.x, buildPos.x);
					maxx.z = Mathf.Max(maxx.z, buildPos.z);
				}
				center += buildPos;
				numTracked++;
			}
			// With nothing tracked both corners stay zero and dist is 0, giving the smallest
			// height for the current phase.
			var dist = Vector3.Distance(minx, maxx);
			targetZoomHeight = CalculateZoomHeight(dist);
			targetZoomHeight = Mathf.Clamp(targetZoomHeight, minZoom, maxZoom);
			zoomHeight = Mathf.SmoothDamp(zoomHeight, targetZoomHeight, ref currentZoomVelocity, 0.15f);

			if (numTracked > 0)
			{
				center /= numTracked;
				previousTargetPositon = center;
			}
			else if(previousTargetPositon.HasValue)
			{
				center = previousTargetPositon.Value;
			}

			// Nothing tracked and no remembered centroid leaves the camera where it is.
			if(numTracked > 0 || previousTargetPositon.HasValue)
			{
				var pos = offset;
				center.y = 0;
				float lerpZ = Mathf.InverseLerp(targetXMin, targetXMax, center.x);
				lerpZ = Mathf.Clamp01(lerpZ);
				pos.x += Mathf.Lerp(xPosOffsetMin, xPosOffsetMax, lerpZ);
				var rot = defaultRotation;
				rot.y = Mathf.Lerp(yMinRotation, yMaxRotation, lerpZ);
				rot.y = Mathf.Repeat(rot.y, 360f);

				var angleDiff = GetAngleDifference(rot.y, localTransform.rotation.eulerAngles.y) / 180.0f;

				float recenterSpeed = rotationSpeed;
				var eulerQuat = Quaternion.Euler(rot);
				localTransform.rotation = Quaternion.RotateTowards(localTransform.rotation, eulerQuat, Time.deltaTime * recenterSpeed * Mathf.Sin(angleDiff));
				// The camera pulls back in z by offsetScalar of the extent; an extent of 10 moves
				// it 3 units back with the default 0.3.
				var targpos = center + pos;
				targpos.y = zoomHeight;
				targpos.z -= dist * offsetScalar;
				currentTargetPos = targpos;
				if (currentTargetPos.HasValue)
				{
					var distanceToTarget = Vector3.Distance(localTransform.position, currentTargetPos.Value);
					// More than 20 units away it jumps instead of gliding.
					if (distanceToTarget > 20.0f)
					{
						localTransform.position = currentTargetPos.Value;
					}
					else
					{
						float extraSmooth = smoothTime;
						localTransform.position = Vector3.SmoothDamp(localTransform.position, currentTargetPos.Value, ref currentVelocity, extraSmooth);
					}
				}
			}
		}

		public void CameraShake()
		{
			localCamera.DOShakePosition(0.3f, 0.25f, 10, 90, true);
		}

		public void SetFreeMode(bool enabled)
		{
			if (enabled)
			{
				previousTargetPositon = null;
				state = CameraState.Tracking;
			}
		}

		public void PauseCameraMovement(bool pause)
		{

		}

		public void SetCameraBoundaries(ref LevelGeneration.LevelBoundaries levelBoundaries)
		{
			targetXMin = levelBoundaries.minX;
			targetXMax = levelBoundaries.maxX;
			yMax = levelBoundaries.maxY;
		}

		public void ShowNewLevelCam()
		{
			previousTargetPositon = null;
			state = CameraState.None;

			Vector3 startPos = new Vector3(targetXMax * 0.15f, 12f, yMax * 0.15f);
			Vector3 lookTarget = new Vector3(targetXMax * 0.5f, -2.5f, yMax * 0.5f);

			DOTween.Kill(localTransform, false);

			localTransform.position = startPos;
			localTransform.LookAt(lookTarget);
		}

		public void SetLookFromTransform(Transform lookFrom)
		{

		}

		public void CheckForDeathDetach(GameObject checkTarget)
		{
		}

		public void AttachToTarget(GameObject target, bool snap)
		{
			// enabled is the component's own flag; target and snap are ignored.
			if(enabled)
				state = CameraState.Tracking;
		}

		public void LateGameCameraSetup()
		{
		}
	}
}
