/*
 * Keeps a beat clock for the game, driven by BPM and beat callbacks from FMODMusicPlayer, or by a
 * BPM from game data when no music player exists. Update advances two clocks: an unscaled one that
 * keeps running while paused, and a scaled one that stops on pause and in the HUB. Each clock
 * raises its UnityEvent once per beat interval. BeatEventCallback pulls the local beats back onto
 * the music's beats when they drift. Pausing sets timeScale to 0 and can start an FMOD snapshot,
 * while ResumeGame waits for the next unscaled beat before resuming.
 */
using FMODUnity;
using Peldedex.Logs;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class PaceController : MonoBehaviour
{
    public static PaceController Instance { get; private set; }

    public delegate void OnParameterlessEvent();
    public OnParameterlessEvent OnPause;
    public OnParameterlessEvent OnResume;

    public delegate void OnBPMChangedEvent(int BPM);
    public OnBPMChangedEvent OnBPMChanged;

    public bool IsPaused => _isPaused;
    /// <summary>
    /// Fraction of a beat interval treated as acceptable drift; BPMChangeCallback turns it into
    /// _desyncBottomBar.
    /// </summary>
    private const float ALLOWED_DESYNC = 0.03f;
    private const float SECONDS_PER_MINUTE = 60;
    [HideInInspector] public UnityEvent BeatEvent;
    [HideInInspector] public UnityEvent BeatEventUnscaled;
    [HideInInspector] public PlayerSkills HeroAttack;


    [SerializeField] private EventReference _pausedSnapshot;
    private FMOD.Studio.EventInstance _pausedSnapshotInstance;

    [SerializeField] private bool _isPaused = false;

    public float TimeBetweenBeats { 
        get 
        {
            return _timeBetweenBeats;
        } 
        private set 
        {
            if (TimeBetweenBeats != value)
                _timeBetweenBeats = value;
        }
    }
    public int BPM { 
        get 
        {
            return _bpm;
        } 
        private set 
        {
            // A BPM of 0 leaves TimeBetweenBeats unchanged but is still stored and broadcast. For
            // example, 120 BPM gives 60 / 120 = 0.5 s between beats.
            if (BPM != value)
            {
                if (value != 0)
                    TimeBetweenBeats = SECONDS_PER_MINUTE / value;
                _bpm = value;
                OnBPMChanged?.Invoke(value);
            }
        }
    }

    public float TimeSinceLastBeat => TimeSinceStart - LastBeatTime;
    public float TimeSinceLastUnscaledBeat => TimeSinceStartUnscaled - LastBeatTimeUnscaled;

    public float TimeToNextBeat => TimeBetweenBeats - TimeSinceLastBeat;
    public float TimeToNextUnscaledBeat => TimeBetweenBeats - TimeSinceLastUnscaledBeat;
    public float TimeToNextBeatAbsolute
    {
        get
        {
            float toNextBeat = TimeToNextBeat;
            // Wraps a negative value forward by a single interval only, so it stays in range only
            // while the clock lags by less than one extra beat.
            if (toNextBeat < 0) { toNextBeat += TimeBetweenBeats; }

            return toNextBeat;
        }
    }
    public float TimeToNextUnscaledBeatAbsolute
    {
        get
        {
            float toNextBeat = TimeToNextUnscaledBeat;
            if (toNextBeat < 0) { toNextBeat += TimeBetweenBeats; }

            return toNextBeat;
        }
    }

    public bool Initialized { get; private set; } = false;
    public float LastBeatTime { get; private set; }
    public float LastBeatTimeUnscaled { get; private set; }
    public float TimeSinceStart { get; private set; }
    public float TimeSinceStartUnscaled { get; private set; }

    private float _desyncBottomBar;
    private float _desyncTopBar;

    private Coroutine _resumeRoutine;
    private Coroutine _rampRoutine;

    private float _timeBetweenBeats;
    private int _bpm;

    private void Awake()
    {
        if (Instance == null) 
            Instance = this; 
        else {
            // Destroys only this component, not its GameObject.
            Destroy(this);
            Log.PostWarning("Multiple PaceControllers were active at the same time destroying the latter.");
        }
    }

    private void OnDestroy()
    {
        if (Instance == this) { Instance = null; }

        if (FMODMusicPlayer.Instance != null)
        {
            FMODMusicPlayer.Instance.OnBeatEvent -= BeatEventCallback;
            FMODMusicPlayer.Instance.OnBPMChanged -= BPMChangeCallback;
        }

        if (_pausedSnapshotInstance.isValid())
        {
            _pausedSnapshotInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            _pausedSnapshotInstance.release();
            _pausedSnapshotInstance.clearHandle();
        }

        // Restores normal time if this object dies while paused, so time is not left frozen
        // afterwards.
        if (Time.timeScale == 0)
            Time.timeScale = 1;
    }

    private void Start()
    {
        if (BeatEvent == null) { BeatEvent = new UnityEvent(); }
        if (BeatEventUnscaled == null) { BeatEventUnscaled = new UnityEvent(); }

        // HeroAttack is assigned from outside; Initialize waits until that has happened.
        if (HeroAttack == null)
        {
            StartCoroutine(DelayedInitialize());
            return;
        }
        Initialize();
    }

    public static float ConvertBeatsToSeconds(float beatAmount)
    {
        return Instance.TimeBetweenBeats * beatAmount;
    }
    public static float ConvertSecondsToBeat(float secondAmount)
    {
        if (secondAmount == 0) { return 0; }
        return secondAmount / Instance.TimeBetweenBeats;
    }

    public void ChangeGameTime(float diffInSeconds)
    {
        // Moves LastBeatTime in whole intervals so it stays within one interval of the new time,
        // without firing BeatEvent for skipped beats. With a 0.5 s interval, LastBeatTime 10 and
        // the time moved to 11.5, the loop stops at 11.0, and the next Update fires at 11.5.
        TimeSinceStart += diffInSeconds;
        if (diffInSeconds > 0)
        {
            while (LastBeatTime + TimeBetweenBeats < TimeSinceStart) { LastBeatTime += TimeBetweenBeats; }
        }
        else
        {
            while (LastBeatTime - TimeBetweenBeats > TimeSinceStart) { LastBeatTime -= TimeBetweenBeats;}
        }
    }

    private void BPMChangeCallback(int bpm)
    {
        if (!Initialized)
        {
            // The first BPM report resets the scaled beat origin to 0.
            LastBeatTime = 0;
            Initialized = true;
        }
        BPM = bpm;
        // At 120 BPM (0.5 s) the window is 0.015 s to 0.485 s; drift outside it is left alone.
        _desyncBottomBar = ALLOWED_DESYNC * TimeBetweenBeats;
        _desyncTopBar =  0.97f * TimeBetweenBeats;
    }

    private void BeatEventCallback()
    {
        #region Unscaled
        float unscaledSinceLastBeat = TimeSinceStartUnscaled - LastBeatTimeUnscaled;

        if (unscaledSinceLastBeat > _desyncBottomBar && unscaledSinceLastBeat < _desyncTopBar)
        {
            // Past the halfway point, the music beat arrived before the local one. Backdating by
            // one interval makes the next Update fire it at once. For example, with a 0.5 s
            // interval and 0.4 s elapsed, LastBeatTime becomes now - 0.5.
            if (unscaledSinceLastBeat > 0.5f * TimeBetweenBeats)
            {
                LastBeatTimeUnscaled = TimeSinceStartUnscaled - TimeBetweenBeats;
            }
            else
            {
                // Before the halfway point, the local beat already fired slightly early, so only
                // the anchor moves and no extra beat is raised.
                LastBeatTimeUnscaled = TimeSinceStartUnscaled;
            }
        }
        #endregion

        // The scaled clock is frozen while paused, so it is not resynced.
        if (IsPaused) { return; }

        #region Scaled
        float sinceLastBeat = TimeSinceLastBeat; ;

        if (sinceLastBeat > _desyncBottomBar && sinceLastBeat < _desyncTopBar)
        {
            if (sinceLastBeat > 0.5f * TimeBetweenBeats)
            {
                LastBeatTime = TimeSinceStart - TimeBetweenBeats;
            }
            else
            {
                LastBeatTime = TimeSinceStart;
            }
        }
        #endregion
    }

    private void Initialize()
    {
        if (FMODMusicPlayer.Instance != null)
        {            
            FMODMusicPlayer.Instance.OnBeatEvent += BeatEventCallback;
            FMODMusicPlayer.Instance.OnBPMChanged += BPMChangeCallback;
            // The player may have reported its BPM before this subscription, so the current value
            // is applied directly.
            if (FMODMusicPlayer.Instance.Initialized)
                BPMChangeCallback(FMODMusicPlayer.Instance.BPM);
        }
        else
        {
            // Fallback without music, which also subscribes to no beat callbacks; the desync
            // window stays unset because only BeatEventCallback reads it.
            TimeBetweenBeats = SECONDS_PER_MINUTE / GameDataTouchpoint.Instance.GameData.BPM;
            LastBeatTime = 0;
            Initialized = true;
        }

        if (!_pausedSnapshot.IsNull) { _pausedSnapshotInstance = RuntimeManager.CreateInstance(_pausedSnapshot); }


        if (SceneLoader.SceneType == ESceneType.HUB || SceneLoader.SceneType == ESceneType.Tutorial)
        {
            return;
        }
        // Counts a run only outside the HUB and Tutorial scenes.
        StatisticsHelper.AddInt("RunCount");
    }

    private IEnumerator DelayedInitialize()
    {
        yield return new WaitUntil(() => HeroAttack != null);
        Initialize();
    }

    private void Update()
    {
        // Neither clock advances before initialization or during the pre-game phase.
        if (!Initialized || GameDataTouchpoint.Instance == null || GameDataTouchpoint.Instance.IsPreGame) { return; }

        #region Unscaled
        TimeSinceStartUnscaled += Time.unscaledDeltaTime;

        // At most one beat fires per frame; if a frame spans several intervals, the rest catch up
        // on the following frames.
        if (TimeSinceStartUnscaled >= LastBeatTimeUnscaled + TimeBetweenBeats)
        {
            BeatEventUnscaled.Invoke();
            LastBeatTimeUnscaled += TimeBetweenBeats;
        }
        #endregion

        // The unscaled clock has already run, so beats used by ResumeGame keep coming while
        // paused.
        if (_isPaused) { return; }

        if (SceneLoader.SceneType == ESceneType.HUB) { return; }

        #region Scaled
        TimeSinceStart += Time.deltaTime;

        if (TimeSinceStart >= LastBeatTime + TimeBetweenBeats)
        {
            BeatEvent.Invoke();
            LastBeatTime += TimeBetweenBeats;
        }
        #endregion
    }

    public void PauseGame(bool applyPausedAudioState = true)
    {
        Pause_Internal(applyPausedAudioState);
    }
    public void DoPauseRamp(float duration = 1)
    {
        // Further calls are ignored while a ramp is running.
        if (_rampRoutine != null) { return; }

        _rampRoutine = StartCoroutine(PauseRamp(duration));
    }
    private IEnumerator PauseRamp(float duration)
    {
        float remaining = duration;
        while (remaining > 0)
        {
            remaining -= Time.unscaledDeltaTime;
            // timeScale falls linearly in real time. For example, with duration 1, after 0.25 real
            // seconds it is 0.75. The ramp ends in a full pause.
            Time.timeScale = Mathf.Clamp01(remaining / duration);
            yield return null;
        }

        PauseGame();
        _rampRoutine = null;
    }
    private void Pause_Internal(bool applyPausedAudioState)
    {
        // Setting _isPaused also stops the scaled clock in Update and its resync in
        // BeatEventCallback.
        Time.timeScale = 0;

        if (_pausedSnapshotInstance.isValid() && applyPausedAudioState)
        {
            _pausedSnapshotInstance.start();
        }

        _isPaused = true;
        OnPause?.Invoke();
    }

    private void ResumeGame_Internal()
    {
        Time.timeScale = 1;

        if (_pausedSnapshotInstance.isValid())
        {
            _pausedSnapshotInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
        _isPaused = false;
        OnResume?.Invoke();
    }

    /// <summary>Resumes the game on the next fitting beat</summary>
    public void ResumeGame()
    {
        // prevent spamming
        BeatEventUnscaled.RemoveListener(ResumeDelayed);
        // ResumeDelayed runs on the next unscaled beat.
        BeatEventUnscaled.AddListener(ResumeDelayed);
    }

    /// <summary>Resumes the game instantly without any delay</summary>
    public void ResumeInstantly()
    {
        // Also cancels any delayed resume still waiting.
        ResumeGame_Internal();
        if (_resumeRoutine != null) 
        { 
            StopCoroutine(_resumeRoutine);
            _resumeRoutine = null;
        }
    }

    /// <summary>Starts the delayed ResumeOnTiming</summary>
    private void ResumeDelayed()
    {
        // Unsubscribes itself so each ResumeGame request triggers once; the null check stops a
        // second timing coroutine from starting.
        BeatEventUnscaled.RemoveListener(ResumeDelayed);
        if (_resumeRoutine == null)
        { 
            _resumeRoutine = StartCoroutine(ResumeOnTiming()); 
        }
    }

    /// <summary>Resumes the game on the next fitting beat</summary>
    private IEnumerator ResumeOnTiming()
    {
        // Waits in real time for the amount the frozen scaled clock had passed its last beat, then
        // resumes.
        yield return new WaitForSecondsRealtime(TimeSinceStart - LastBeatTime);
        ResumeGame_Internal();
        _resumeRoutine = null;
    }
}
