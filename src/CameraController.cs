/*
 * Moves a rig transform that carries the main and HUD cameras. Each physics step, FixedUpdate
 * eases it toward a followed unit or, failing that, toward a map node resolved through the stage
 * manager, and when clamp is on it holds the result inside minBoundary..maxBoundary. Coroutines
 * handle one-off moves (stage clear, return to player), zooms and shakes, and the zoom and shake
 * copy every change onto the HUD camera so both views stay matched. isCutScene suspends following,
 * leaving the position to whichever coroutine set it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EllaLor
{
	public class CameraController : MonoBehaviour
	{
		private StageManager _sm;
		private UnitManager _um;
		
		/// <summary>
		/// Lerp factor per fixed step: at 5 with a 0.02 s step the rig covers 10% of the remaining
		/// distance each step, so it eases in rather than moving at constant speed.
		/// </summary>
		public float smoothing = 5f;
		public float cameraBoundPaddingX = 5.5f;
		public float cameraBoundPaddingY = 5.5f;
		public float pivotSmoothing = 5f;
		
		public Vector2 maxPivot = new Vector2(45f, 15f);
		public Vector2 minPivot = new Vector2(45f, -15f);
		public Camera mainCamera;
		public Camera hudCamera;
		public UnitMovement targetUnitMovement;
		public Transform offset;
		/// <summary>
		/// x bounds world x and y bounds world z, as FixedUpdate, AdjustCameraBound and
		/// UnfocusCameraToPlayerCo read them.
		/// </summary>
		public Vector2 minBoundary;
		public Vector2 maxBoundary;
		public Vector2 minOffset;
		public Vector2 maxOffset;
		public float basicCameraSize;
		public float basicFieldOfView;
		
		private bool isCameraZooming;
		private Transform camTransform;
		private Transform hudCamTransform;

		/// <summary>
		/// When true, follow positions are clamped and y is forced to 0; Awake starts it false and
		/// UnfocusCameraToPlayerCo turns it on at the end of its glide.
		/// </summary>
		public bool clamp;
		
		public bool isCutScene;
		public Coroutine zoomCoroutine;
		
		public Transform cameraPivot;
		public bool isFollowCamera;
		public MapNode followCameraMapNode;
		public CameraAngleType cameraAngleType;

		public float temp_interpolationX;
		public float temp_interpolationY;
		
		private Coroutine shakeCoroutine;
		
		private bool isCameraShaking;
		
		public StageManager sm
		{
			get
			{
				if (_sm == null)
				{
					_sm = GameObject.FindGameObjectWithTag("StageManager").GetComponent<StageManager>();
				}
				return _sm;
			}
		}
		public UnitManager um
		{
			get
			{
				if (_um == null)
				{
					_um = GameObject.FindGameObjectWithTag("UnitManager").GetComponent<UnitManager>();
				}
				return _um;
			}
		}

		private void Awake()
		{
			camTransform = mainCamera.transform;
			hudCamTransform = hudCamera.transform;
			mainCamera.orthographicSize = basicCameraSize;
			hudCamera.orthographicSize = basicCameraSize;
			mainCamera.fieldOfView = basicFieldOfView;
			hudCamera.fieldOfView = basicFieldOfView;
			clamp = false;
		}
		
		private void FixedUpdate()
		{
			if (isCutScene)
			{
			}
			else if (isFollowCamera && targetUnitMovement != null)
			{
				// Reached when following with a unit target; the map-node branch below runs only
				// when there is none and at least one player unit exists.
				Vector3 point = targetUnitMovement.transform.position;
				Vector3 desiredPos = Vector3.Lerp(transform.position, point, smoothing * Time.fixedDeltaTime);
			
				if (clamp)
				{
					// Clamped output also zeroes y, while the unclamped branch keeps the lerped y.
					transform.position = new Vector3(Mathf.Clamp(desiredPos.x, minBoundary.x, maxBoundary.x), 0, Mathf.Clamp(desiredPos.z, minBoundary.y, maxBoundary.y));
				}
				else
				{
					transform.position = new Vector3(desiredPos.x, desiredPos.y, desiredPos.z);
				}
			}
			else if (isFollowCamera && um.playerUnitComponents.Count > 0)
			{
				Vector3 point = sm.GetPositionFromMapNode(sm.currentRoomData, followCameraMapNode, "n", false);
				Vector3 desiredPos = Vector3.Lerp(transform.position, point, smoothing * Time.fixedDeltaTime);
			
				if (clamp)
				{
					transform.position = new Vector3(Mathf.Clamp(desiredPos.x, minBoundary.x, maxBoundary.x), 0, Mathf.Clamp(desiredPos.z, minBoundary.y, maxBoundary.y));
				}
				else
				{
					transform.position = new Vector3(desiredPos.x, desiredPos.y, desiredPos.z);
				}
			}
		}

		public void StageClear(Vector3 targetPosition, float duration)
		{
			isCutScene = true;
			StartCoroutine(StageClearCo(targetPosition, duration));
		}
		
		private IEnumerator StageClearCo(Vector3 targetPosition, float duration)
		{
			Vector3 currentCameraPosition = transform.position;
			
			float percent = 0;
			while (percent < 1)
			{
				// percent grows by deltaTime/duration per frame: duration 0.5 at 0.02 s per frame
				// adds 0.04, reaching 1 after 25 frames; Vector3.Lerp clamps t to 1, so an
				// overshoot lands exactly on the target.
				percent += Time.deltaTime * (1 / duration);
				transform.position = Vector3.Lerp(currentCameraPosition, targetPosition, percent);
				yield return null;
			}
		}
		
		public void AdjustCameraBound()
		{
			// Transform Camera
			transform.position = new Vector3(Mathf.Clamp(transform.position.x, minBoundary.x, maxBoundary.x), 
				0, 
				Mathf.Clamp(transform.position.z, minBoundary.y, maxBoundary.y));
		}

		public void SetTarget(UnitMovement unitMovement)
		{
			targetUnitMovement = unitMovement;
		}
		
		/// <summary>
		/// Example: a room at x = 0 with w = 30, padding 5.5 and zero offsets gives an x range of
		/// 5.5 to 24.5; each offset shifts one edge on its own.
		/// </summary>
		public void SetCameraBounds(RoomModel roomData)
		{
			minBoundary = new Vector2(
				roomData.x + cameraBoundPaddingX + minOffset.x,
				roomData.y + cameraBoundPaddingY + minOffset.y);
			maxBoundary = new Vector2(
				roomData.x + roomData.w - cameraBoundPaddingX + maxOffset.x,
				roomData.y + roomData.h - cameraBoundPaddingY + maxOffset.y);
		}
		
		public void SetCameraBounds(int minBlockX, int maxBlockX, int minBlockY, int maxBlockY)
		{
			minBoundary = new Vector2(minBlockX, minBlockY);
			maxBoundary = new Vector2(maxBlockX, maxBlockY);
		}
		
		public void SetCameraPosition(Vector3 position)
		{
			transform.position = position;
		}
		
		public void SetCameraPosition(MapNode grid)
		{
			SetCameraPosition(sm.GetPositionFromMapNode(sm.currentRoomData, grid, "o", false));
		}
		
		public void SetCameraAngle(CameraAngleType cameraAngleType)
		{
			this.cameraAngleType = cameraAngleType;
			
			cameraPivot.rotation = Quaternion.Euler(new Vector3(40, -45, 0));
		}

		/// <summary>
		/// The new ZoomCo reads the camera's current value as its start, so a zoom that replaces a
		/// running one carries on from wherever the old one stopped.
		/// </summary>
		public void Zoom(float endCameraSize, float duration)
		{
			if (isCameraZooming)
			{
				StopCoroutine(zoomCoroutine);
			}
			
			zoomCoroutine = StartCoroutine(ZoomCo(endCameraSize, duration));
		}
		
		private IEnumerator ZoomCo(float endCameraSize, float duration)
		{
			// Reads whichever value the projection uses, so endCameraSize means orthographic size
			// or field-of-view degrees depending on mainCamera.orthographic.
			float startCameraSize = mainCamera.orthographic ? mainCamera.orthographicSize : mainCamera.fieldOfView;
			isCameraZooming = true;
			float percent = 0;
			while (percent < 1)
			{
				percent += Time.deltaTime * (1 / duration);
				if (mainCamera.orthographic)
				{
					mainCamera.orthographicSize = Mathf.Lerp(startCameraSize, endCameraSize, percent);
					hudCamera.orthographicSize = mainCamera.orthographicSize;
				}
				else
				{
					mainCamera.fieldOfView = Mathf.Lerp(startCameraSize, endCameraSize, percent);
					hudCamera.fieldOfView = mainCamera.fieldOfView;
				}
				yield return null;
			}

			isCameraZooming = false;
		}
		
		public void Shake(float shakeAmount, float duration)
		{
			// Before it start new Shaking, Initialize Position 
			if (shakeCoroutine != null)
			{
				// A stopped ShakeCo never restores its saved position, and the next ShakeCo saves
				// whatever local position it finds, so both cameras are put back to the rest
				// offset (0, 0, -50) first.
				StopCoroutine(shakeCoroutine);
				camTransform.localPosition = new Vector3(0, 0, -50);
				hudCamTransform.localPosition = new Vector3(0, 0, -50);
			}

			shakeCoroutine = StartCoroutine(ShakeCo(shakeAmount, duration));
		}
		
		private IEnumerator ShakeCo(float shakeAmount, float duration)
		{
			isCameraShaking = true;
			
			Vector3 camOriginalPosition = camTransform.localPosition;
			
			float percent = 0;
			while (percent < 1)
			{
				percent += Time.deltaTime * (1 / duration);
				
				// insideUnitSphere scaled by shakeAmount gives an offset within a sphere of that
				// radius around the saved position, depth included.
				camTransform.localPosition = camOriginalPosition + UnityEngine.Random.insideUnitSphere * shakeAmount;
				hudCamTransform.localPosition = camTransform.localPosition;
				
				yield return null;
			}
			
			camTransform.localPosition = camOriginalPosition;
			hudCamTransform.localPosition = camOriginalPosition;
			
			isCameraShaking = false;
		}

		public void UnfocusCameraToPlayer()
		{
			StartCoroutine(UnfocusCameraToPlayerCo());
		}
		
		/// <summary>
		/// Glides over one second to the target unit's position clipped to the bounds, with
		/// clamping off during the glide; targetUnitMovement must be set beforehand.
		/// </summary>
		private IEnumerator UnfocusCameraToPlayerCo()
		{
			clamp = false;
			
			float duration = 1;

			Vector3 currentCameraPosition = transform.position;
			Vector3 targetCameraPosition = new Vector3(Mathf.Clamp(targetUnitMovement.transform.position.x, minBoundary.x, maxBoundary.x),
				0,
				Mathf.Clamp(targetUnitMovement.transform.position.z, minBoundary.y, maxBoundary.y));

			float percent = 0;
			while (percent < 1)
			{
				percent += Time.deltaTime * (1 / duration);
				transform.position = Vector3.Lerp(currentCameraPosition, targetCameraPosition, percent);
				yield return null;
			}

			// Keep enforcing the boundary
			clamp = true;
		}

		/// <summary>
		/// Derives both projections from one setting: value 3 gives orthographic size 8 and field
		/// of view 15, also stored as the new baselines.
		/// </summary>
		public void SetCameraSize(int value)
		{
			basicCameraSize = value + 5;
			hudCamera.orthographicSize = value + 5;
			mainCamera.orthographicSize = value + 5;
			
			basicFieldOfView = value + 12;
			hudCamera.fieldOfView = value + 12;
			mainCamera.fieldOfView = value + 12;
		}

		public void SetCameraProjection(bool isOrthographic)
		{
			hudCamera.orthographic = isOrthographic;
			mainCamera.orthographic = isOrthographic;
		}
	}
}
