/*
 * Drives a delayed ground slam that first strikes a centre spot and then a series of ring-shaped
 * areas, one after another. Initialize cancels the area scale on one child and sorts the rings by
 * outer radius, smallest first. It also records the lifetime and starts a coroutine that shows the
 * hand and plays the fall sound shortly before the first strike. Update counts the lifetime down,
 * and each time it reaches zero it strikes the current ring. It then either arms the next ring and
 * adds the recorded lifetime back, or starts the vanish sequence once enough rings have fired.
 * SoftDestroy resets the ring, counter and coroutine so the pooled object can be reused.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FMODUnity;
using UnityEngine;

public class SeismicFistDamage : PreviewedAOE
{
	[Header("Seismic Fist Parameters")]
	[SerializeField]
	private Collider2D _centerCollider;

	[SerializeField]
	private Transform _inverseScaleTransform;

	[SerializeField]
	private Animator _animator;
	
	[SerializeField]
	private BeatSecondVariable _vanishDuration = new BeatSecondVariable(1f);

	[SerializeField]
	private BeatSecondVariable _appearAnimationTimeUntilFall = new BeatSecondVariable(1f);

	[SerializeField]
	private SpriteRenderer _handSprite;

	[Space]
	[SerializeField]
	private List<SeismicFistArea> _seismicFistAreas = new List<SeismicFistArea>();

	[SerializeField]
	private EventReference _onFallingSFX;
	
	/// <summary>
	/// -1 means the centre has not been struck yet; the first expiry sets it to 0, and it is then
	/// incremented after every ring strike.
	/// </summary>
	private int _activationCount = -1;

	/// <summary>
	/// Ring strikes to reach before vanishing; stays 1 unless SetTargeting is called.
	/// </summary>
	private int _targetActivationCount = 1;

	private bool _tickBack;

	/// <summary>
	/// Ring currently shown and struck; default, with IsValid false, until the first ring is armed.
	/// </summary>
	private SeismicFistArea _targetArea;

	private Coroutine _destroyRoutine;

	/// <summary>
	/// Per-ring delay, re-added to _lifeTime each time a ring is armed.
	/// </summary>
	private BeatSecondVariable _initialLifeTime = new BeatSecondVariable(0f);

	private const int DESTROY_LIFETIME = 1000;

	private const string APPEAR_ANIMATION = "Appear";

	private const string VANISH_ANIMATION = "Vanish";

	public override void Initialize(InitializationContext context)
	{
		base.Initialize(context);
		if (_inverseScaleTransform != null)
		{
			// Reciprocal of _area * 2, so for _area 1.5 this child is scaled by 1/3 and keeps unit
			// size under a parent scaled by that factor.
			_inverseScaleTransform.localScale = new Vector3(1f / (_area * 2f), 1f / (_area * 2f), 1f);
		}
		StartCoroutine(SpawnAnimation());
		// Innermost ring first, so rings are armed outward from the centre.
		_seismicFistAreas.Sort((SeismicFistArea left, SeismicFistArea right) => left.Radius.y - right.Radius.y);
		_initialLifeTime = _lifeTime;
	}

	private IEnumerator SpawnAnimation()
	{
		// Starts Appear that many seconds before the first strike; a 2 s lifetime with a 1 s lead
		// shows the hand after 1 s.
		float totalWaitTime = _lifeTime.GetSeconds();
		totalWaitTime -= _appearAnimationTimeUntilFall.GetSeconds();
		yield return new WaitForSeconds(totalWaitTime);
		if (_handSprite != null)
		{
			_handSprite.enabled = true;
		}
		if (_animator != null)
		{
			_animator.Play("Appear");
		}
		if (!_onFallingSFX.IsNull)
		{
			RuntimeManager.PlayOneShot(_onFallingSFX, base.transform.position);
		}
	}

	public void SetTargeting(Transform target, bool tickBack)
	{
		// One strike per ring outward, or twice the ring count when the order then runs back
		// inward.
		_targetActivationCount = ((!tickBack) ? _seismicFistAreas.Count : (_seismicFistAreas.Count * 2));
		_tickBack = tickBack;
	}

	protected override void Update()
	{
		if (!_initialized)
		{
			return;
		}
		_lifeTime -= Time.deltaTime;
		if (!((float)_lifeTime <= 0f))
		{
			return;
		}
		// Only the first expiry strikes the centre; _targetArea is still invalid then, so the ring
		// strike below returns early.
		if (_activationCount < 0)
		{
			DamageCenter();
			_activationCount = 0;
		}
		DamageTargetArea();
		_activationCount++;
		// With 3 rings and a target of 3, the count reaches 1, 2 and 3 while arming rings 0, 1 and
		// 2, so the strike on ring 2 makes it 4 and starts the vanish.
		if (_targetActivationCount < _activationCount)
		{
			if (_destroyRoutine == null)
			{
				_destroyRoutine = StartCoroutine(DestroySequence());
				// Pushes the lifetime far above zero so no further strikes fire while the vanish
				// plays.
				_lifeTime += 1000f;
			}
		}
		else
		{
			ActivateSeismicArea();
		}
	}

	private void DamageCenter()
	{
		// Hides the preview and enables the centre collider, which PrepareForUsage and SoftDestroy
		// disable again.
		Explose();
		if (_previewArea != null)
		{
			_previewArea.SetActive(false);
		}
		if (_centerCollider != null)
		{
			_centerCollider.enabled = true;
		}
	}

	private IEnumerator DestroySequence()
	{
		if (_animator != null)
		{
			_animator.Play("Vanish");
		}
		// Hides the last ring and resets its scales before waiting out the vanish animation.
		if (_targetArea.IsValid)
		{
			_targetArea.Mask.SetActive(false);
			_targetArea.FullArea.SetActive(false);
			_targetArea.FullArea.transform.localScale = Vector3.one;
			_targetArea.PreviewArea.transform.localScale = Vector2.zero;
		}
		yield return new WaitForBeatSeconds(_vanishDuration);
		// Cleared before DestroyDamage, so any SoftDestroy it reaches finds no routine to stop.
		_destroyRoutine = null;
		DestroyDamage();
	}

	private void DamageTargetArea()
	{
		if (!_targetArea.IsValid)
		{
			return;
		}
		if (!_targetArea.OnActivateSFX.IsNull)
		{
			RuntimeManager.PlayOneShot(_targetArea.OnActivateSFX, base.transform.position);
		}
		if (_targetArea.OnDestroyVFX != null)
		{
			// The ring's own scale drives the effect's x and y, with z following x only when
			// MultiplyZScaleByLinked is set. Multiplying by _area * 2 undoes the inverse scale, so
			// a ring scale of 4 with _area 0.5 stays 4.
			Vector3 scaleToSpawn = new Vector3(_targetArea.FullArea.transform.localScale.x, _targetArea.FullArea.transform.localScale.y, _targetArea.MultiplyZScaleByLinked ? _targetArea.FullArea.transform.localScale.x : 1f);
			scaleToSpawn = Vector3.Scale(scaleToSpawn, _targetArea.SpawnScale);
			scaleToSpawn = Vector3.Scale(scaleToSpawn, new Vector3(_area * 2f, _area * 2f, 1f));
			// The offset grows with the ring's scale; z is always raised by 1.
			Vector3 spawnPosition = _targetArea.FullArea.transform.position + new Vector3(_targetArea.SpawnOffset.x * _targetArea.FullArea.transform.localScale.x, _targetArea.SpawnOffset.y * _targetArea.FullArea.transform.localScale.y, 1f);
			PooledObjects.Instance.AcquireObject(_targetArea.OnDestroyVFX, new VFXContext(base.gameObject, spawnPosition, base.transform.rotation, scaleToSpawn, null), VFXSpawned);
		}
		List<Collider2D> ignoredHits = new List<Collider2D>();
		_hits.Clear();
		// Hits inside the inner mask circle are removed from the outer-circle hits, so only the
		// band between the two radii takes damage. Half of each world x scale is used as the
		// radius.
		Physics2D.OverlapCircle(_targetArea.FullArea.transform.position, _targetArea.Mask.transform.lossyScale.x * 0.5f, _contactFilter, ignoredHits);
		Physics2D.OverlapCircle(_targetArea.FullArea.transform.position, _targetArea.FullArea.transform.lossyScale.x * 0.5f, _contactFilter, _hits);
		foreach (Collider2D item in ignoredHits)
		{
			if (_hits.Contains(item))
			{
				_hits.Remove(item);
			}
		}
		if (_hits.Count == 0)
		{
			return;
		}
		foreach (Collider2D hit in _hits)
		{
			if (hit.TryGetComponent<IDamageable>(out var damageable))
			{
				OnPreHit?.Invoke(hit.ClosestPoint(base.transform.position));
				DoDamage(damageable);
			}
		}
	}

	private void VFXSpawned(ManuallyInitialized manuallyInitialized)
	{
		if (manuallyInitialized.TryGetComponent<VFXObject>(out var component) && component.Loops)
		{
			component.SoftDestroy();
		}
	}

	private void ActivateSeismicArea()
	{
		if (_seismicFistAreas.Count == 0)
		{
			return;
		}
		// Falls back to the first ring when none is armed yet.
		int nextIndex = 0;
		if (_targetArea.IsValid)
		{
			_targetArea.FullArea.SetActive(false);
			_targetArea.Mask.SetActive(false);
			_targetArea.PreviewArea.transform.localScale = Vector2.zero;
			// Hides the ring that just fired and moves to the entry after it.
			nextIndex = _seismicFistAreas.IndexOf(_targetArea);
			nextIndex++;
		}
		if (_seismicFistAreas.Count > nextIndex)
		{
			_targetArea = _seismicFistAreas[nextIndex];
		}
		else if (_tickBack)
		{
			nextIndex = 0;
			// Sorts outermost first, so the outermost ring is armed again and the order runs back
			// inward. The list keeps this order until Initialize sorts it ascending again.
			_seismicFistAreas.Sort((SeismicFistArea left, SeismicFistArea right) => right.Radius.y - left.Radius.y);
			_targetArea = _seismicFistAreas[nextIndex];
		}
		// Adds the per-ring delay on top of any overshoot; a lifetime of -0.01 becomes 0.99 when
		// the delay is 1.
		_lifeTime += _initialLifeTime;
		if (_targetArea.IsValid)
		{
			if (_scaleSequence != null)
			{
				_scaleSequence.Kill();
				_scaleSequence = null;
			}
			// The outer radius sizes the damaging circle and the inner radius sizes the mask; both
			// are truncated to whole numbers.
			_targetArea.FullArea.transform.localScale = Vector3.one * (int)_targetArea.Radius.y;
			_targetArea.Mask.transform.localScale = Vector3.one * (int)_targetArea.Radius.x;
			_targetArea.PreviewArea.transform.localScale = Vector2.zero;
			_targetArea.FullArea.SetActive(true);
			_targetArea.Mask.SetActive(true);
			// The preview grows from zero to _goalScale over exactly the time left until this ring
			// fires; any earlier tween is killed first.
			_scaleSequence = DG.Tweening.DOTween.Sequence();
			_scaleSequence.Append(_targetArea.PreviewArea.transform.DOScale(_goalScale, (float)_lifeTime));
		}
	}

	public override void PrepareForUsage()
	{
		base.PrepareForUsage();
		// Keeps the centre collider off and the hand hidden until the fall.
		if (_centerCollider != null)
		{
			_centerCollider.enabled = false;
		}
		if (_handSprite != null)
		{
			_handSprite.enabled = false;
		}
	}

	public override void SoftDestroy()
	{
		base.SoftDestroy();
		if (_centerCollider != null)
		{
			_centerCollider.enabled = false;
		}
		if (_inverseScaleTransform != null)
		{
			_inverseScaleTransform.localScale = Vector3.one;
		}
		if (_targetArea.IsValid)
		{
			_targetArea.Mask.SetActive(false);
			_targetArea.FullArea.SetActive(false);
			_targetArea.FullArea.transform.localScale = Vector3.one;
			_targetArea.PreviewArea.transform.localScale = Vector2.zero;
		}
		// The default value makes IsValid false and _activationCount -1, so the next use strikes
		// the centre again.
		_targetArea = default(SeismicFistArea);
		if (_destroyRoutine != null)
		{
			StopCoroutine(_destroyRoutine);
			_destroyRoutine = null;
		}
		_tickBack = false;
		_activationCount = -1;
	}
}
