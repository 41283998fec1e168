/*
 * Pulses a sprite's alpha in time with the music's beat, using DOTween sequences that only Update
 * advances. Awake folds the in and out curves into one curve that repeats several times.
 * StartTween runs a first leg eased by the in curve; it can be called from OnEnable, the
 * start-game event or the sprite becoming visible. When that leg completes, TransparencyTween
 * builds the repeating tween, and TrySync restarts it on each later completion. _remainingTime is
 * the shared beat clock: Update counts it down and fires completion when it runs out, and each
 * cycle adds to it from PaceController's beat length.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class TransparencyWithBeatTween : MonoBehaviour, ITween
{
	[SerializeField] private SpriteRenderer _spriteTarget;

	/// <summary>
	/// Number of times Awake doubles the combined curve; the result holds 2^_powCurves in-out
	/// cycles.
	/// </summary>
	[SerializeField] private int _powCurves;

	[SerializeField] private float _onBeatTransparency = 2f;

	[SerializeField] private int _beatCount = 1;

	[SerializeField] private float _transparencyVariation = 0.1f;
	
	[SerializeField] private bool _randomSwitchTiming = true;

	[SerializeField] private AnimationCurve _tweenInCurve = new AnimationCurve();
	
	[SerializeField] private AnimationCurve _tweenOutCurve = new AnimationCurve();

	private Sequence _transparencyTween;

	private float _initialTransparency = 1f;

	/// <summary>
	/// False: the first leg returns to the initial alpha and the combined tween aims at the beat
	/// target. True reverses the two.
	/// </summary>
	private bool _swapTransparencies;

	private Coroutine _startRoutine;

	private int _amountOfCurves = 1;

	private AnimationCurve _combinedCurve;

	/// <summary>
	/// Seconds left before Update forces completion. Leftover time, including negative time,
	/// carries into the next cycle.
	/// </summary>
	private float _remainingTime;
	
	private void Awake()
	{
		// The out curve's keys are shifted one time unit past the in curve. After the union and
		// halving, the in curve fills 0 to 0.5 and the out curve fills 0.5 to 1.
		Keyframe[] recentKeyframes = new Keyframe[_tweenOutCurve.keys.Length];
		Keyframe[] allKeyframes = new Keyframe[_tweenInCurve.keys.Length];

		for (int i = 0; i < _tweenOutCurve.keys.Length; i++)
		{
			recentKeyframes[i] = _tweenOutCurve.keys[i];
			recentKeyframes[i].time += 1;
		}
		
		_tweenInCurve.keys.CopyTo(allKeyframes, 0);
		allKeyframes = allKeyframes.Union(recentKeyframes).ToArray();
		
		//Stretch the curve down to be from 0-1 again
		for (int i = 0; i < allKeyframes.Length; i++)
		{
			allKeyframes[i].time *= 0.5f;
		}
		
		// Each pass appends a copy shifted to 1 to 2 and halves everything, doubling the repeats.
		// With _powCurves = 2 the curve holds four in-out cycles, each a quarter of the span.
		for (int j = 0; j < _powCurves; j++)
		{
			Keyframe[] tempKeys = new Keyframe[allKeyframes.Length];
			allKeyframes.CopyTo(tempKeys, 0);
			//Keyframes always from 0-1
			//Shoot out another set and stretch it from 1-2
			
			for (int i = 0; i < tempKeys.Length; i++)
			{
				tempKeys[i].time += 1;
			}
			
			allKeyframes = allKeyframes.Union(tempKeys).ToArray();
			
			//Stretch the curve down to be from 0-1 again
			for (int i = 0; i < allKeyframes.Length; i++)
			{
				allKeyframes[i].time *= 0.5f;
			}
		}
		
		_amountOfCurves = (int)Mathf.Pow(2f, _powCurves);
		
		_combinedCurve = new AnimationCurve(allKeyframes);
	}

	private void OnDisable()
	{
		StopTween();
		
		if (_startRoutine != null)
		{
			StopCoroutine(_startRoutine);
			_startRoutine = null;
		}
	}

	private IEnumerator DelayedStart()
	{
		// This path only subscribes to the start event; the tween itself begins later through
		// OnStartGame.
		yield return new WaitUntil(() => GameDataTouchpoint.Instance != null);
		GameDataTouchpoint.Instance.OnStartGame -= OnStartGame;
		GameDataTouchpoint.Instance.OnStartGame += OnStartGame;
		_startRoutine = null;
	}
	
	private void OnEnable()
	{
		if (_spriteTarget == null)
		{
			Destroy(this);
			return;
		}

		if (GameDataTouchpoint.Instance == null || PaceController.Instance == null)
		{
			if (_startRoutine == null)
				_startRoutine = StartCoroutine(DelayedStart());
			return;
		}
		
		// Mid-game the tween starts at once; in pregame it waits for the start event.
		// Unsubscribing first keeps repeated enables from adding the handler twice.
		if (!GameDataTouchpoint.Instance.IsPreGame)
			StartTween();
		else
		{
			GameDataTouchpoint.Instance.OnStartGame -= OnStartGame;
			GameDataTouchpoint.Instance.OnStartGame += OnStartGame;
		}

		PaceController.Instance.OnBPMChanged += BpmChanged;
	}
	
	private void OnStartGame()
	{
		// Ignored while inactive or while a start coroutine is already pending.
		if (!gameObject.activeInHierarchy || _startRoutine != null)
			return;
		
		_startRoutine = StartCoroutine(StartDelayed());
	}
	
	private IEnumerator StartDelayed()
	{
		yield return new WaitForBeatSeconds(new BeatSecondVariable(0.5f));
		PaceController.Instance.OnBPMChanged -= BpmChanged;
		PaceController.Instance.OnBPMChanged += BpmChanged;
		StartTween();
		_startRoutine = null;
	}
	
	private void BpmChanged(int BPM)
	{
		// Snaps alpha back to the rest value and rebuilds the combined tween for the new beat
		// length.
		var color = _spriteTarget.color;
		color.a = _initialTransparency;
		_spriteTarget.color = color;
		TransparencyTween();
	}
	

	public void StartTween()
	{
		// Returns early if a tween exists, so the several callers start only one.
		if (_transparencyTween != null || PaceController.Instance == null)
			return;

		if (_randomSwitchTiming)
			_swapTransparencies = Random.Range(0, 2) == 0;
		else
			_swapTransparencies = false;

		if (_spriteTarget == null)
		{
			_spriteTarget = GetComponent<SpriteRenderer>();
			
			if (_spriteTarget == null)
				return;
		}
		
		// This alpha becomes the rest value that StopTween and BpmChanged restore.
		_initialTransparency = _spriteTarget.color.a;
	
		_transparencyTween = DOTween.Sequence();
		float targetModifier = Random.Range(0, _transparencyVariation);
		// The first leg lasts until half a beat interval past the next beat. Its completion hands
		// over to TransparencyTween.
		_transparencyTween.Append(DOTween.To(GetTransparency, SetTransparency, _swapTransparencies ? GetTransparencyTarget() : _initialTransparency, PaceController.Instance.TimeToNextBeatAbsolute + PaceController.Instance.TimeBetweenBeats * 0.5f).SetEase(EaseInFunction)).onComplete += TransparencyTween;
		_transparencyTween.SetUpdate(UpdateType.Manual);
		
		_remainingTime = PaceController.Instance.TimeToNextBeatAbsolute + PaceController.Instance.TimeBetweenBeats * 0.5f;
	}

	public bool IsTweening()
	{
		return _transparencyTween != null;
	}

	public void StopTween()
	{
		if (_transparencyTween != null && _spriteTarget != null)
		{
			var color = _spriteTarget.color;
			color.a = _initialTransparency;
			_spriteTarget.color = color;
			_transparencyTween.Kill();
			_transparencyTween = null;
		}

		if (PaceController.Instance != null)
			PaceController.Instance.OnBPMChanged -= BpmChanged;
	}
	
	private void Update()
	{
		if (_transparencyTween == null)
			return;
		
		_transparencyTween.ManualUpdate(Time.deltaTime, Time.unscaledDeltaTime);
			
		_remainingTime -= Time.deltaTime;
			
		// The completion handler runs here even if the tween has not reached its own end, so cycle
		// boundaries follow _remainingTime.
		if (_remainingTime < 0 && _transparencyTween != null && _transparencyTween.IsActive())
		{	
			_transparencyTween.onComplete?.Invoke();
		}
	}

	private float GetTransparencyTarget()
	{
		var modifier = Random.Range(0, _transparencyVariation);
		// Example: _onBeatTransparency 2, initial alpha 1, variation 0.1 gives 2 + 1 × modifier, a
		// value from 2 to 2.1.
		return _onBeatTransparency + (_onBeatTransparency - _initialTransparency) * modifier;
	}
	
	private float EaseInFunction(float time, float duration, float overshootOrAmplitude, float period)
	{
		return _tweenInCurve.Evaluate(time / duration);
	}
	
	private float EaseCombined(float time, float duration, float overshootOrAmplitude, float period)
	{
		return _combinedCurve.Evaluate(time / duration);
	}

	private void SetTransparency(float value)
	{
		if (_spriteTarget != null)
		{
			var color = _spriteTarget.color;
			color.a = value;
			_spriteTarget.color = color;
		}
	}
	
	private float GetTransparency()
	{
		// -1 marks a missing sprite.
		return _spriteTarget == null ? -1f : _spriteTarget.color.a;
	}
	
	private void TransparencyTween()
	{
		_transparencyTween.Kill();
		_transparencyTween = null;
		_transparencyTween = DOTween.Sequence();
		
		// Adds one full cycle to the clock. With beats 0.5 s apart, _amountOfCurves 2 and
		// _beatCount 1, that is 0.5 × 2 × 1 = 1 s.
		_remainingTime += PaceController.Instance.TimeBetweenBeats * _amountOfCurves * _beatCount;
		
		_transparencyTween.Append(DOTween.To(GetTransparency, SetTransparency, _swapTransparencies ? _initialTransparency : GetTransparencyTarget(), _remainingTime).SetEase(EaseCombined));	

		// Skips the new tween ahead by half a beat interval minus the time to the next beat. With
		// beats 0.5 s apart and 0.1 s to go, it skips 0.15 s.
		var remainingHalf = PaceController.Instance.TimeBetweenBeats * 0.5f - PaceController.Instance.TimeToNextBeatAbsolute;
		
		_transparencyTween.ManualUpdate(remainingHalf, remainingHalf);
		
		// Later completions go to TrySync, which reuses this tween instead of rebuilding it.
		_transparencyTween.onComplete += TrySync;
		_transparencyTween.SetUpdate(UpdateType.Manual);
	}

	private void TrySync()
	{
		// Snaps to the combined tween's start alpha and replays it from the beginning. It then
		// adds another cycle to the clock and applies the same phase skip.
		SetTransparency(_swapTransparencies ? GetTransparencyTarget() : _initialTransparency);
		_transparencyTween.Restart(false);

		_remainingTime += PaceController.Instance.TimeBetweenBeats * _amountOfCurves * _beatCount;

		var remainingHalf = PaceController.Instance.TimeBetweenBeats * 0.5f - PaceController.Instance.TimeToNextBeatAbsolute;
		
		_transparencyTween.ManualUpdate(remainingHalf, remainingHalf);
	}

	private void OnDestroy()
	{
		if (!GameState.IsInShutdown)
			StopTween();
		
		if (_startRoutine != null)
			StopCoroutine(_startRoutine);
	}

	/// <summary>
	/// StartTween ignores the call if a tween is running. Becoming invisible stops the tween,
	/// restores the rest alpha and unsubscribes from BPM changes.
	/// </summary>
	private void OnBecameVisible()
	{
		StartTween();

		if (PaceController.Instance)
		{
			PaceController.Instance.OnBPMChanged -= BpmChanged;
			PaceController.Instance.OnBPMChanged += BpmChanged;
		}
	}

	private void OnBecameInvisible()
	{
		StopTween();
	}
}
