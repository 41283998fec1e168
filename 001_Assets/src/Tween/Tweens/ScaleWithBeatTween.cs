/*
 * Pulses a transform's scale in step with the beat reported by PaceController, using DOTween
 * sequences that Update advances by hand instead of DOTween's own clock. Awake packs the in and
 * out curves, repeated 2^_powCurves times, into one curve running from 0 to 1. Enabling waits for
 * GameDataTouchpoint. Before the game starts it defers to the OnStartGame event; after that
 * StartTween runs at once. A lead-in tween lasts until half a beat past the next beat, then
 * ScaleToBeat and TrySync keep replaying the combined curve, with _remainingTime as the countdown
 * that fires each stage.
 */
using DG.Tweening;
using System.Collections;
using System.Linq;
using UnityEngine;

public class ScaleWithBeatTween : MonoBehaviour, ITween
{
    [SerializeField]
    private Transform _scaleTarget;
    [SerializeField]
    private Vector3 _onBeatScale = Vector3.one;
    [SerializeField]
    private int _beatCount = 1;

    [SerializeField]
    private AnimationCurve _inCurve = new AnimationCurve();

    [SerializeField]
    private AnimationCurve _outCurve = new AnimationCurve();

    [SerializeField]
    private int _powCurves;

    /// <summary>
    /// Current scale tween; null means not tweening. It is set to UpdateType.Manual, so only Update
    /// and the sync methods advance it.
    /// </summary>
    private DG.Tweening.Sequence _scaleSequence;

    /// <summary>
    /// Scale captured by StartScale and restored on stop and on a BPM change.
    /// </summary>
    private Vector3 _initialScale = Vector3.one;

    private Coroutine _startRoutine;

    /// <summary>
    /// Cleared by StopTween(true); while false, StartTween does nothing unless called with unblock
    /// true.
    /// </summary>
    private bool _canTween = true;
    /// <summary>
    /// Seconds until the current stage should end, counted down in Update. Leftover time, often
    /// slightly negative, carries into the next stage: at -0.02 with 1.0 s added, the next stage
    /// gets 0.98 s.
    /// </summary>
    private float _remainingTime;
    /// <summary>
    /// Equals 2^_powCurves, the number of in/out pulses packed into _combinedCurve; each pulse
    /// spans one beat times _beatCount.
    /// </summary>
    private int _amountOfCurves = 1;
    private AnimationCurve _combinedCurve;

    private void Awake()
    {
        Keyframe[] outKey = _outCurve.keys;
        Keyframe[] inKey = _inCurve.keys;

        // Shifting the out keys by 1 places them after the in curve for curves defined on 0 to 1;
        // the halving below squeezes the pair back into 0 to 1.
        for (int i = 0; i < outKey.Length; i++)
        {
            outKey[i].time += 1.0f;
        }

        // Union drops keyframes that are equal in every field, so an identical end/start key
        // appears once.
        inKey = inKey.Union(outKey).ToArray();

        for (int i = 0; i < inKey.Length; i++)
        {
            inKey[i].time *= 0.5f;
        }

        // Each pass copies the whole key set one unit later and halves all times, doubling the
        // pulses: with _powCurves 2 the in/out pair repeats 4 times between 0 and 1.
        for (int j = 0; j < _powCurves; j++)
        {
            Keyframe[] arr = new Keyframe[inKey.Length];
            inKey.CopyTo(arr, 0);
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i].time += 1.0f;
            }
            inKey = inKey.Union(arr).ToArray();
            for (int i = 0; i < inKey.Length; i++)
            {
                inKey[i].time *= 0.5f;
            }
        }

        _amountOfCurves = (int)Mathf.Pow(2, _powCurves);
        _combinedCurve = new AnimationCurve(inKey);
    }

    private void OnDisable()
    {
        // Without GameDataTouchpoint only the pending wait coroutine is stopped; otherwise a
        // running tween is stopped, or before the game starts the OnStartGame subscription is
        // removed.
        if(GameDataTouchpoint.Instance == null)
        {
            if (_startRoutine != null)
            {
                StopCoroutine(_startRoutine);
                _startRoutine = null;
            }
            return;
        }

        if (!GameDataTouchpoint.Instance.IsPreGame)
        {
            StopTween();
        }
        else
        {
            GameDataTouchpoint.Instance.OnStartGame -= OnStartGame;
        }

        if (_startRoutine != null)
        {
            StopCoroutine(_startRoutine);
            _startRoutine = null;
        }
    }

    private void OnEnable()
    {
        // A missing target removes this component instead of tweening.
        if (_scaleTarget == null)
        {
            Destroy(this);
            return;
        }

        if(GameDataTouchpoint.Instance == null)
        {
            // Starts DelayedStart unless one is already pending, though a missing PaceController
            // starts another regardless.
            if(_startRoutine == null || PaceController.Instance == null)
            {
                _startRoutine = StartCoroutine(DelayedStart());
            }

            return;
        }
        else if (!GameDataTouchpoint.Instance.IsPreGame)
        {
            StartTween();
        }
        else
        {
            // Removing before adding keeps OnStartGame from being subscribed twice across repeated
            // enables.
            GameDataTouchpoint.Instance.OnStartGame -= OnStartGame;
            GameDataTouchpoint.Instance.OnStartGame += OnStartGame;
        }
    }

    private IEnumerator DelayedStart()
    {
        yield return new WaitUntil(() => GameDataTouchpoint.Instance != null);

        GameDataTouchpoint.Instance.OnStartGame -= OnStartGame;
        GameDataTouchpoint.Instance.OnStartGame += OnStartGame;

        _startRoutine = null;
    }

    #region Tween

    /// <summary>
    /// Restores the initial scale before killing so the target does not stay mid-pulse. With block
    /// true, later StartTween calls are ignored until one passes unblock true.
    /// </summary>
    public void StopTween(bool block = false)
    {
        if (_scaleSequence != null && _scaleTarget != null)
        {
            _scaleTarget.localScale = _initialScale;
            _scaleSequence.Kill();
            _scaleSequence = null;
        }

        if (PaceController.Instance != null)
        {
            PaceController.Instance.OnBPMChanged -= BpmChanged;
        }

        if (block)
        {
            _canTween = false;
        }
    }

    public bool IsTweening()
    {
        return _scaleSequence != null;
    }

    public void StartTween(bool unblock = false)
    {
        // A blocked component resumes only when unblock is true, which also clears the block.
        if (!_canTween)
        {
            _canTween = unblock;
            if (!_canTween)
                return;
        }
        if (_scaleTarget == null)
        {
            Destroy(this);
            return;
        }

        // Builds a sequence only when none exists, so repeated calls just re-subscribe to BPM
        // changes.
        if (_scaleSequence == null)
        {
            StartScale();
        }

        if (PaceController.Instance != null)
        {
            PaceController.Instance.OnBPMChanged -= BpmChanged;
            PaceController.Instance.OnBPMChanged += BpmChanged;
        }
    }

    public void StartTween() => StartTween(false);
    public void StopTween() => StopTween(false);

    #endregion
    #region Start Tween

    private void OnStartGame()
    {
        // Unity cannot start a coroutine on an inactive object, so nothing starts while inactive.
        if (this.gameObject.activeInHierarchy)
        {
            _startRoutine = StartCoroutine(StartDelayed());
        }
    }

    private IEnumerator StartDelayed()
    {

        // StartScale returns early if StartTween already built a sequence during this wait.
        yield return new WaitForBeatSeconds(new BeatSecondVariable(0.5f));

        PaceController.Instance.OnBPMChanged -= BpmChanged;
        PaceController.Instance.OnBPMChanged += BpmChanged;
        StartScale();

        _startRoutine = null;
    }

    #endregion
    #region Pace Manager Setup

    /// <summary>
    /// Snaps back to the initial scale and rebuilds the beat tween so its length uses the new
    /// TimeBetweenBeats.
    /// </summary>
    private void BpmChanged(int BPM)
    {
        _scaleTarget.localScale = _initialScale;
        ScaleToBeat();
    }
    #endregion

    #region Start Tweens
    private void StartScale()
    {
        if (_scaleSequence != null)
            return;

        if (_scaleTarget == null)
        {
            _scaleTarget = transform;
        }

        _initialScale = _scaleTarget.localScale;

        _scaleSequence = DOTween.Sequence();
        // This is a global DOTween setting and affects every tween, not only this one.
        DOTween.useSmoothDeltaTime = false;
        // The lead-in scales to the current scale, so nothing visibly changes while it waits; with
        // 0.2 s to the next beat and 0.5 s between beats it lasts 0.2 + 0.25 = 0.45 s. Its
        // completion calls ScaleToBeat.
        _scaleSequence.Append(_scaleTarget.DOScale(_initialScale, PaceController.Instance.TimeToNextBeatAbsolute + PaceController.Instance.TimeBetweenBeats * 0.5f).SetEase(_inCurve)).onComplete += ScaleToBeat;

        _scaleSequence.SetUpdate(UpdateType.Manual);

        // The countdown starts at the same 0.45 s, so Update fires the next stage from it.
        _remainingTime = PaceController.Instance.TimeToNextBeatAbsolute + PaceController.Instance.TimeBetweenBeats * 0.5f;
    }

    private void Update()
    {
        if (_scaleSequence != null)
        {
            _scaleSequence.ManualUpdate(Time.deltaTime, Time.unscaledDeltaTime);
            _remainingTime -= Time.deltaTime;
            // Once the countdown passes zero, the stage's onComplete (ScaleToBeat or TrySync) is
            // invoked directly.
            if (_remainingTime < 0 && _scaleSequence != null && _scaleSequence.IsActive())
            {
                _scaleSequence.onComplete?.Invoke();
            }
        }
    }

    private void TrySync()
    {
        // Adds one full cycle to the countdown and replays the existing sequence, whose tween
        // keeps the length it was built with in ScaleToBeat.
        _remainingTime += PaceController.Instance.TimeBetweenBeats * _amountOfCurves * _beatCount;

        _scaleSequence.Restart();
        // c is half a beat minus the time to the next beat, e.g. 0.25 - 0.2 = 0.05 s. Advancing by
        // c aligns the curve's phase with the beat.
        var c = PaceController.Instance.TimeBetweenBeats * 0.5f - PaceController.Instance.TimeToNextBeatAbsolute;
        _scaleSequence.ManualUpdate(c, c);
    }

    private void ScaleToBeat()
    {
        _scaleSequence.Kill();
        _scaleSequence = null;
        _scaleSequence = DOTween.Sequence();

        // Example: 0.5 s between beats, _powCurves 1 and _beatCount 1 add 0.5 × 2 × 1 = 1 s, so
        // both pulses of _combinedCurve play over that second plus any leftover.
        _remainingTime += PaceController.Instance.TimeBetweenBeats * _amountOfCurves * _beatCount;
        // _combinedCurve acts as the ease, so its value sets how far from the current scale toward
        // _onBeatScale the target is at each moment.
        _scaleSequence.Append(_scaleTarget.DOScale(_onBeatScale, _remainingTime)
            .SetEase(_combinedCurve));
        var c = PaceController.Instance.TimeBetweenBeats * 0.5f - PaceController.Instance.TimeToNextBeatAbsolute;
        _scaleSequence.ManualUpdate(c, c);
        _scaleSequence.onComplete += TrySync;
        _scaleSequence.SetUpdate(UpdateType.Manual);
    }

    #endregion

    private void OnDestroy()
    {
        // Skips Kill while GameState reports shutdown; the coroutine and the OnStartGame
        // subscription are still released.
        if (_scaleSequence != null && !GameState.IsInShutdown)
        {
            _scaleSequence.Kill();
        }

        if (_startRoutine != null)
        {
            StopCoroutine(_startRoutine);
        }

        if (GameDataTouchpoint.Instance != null)
        {
            GameDataTouchpoint.Instance.OnStartGame -= OnStartGame;
        }
    }
}
