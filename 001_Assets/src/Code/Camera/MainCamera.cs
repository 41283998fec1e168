/*
 * Keeps a single camera tilted about X and following a target in LateUpdate, with its position
 * clamped so the view stays inside an optional 2D bound collider. Awake registers the singleton
 * and sets the rotation, a Y movement modifier and the view half-extents that LateUpdate's clamp
 * depends on. Screen points are mapped to the world by raycasting against the floor layer. A
 * DOTween pan and a coroutine zoom animate position and orthographic size, but LateUpdate
 * overwrites the position every frame while a target is set and ShouldFollow is true.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Component that will make the camera follow a specified target like the player.
/// </summary>
[RequireComponent(typeof(Camera))]
public class MainCamera : MonoBehaviour
{
	[SerializeField] private Transform _target = null;
	[SerializeField] private Vector3 _offset = Vector3.zero;

	public bool ShouldFollow { get; set; } = true;
	private float _cameraHalfWidth = 0.0f;
	private float _cameraHalfHeight = 0.0f;
	private const int CAMERA_ROTATION_OFFSET = 90;
	[SerializeField] private float _targetAspectWidth = 16.0f;
	[SerializeField] private float _targetAspectHeight = 9.0f;
	private const string FLOOR_LAYER = "Chunk";

	private LayerMask _layerMask;
	private Sequence _sequence;

	private Coroutine _zoomSequence = null;

	[SerializeField] private Collider2D _boundCollider = null;
	[SerializeField, Range(0.0f, 45.0f)] private float _rotation = 0.0f;

	public Transform Target { get => _target; set => _target = value; }
	public Collider2D BoundCollider { get => _boundCollider; private set => _boundCollider = value; }

	public float CameraRotation
	{ 
		get => -_rotation; 
		private set => _rotation = value; 
	}
	public Vector2 MovementModifier { get; private set; } = Vector2.one;
	public Quaternion CameraRotationQuaternion { get; private set; }
	public Camera Camera { get; private set; }

	public static MainCamera Instance { get; private set; }

	private void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
		}
		else
		{
			Destroy(gameObject);
			return;
		}

		Camera = GetComponent<Camera>();
		// The X angle is _rotation minus 90, so the default 0 looks straight down the Z axis at
		// -90 degrees and a _rotation of 30 gives -60.
		CameraRotationQuaternion = Quaternion.Euler(-CAMERA_ROTATION_OFFSET + _rotation, 0, 0);
		transform.gameObject.transform.rotation = CameraRotationQuaternion;

		// This is skipped at zero because sin(0) is 0 and the reciprocal would be infinite.
		if (_rotation != 0)
		{
			// Example: _rotation 30 gives sin 0.5, so (2 - 1) * 0.5 + 1 = 1.5; at the range
			// maximum of 45 degrees it is about 1.207.
			float modifierY = (1 / Mathf.Sin( Mathf.Deg2Rad * _rotation) - 1) * 0.5f + 1;
			MovementModifier = new Vector2(1, modifierY);
		}

		_layerMask = LayerMask.GetMask(FLOOR_LAYER);
		// The width comes from the inspector aspect, not the screen. Example: orthographic size 5
		// at 16:9 gives a half-width of about 8.89.
		_cameraHalfHeight = Camera.orthographicSize;
		float targetAspect = _targetAspectWidth / _targetAspectHeight;
		_cameraHalfWidth = (_cameraHalfHeight * targetAspect);
	}

	public Vector3 ScreenToWorldPoint(Vector2 screenPosition)
	{
		Vector3 returnVec = Vector3.zero;
		// A ray that hits nothing on the floor layer leaves the result at Vector3.zero.
		RaycastHit2D hit = Physics2D.GetRayIntersection(Camera.ScreenPointToRay(screenPosition), Mathf.Infinity, _layerMask);
		if (hit.collider != null)
		{
			returnVec = hit.point;
		}

		return returnVec;
	}

	public void PanCameraToPosition(Vector3 localTargetPos, float time, Ease ease, bool unscaledTime, TweenCallback callback = null)
	{
		// Any running pan is killed first, so only one sequence drives the local position.
		if (_sequence != null)
		{
			_sequence.Kill();
			_sequence = null;
		}

		_sequence = DOTween.Sequence();
		_sequence.Append(transform.DOLocalMove(localTargetPos, time)
			.SetEase(ease))
			.onComplete += callback
			;

		// Passing true makes the pan ignore Time.timeScale.
		_sequence.SetUpdate(unscaledTime);
	}

    private void LateUpdate()
    {
		if (_target == null || !ShouldFollow)
		{
			return;
		}

		// The camera keeps its own z, so only x and y follow the target.
		Vector3 targetPos = new Vector3(_target.position.x, _target.position.y, transform.position.z);
		targetPos += _offset;

		if (BoundCollider != null)
		{
			Vector3 halfWidth = Camera.transform.right * _cameraHalfWidth;
			Vector3 halfHeight = Camera.transform.up * _cameraHalfHeight;

			Vector3 shortestToCam = targetPos - halfWidth - halfHeight;
			Vector3 longestToCam = targetPos + halfWidth + halfHeight;

			// Both distances reduce to the half-extents along the camera's right and up axes. The
			// clamp below keeps the view's edges inside the collider's bounds rather than only its
			// centre.
			Vector3 shortestPosDistance = targetPos - shortestToCam;
			Vector3 longestPosDistance = longestToCam - targetPos;

			targetPos.x = Mathf.Clamp(targetPos.x, BoundCollider.bounds.min.x + shortestPosDistance.x, BoundCollider.bounds.max.x - longestPosDistance.x);
			targetPos.y = Mathf.Clamp(targetPos.y, BoundCollider.bounds.min.y + shortestPosDistance.y, BoundCollider.bounds.max.y - longestPosDistance.y);
		}

		transform.position = targetPos;
	}

	public void DoZoomSequence(AnimationCurve zoomCurve)
    {
		// A new zoom request is ignored while one is already running.
		if (_zoomSequence != null)
		{
			return;
		}

		_zoomSequence = StartCoroutine(ZoomSequence(zoomCurve));
    }
	private IEnumerator ZoomSequence(AnimationCurve zoomCurve)
    {
		float elapsed = 0.0f;
		// The zoom lasts until the time of the curve's last key. Curve values multiply the
		// starting size, so a curve ending at 1 returns to the original size.
		float maxTime = zoomCurve.keys[zoomCurve.length - 1].time;
		float startZoom = Camera.orthographicSize;
		while (elapsed < maxTime)
        {
			// Unscaled time lets the zoom run while the game is paused.
			elapsed += Time.unscaledDeltaTime;

			// Example: a start size of 5 and a curve value of 0.8 give an orthographic size of 4.
			Camera.orthographicSize = startZoom * (zoomCurve.Evaluate(elapsed));
			yield return null;
        }

		_zoomSequence = null;
    }

	private void OnDestroy()
	{
		// Only the registered instance clears the singleton, so a duplicate destroyed in Awake
		// does not unset the live one.
		if (Instance == this)
		{
			Instance = null;
		}

		if (_sequence != null)
		{
			_sequence.Kill();
			_sequence = null;
		}
	}

	public void SetCollider(Collider2D collider)
    {
		BoundCollider = collider;
    }
}
