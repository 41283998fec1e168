/*
 * Pulses a URP 2D light's intensity in time with PaceController's beat, using DOTween sequences
 * advanced by hand in Update. Awake joins the tween-in and tween-out curves into one curve on
 * [0,1], then doubles it _powCurves times so it holds 2^_powCurves in/out cycles. Startup waits
 * until GameDataTouchpoint and PaceController exist and, in pre-game, for OnStartGame plus a
 * WaitForBeatSeconds delay. StartTween then eases to the first target until half a beat past the
 * next beat. After that, IntensityTween and TrySync replay the combined curve over beat-based
 * periods, realigning to the half-beat point each time. BPM changes, visibility and disabling
 * restart or stop the cycle.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class LightIntensityWithBeatTween : MonoBehaviour, ITween
{
    [SerializeField] private UnityEngine.Rendering.Universal.Light2D _lightTarget = null;

    [SerializeField] private float _onBeatIntensity = 2;
    [SerializeField] private int _beatCount = 1;
    [SerializeField] private float _intensityVariation = 0.1f;
    [SerializeField] private bool _randomSwitchTiming = true;

    [SerializeField] private AnimationCurve _tweenInCurve = new AnimationCurve();
    [SerializeField] private AnimationCurve _tweenOutCurve = new AnimationCurve();

    [SerializeField] private int _powCurves = 0;

    private Sequence _intensityTween = null;
    private float _initialIntensity = 1;
    private bool _swapIntensities = false;

    private Coroutine _startRoutine = null;

    private AnimationCurve _combinedCurve = null;

    private int _amountOfCurves = 1;

    private void Awake()
    {
        Keyframe[] tweenOutCurveKeys = _tweenOutCurve.keys;
        Keyframe[] combinedKeys = _tweenInCurve.keys;

        // Out keys are shifted by 1 to follow the in keys. Example: in keys at 0 and 1 and out
        // keys at 0 and 1 give 0, 1, 1, 2 after the union (exact duplicate keyframes collapse),
        // then 0, 0.5, 0.5, 1 after halving.
        for (int i = 0; i < tweenOutCurveKeys.Length; i++)
        {
            tweenOutCurveKeys[i].time += 1.0f;
        }

        combinedKeys = combinedKeys.Union(tweenOutCurveKeys).ToArray();
        for (int i = 0; i < combinedKeys.Length; i++)
        {
            combinedKeys[i].time *= 0.5f;
        }

        // Each pass appends a copy shifted by 1 and halves again. With _powCurves 1, one in/out
        // cycle fills [0,0.5] and a second fills [0.5,1].
        for (int i = 0; i < _powCurves; i++)
        {
            Keyframe[] copyCurve = new Keyframe[combinedKeys.Length];
            combinedKeys.CopyTo(copyCurve, 0);

            for (int ii = 0; ii < copyCurve.Length; ii++)
            {
                copyCurve[ii].time += 1.0f;
            }

            combinedKeys = combinedKeys.Union(copyCurve).ToArray();
            for (int ii = 0; ii < combinedKeys.Length; ii++)
            {
                combinedKeys[ii].time *= 0.5f;
            }
        }

        // The number of cycles in the combined curve; it scales the loop period so each cycle
        // spans _beatCount beats.
        _amountOfCurves = (int)Mathf.Pow(2.0f, _powCurves);
        _combinedCurve = new AnimationCurve(combinedKeys);
    }

    private void OnDisable()
    {
        StopTween();

        if (GameDataTouchpoint.Instance != null)
            GameDataTouchpoint.Instance.OnStartGame -= OnStartGame;

        if(_startRoutine != null)
        {
            StopCoroutine(_startRoutine);
            _startRoutine = null;
        }
    }

    private System.Collections.IEnumerator DelayedStart()
    {
        // Polls every frame until both singletons exist, then takes the same branch as OnEnable.
        yield return new WaitUntil(() => GameDataTouchpoint.Instance != null && PaceController.Instance != null);

        if (!GameDataTouchpoint.Instance.IsPreGame)
        {
            StartTween();
            PaceController.Instance.OnBPMChanged -= BpmChanged;
            PaceController.Instance.OnBPMChanged += BpmChanged;
        }
        else
        {
            GameDataTouchpoint.Instance.OnStartGame -= OnStartGame;
            GameDataTouchpoint.Instance.OnStartGame += OnStartGame;
        }

        _startRoutine = null;
    }

    private void OnEnable()
    {
        if(_lightTarget == null)
        {
            // Only this component is removed, not the GameObject.
            Destroy(this);
            return;
        }

        // When a singleton is missing, startup is deferred; the null check stops a second
        // coroutine from being queued.
        if(GameDataTouchpoint.Instance == null || PaceController.Instance == null)
        {
            if(_startRoutine == null)
            {
                _startRoutine = StartCoroutine(DelayedStart());
            }
            return;
        }

        if (!GameDataTouchpoint.Instance.IsPreGame)
        {
            StartTween();
        }
        else
        {
            GameDataTouchpoint.Instance.OnStartGame -= OnStartGame;
            GameDataTouchpoint.Instance.OnStartGame += OnStartGame;
        }

        PaceController.Instance.OnBPMChanged += BpmChanged;
    }

    private void OnStartGame()
    {
        // Unity cannot start a coroutine on an inactive object, so the start is only queued while
        // the object is active.
        if(gameObject.activeInHierarchy)
        {
            if (_startRoutine == null)
            {
                _startRoutine = StartCoroutine(StartDelayed());
            }
        }
    }

    private System.Collections.IEnumerator StartDelayed()
    {
        yield return new WaitForBeatSeconds(new BeatSecondVariable(0.5f));
        PaceController.Instance.OnBPMChanged -= BpmChanged;
        PaceController.Instance.OnBPMChanged += BpmChanged;
        StartTween();
        _startRoutine = null;
    }

    private void BpmChanged(int BPM)
    {
        // Intensity is reset to the baseline before the loop is rebuilt with the new beat timings.
        _lightTarget.intensity = _initialIntensity;
        IntensityTween();
    }

    public void StartTween()
    {
        // This guard makes repeated calls from OnEnable, OnBecameVisible and the delayed starts
        // harmless while a tween exists.
        if (_intensityTween != null || PaceController.Instance == null)
        {
            return;
        }

        if(_randomSwitchTiming)
        {
            // An integer Random.Range(0, 2) yields 0 or 1, a 50/50 phase choice. When swapped, the
            // first leg rises to the peak and the loop returns to the baseline; otherwise the
            // opposite.
            _swapIntensities = Random.Range(0, 2) == 0;
        }
        else
        {
            _swapIntensities = false;
        }


        if (_lightTarget == null)
        {
            _lightTarget = GetComponent<UnityEngine.Rendering.Universal.Light2D>();

            if (_lightTarget == null)
            {
                return;
            }
        }

        // This is the baseline that StopTween and BpmChanged restore.
        _initialIntensity = _lightTarget.intensity;

        _intensityTween = DOTween.Sequence();
        float intensity = Random.Range(0, _intensityVariation);
        // The first leg lasts until half a beat past the next beat. Example: 0.2 s to the next
        // beat at 0.5 s per beat gives 0.45 s.
        _intensityTween
            .Append(DOTween.To(() => GetIntensity(), (newValue) => SetIntensity(newValue), _swapIntensities ? GetIntensityTarget() : _initialIntensity, PaceController.Instance.TimeToNextBeatAbsolute + PaceController.Instance.TimeBetweenBeats * 0.5f).SetEase(EaseInFunction))
            .onComplete += IntensityTween
            ;

        // Manual update means only Update (and the ManualUpdate calls below) advance the sequence.
        _intensityTween.SetUpdate(UpdateType.Manual);
        // A countdown that mirrors the leg duration. Update fires onComplete itself when it runs
        // out, which keeps the loop tied to beat time.
        _remainingTime = PaceController.Instance.TimeToNextBeatAbsolute + PaceController.Instance.TimeBetweenBeats * 0.5f;
    }

    public bool IsTweening()
    {
        return _intensityTween != null;
    }

    public void StopTween()
    {
        if (_intensityTween != null && _lightTarget != null)
        {
            _lightTarget.intensity = _initialIntensity;

            _intensityTween.Kill();
            _intensityTween = null;
        }

        if (PaceController.Instance)
            PaceController.Instance.OnBPMChanged -= BpmChanged;
    }

    private float _remainingTime = 0.0f;
    private void Update()
    {
        if(_intensityTween != null)
        {
            _intensityTween.ManualUpdate(Time.deltaTime, Time.unscaledDeltaTime);
            _remainingTime -= Time.deltaTime;
            // onComplete is invoked directly on an active tween once the countdown goes negative,
            // whether or not the tween has finished.
            if(_remainingTime < 0.0f && _intensityTween != null && _intensityTween.IsActive())
            {
                _intensityTween.onComplete?.Invoke();
            }
        }
    }

    private float GetIntensityTarget()
    {
        // Example: _onBeatIntensity 2, baseline 1 and a random 0.05 give 2 + 1 * 0.05 = 2.05.
        float intensity = Random.Range(0, _intensityVariation);
        return _onBeatIntensity + (_onBeatIntensity - _initialIntensity) * intensity;
    }

    private float EaseInFunction(float time, float duration, float overshootOrAmplitude, float period)
    {
        // Returns the curve value at the elapsed fraction, which DOTween uses as eased progress
        // between the start and end values.
        return _tweenInCurve.Evaluate((float)time / (float)duration);
    }

    private float EaseCombined(float time, float duration, float overshootOrAmplitude, float period)
    {
        return _combinedCurve.Evaluate((float)time / (float)duration);
    }

    private void SetIntensity(float value)
    {
        if (_lightTarget != null)
        {
            _lightTarget.intensity = value;
        }
    }

    private float GetIntensity()
    {
        if (_lightTarget != null)
        {
            return _lightTarget.intensity;
        }
        // Returns -1 when there is no light.
        return -1;
    }

    private void IntensityTween()
    {
        _intensityTween.Kill();
        _intensityTween = null;

        _intensityTween = DOTween.Sequence();

        // The countdown carries any overshoot into the next period. Example: 0.5 s beats, 2
        // curves, _beatCount 1 and a remaining time of -0.02 give a duration of 0.98 s.
        _remainingTime += PaceController.Instance.TimeBetweenBeats * _amountOfCurves * _beatCount;

        _intensityTween.Append(DOTween.To(() => GetIntensity(), (newValue) => SetIntensity(newValue), _swapIntensities ? _initialIntensity : GetIntensityTarget(), _remainingTime)
            .SetEase(EaseCombined))
            ;

        // Jumps the new tween ahead to realign with the half-beat point. Example: 0.25 s half-beat
        // minus 0.1 s to the next beat advances it 0.15 s.
        var partialTime = PaceController.Instance.TimeBetweenBeats * 0.5f - PaceController.Instance.TimeToNextBeatAbsolute;
        _intensityTween.ManualUpdate(partialTime, partialTime);

        // Later completions go to TrySync, which restarts this same sequence instead of building a
        // new one.
        _intensityTween.onComplete += TrySync;

        _intensityTween.SetUpdate(UpdateType.Manual);
    }

    private void TrySync()
    {
        SetIntensity(_swapIntensities ? GetIntensityTarget() : _initialIntensity);
        // The restarted sequence keeps the duration it was built with; only the _remainingTime
        // countdown is extended.
        _intensityTween.Restart();
        _remainingTime += PaceController.Instance.TimeBetweenBeats * _amountOfCurves * _beatCount;
        var partialTime = PaceController.Instance.TimeBetweenBeats * 0.5f - PaceController.Instance.TimeToNextBeatAbsolute;
        _intensityTween.ManualUpdate(partialTime, partialTime);
    }

    private void OnDestroy()
    {
        if (!GameState.IsInShutdown)
        {
            StopTween();
        }

        if(_startRoutine != null)
        {
            StopCoroutine(_startRoutine);
        }
    }

    /// <summary>
    /// These Unity callbacks fire from a renderer on this GameObject. The pulse runs only while on
    /// screen and resubscribes to BPM changes without doubling.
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
