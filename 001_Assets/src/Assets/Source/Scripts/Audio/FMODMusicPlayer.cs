/*
 * Keeps one FMOD Studio music event playing across scene loads, picks its section through a global
 * labeled parameter, and turns the event's timeline callbacks into C# events for tempo changes and
 * beats. Awake sets the static Instance, which the static native callback reads because it has no
 * object reference of its own. Start resolves the switch parameter, creates and starts the event
 * and registers the callback, and OnDestroy stops and releases it. Timeline markers set
 * _shouldBpmUpdate, and the next nested beat reads it to refresh BPM and lock onto that nested
 * event's id. SwitchMusic does nothing until Start has resolved the parameter description.
 */
using System.Runtime.InteropServices;
using AOT;
using FMOD.Studio;
using FMODUnity;
using Peldedex.Logs;
using UnityEngine;

public class FMODMusicPlayer : MonoBehaviour
{
    public delegate void BPMChangeEvent(int bpm);
    public delegate void BeatEvent();

    public BPMChangeEvent OnBPMChanged;
    public BeatEvent OnBeatEvent;

    /// <summary>
    /// Static access point that BeatEventCallback depends on; it is cleared in OnDestroy only when
    /// this object set it.
    /// </summary>
    public static FMODMusicPlayer Instance { get; private set; }
    public int BPM { get; private set; }
    public bool Initialized { get; private set; }

    [SerializeField]
    private EventReference _startMusicEvent;
    [SerializeField, ParamRef]
    private string _musicSwitchParam;

    private EVENT_CALLBACK _beatCallback;
    private EventInstance _musicEventInstance;
    private PARAMETER_DESCRIPTION _musicSwitchDesc;
    /// <summary>
    /// Id of the nested timeline event whose beats are forwarded; beats from any other nested event
    /// are ignored.
    /// </summary>
    private FMOD.GUID _currentNestedEvent;
    /// <summary>
    /// Starts true so the first nested beat reads the tempo.
    /// </summary>
    private bool _shouldBpmUpdate = true;
    private float _timeLastCallback;
    private const float SECONDS_PER_MINUTE = 60;
    /// <summary>
    /// Beats closer together than this many unscaled seconds are dropped. At 120 BPM beats are 0.5
    /// s apart and all pass; above about 316 BPM (60 / 0.19) some beats would fall inside the
    /// window.
    /// </summary>
    private const float CALLBACK_COOLDOWN = 0.19f;
    private const string BPM_FLAG = "UPDATE_BPM";
    private const string PRE_INTRO_FLAG = "Pre Intro";
    private const string MUSIC_HUB = "HUB";
    private const string MUSIC_COMBAT_1 = "Combat 1";
    private const string MUSIC_COMBAT_2 = "Combat 2";
    private const string MUSIC_COMBAT_3 = "Combat 3";
    private const string MUSIC_BOSS_CONQUEST = "Boss Conquest";
    private const string MUSIC_BOSS_DEATH = "Boss Death";
    private const string MUSIC_BOSS_FAMINE = "Boss Famine";
    private const string MUSIC_BOSS_WAR = "Boss War";

    #region Unity methods

    private void Awake()
    {
        // The first instance is kept and the game object of any later one is destroyed, which
        // leaves one player for the static callback.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Log.PostWarning($"Attempted to create a second instance of {nameof(FMODMusicPlayer)}");
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        // With no start event assigned, nothing is created or registered, so no beat or BPM events
        // are raised.
        if (_startMusicEvent.IsNull)
        {
            return;
        }

        if (!string.IsNullOrEmpty(_musicSwitchParam))
        {
            // Resolved once here; SwitchMusic uses the resulting id for every later switch.
            RuntimeManager.StudioSystem.getParameterDescriptionByName(_musicSwitchParam, out _musicSwitchDesc);
        }

        // Keeping the delegate in a field keeps it reachable for as long as FMOD holds the
        // callback.
        _beatCallback = new EVENT_CALLBACK(BeatEventCallback);
        _musicEventInstance = RuntimeManager.CreateInstance(_startMusicEvent);
        // Markers drive BPM refreshes, nested beats drive OnBeatEvent, and stop, destroy and
        // virtualization are only logged.
        _musicEventInstance.setCallback(_beatCallback, EVENT_CALLBACK_TYPE.NESTED_TIMELINE_BEAT | EVENT_CALLBACK_TYPE.REAL_TO_VIRTUAL | EVENT_CALLBACK_TYPE.TIMELINE_MARKER | EVENT_CALLBACK_TYPE.STOPPED | EVENT_CALLBACK_TYPE.DESTROYED);
        _musicEventInstance.start();
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }

        if (_musicEventInstance.isValid())
        {
            _musicEventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            _musicEventInstance.release();
            _musicEventInstance.clearHandle();
        }
    }
    #endregion

    public void SwitchMusic(MusicState state)
    {
        // An unresolved description means no parameter name was set or Start returned early.
        if (_musicSwitchDesc.guid.IsNull)
        {
            return;
        }

        // Starts as an error, so a state that no case handles falls through to the error log
        // below.
        FMOD.RESULT result = FMOD.RESULT.ERR_INTERNAL;

        switch (state)
        {
            case MusicState.HUB:
                result = RuntimeManager.StudioSystem.setParameterByIDWithLabel(_musicSwitchDesc.id, MUSIC_HUB);
                break;
            case MusicState.Combat1:
                result = RuntimeManager.StudioSystem.setParameterByIDWithLabel(_musicSwitchDesc.id, MUSIC_COMBAT_1);
                break;
            case MusicState.Combat2:
                result = RuntimeManager.StudioSystem.setParameterByIDWithLabel(_musicSwitchDesc.id, MUSIC_COMBAT_2);
                break;
            case MusicState.Combat3:
                result = RuntimeManager.StudioSystem.setParameterByIDWithLabel(_musicSwitchDesc.id, MUSIC_COMBAT_3);
                break;
            case MusicState.BossConquest:
                result = RuntimeManager.StudioSystem.setParameterByIDWithLabel(_musicSwitchDesc.id, MUSIC_BOSS_CONQUEST);
                break;
            case MusicState.BossDeath:
                result = RuntimeManager.StudioSystem.setParameterByIDWithLabel(_musicSwitchDesc.id, MUSIC_BOSS_DEATH);
                break;
            case MusicState.BossFamine:
                result = RuntimeManager.StudioSystem.setParameterByIDWithLabel(_musicSwitchDesc.id, MUSIC_BOSS_FAMINE);
                break;
            case MusicState.BossWar:
                result = RuntimeManager.StudioSystem.setParameterByIDWithLabel(_musicSwitchDesc.id, MUSIC_BOSS_WAR);
                break;
            default:
                break;
        }

        if (result != FMOD.RESULT.OK)
        {
            Log.PostError($"Music switching to state {state.ToString()} did not work!");
        }
    }

    [MonoPInvokeCallback(typeof(EVENT_CALLBACK))]
    private static FMOD.RESULT BeatEventCallback(EVENT_CALLBACK_TYPE type, nint instancePtr, nint parameterPtr)
    {
        if (Instance == null)
        {
            // Fails the callback when no player exists, for example after the instance has been
            // destroyed.
            return FMOD.RESULT.ERR_INTERNAL;
        }

        switch (type)
        {
            case EVENT_CALLBACK_TYPE.TIMELINE_MARKER:
                {
                    TIMELINE_MARKER_PROPERTIES marker = (TIMELINE_MARKER_PROPERTIES)Marshal.PtrToStructure(parameterPtr, typeof(TIMELINE_MARKER_PROPERTIES));
                    string markerName = (string)marker.name;

                    // Either marker marks the tempo as stale, and the next nested beat reads it
                    // again.
                    if (markerName.Equals(BPM_FLAG, System.StringComparison.Ordinal) || markerName.Equals(PRE_INTRO_FLAG, System.StringComparison.Ordinal))
                    {
                        Instance._shouldBpmUpdate = true;
                    }
                    break;
                }
            case EVENT_CALLBACK_TYPE.NESTED_TIMELINE_BEAT:
                {
                    TIMELINE_NESTED_BEAT_PROPERTIES prop = (TIMELINE_NESTED_BEAT_PROPERTIES)Marshal.PtrToStructure(parameterPtr, typeof(TIMELINE_NESTED_BEAT_PROPERTIES));

                    // Runs on the first beat ever and on the first beat after one of the markers
                    // above.
                    if (Instance._shouldBpmUpdate || !Instance.Initialized)
                    {
                        // If the tempo is unchanged, only the tracked nested event is switched and
                        // OnBPMChanged is not raised.
                        if (Instance.BPM == Mathf.RoundToInt(prop.properties.tempo))
                        {
                            Instance._currentNestedEvent = prop.eventid;
                        }
                        else
                        {
                            Instance.BPM = Mathf.RoundToInt(prop.properties.tempo);
                            Instance.OnBPMChanged?.Invoke(Instance.BPM);
                            Instance._currentNestedEvent = prop.eventid;
                        }

                        Instance._shouldBpmUpdate = false;

                        if (!Instance.Initialized)
                        {
                            // Backdates the last beat by one beat length so the first beat passes
                            // the cooldown. At 120 BPM this is 60 / 120 = 0.5 s earlier, and 0.5 >
                            // 0.19. A zero BPM skips this to avoid dividing by zero, but
                            // Initialized is still set.
                            if (Instance.BPM != 0)
                            {
                                Instance._timeLastCallback = Time.unscaledTime - (SECONDS_PER_MINUTE / Instance.BPM);
                            }
                            Instance.Initialized = true;
                        }
                    }

                    // Only beats from the nested event locked in above are forwarded.
                    if (!Instance._currentNestedEvent.Equals(prop.eventid))
                    {
                        return FMOD.RESULT.OK;
                    }

                    if (Time.unscaledTime - Instance._timeLastCallback <= CALLBACK_COOLDOWN)
                    {
                        return FMOD.RESULT.OK;
                    }

                    // Timestamp taken before invoking, so the cooldown counts from this accepted
                    // beat.
                    Instance._timeLastCallback = Time.unscaledTime;
                    Instance.OnBeatEvent?.Invoke();
                    break;
                }
            case EVENT_CALLBACK_TYPE.DESTROYED:
            case EVENT_CALLBACK_TYPE.STOPPED:
            case EVENT_CALLBACK_TYPE.REAL_TO_VIRTUAL:
                {
                    // Logs the callback type by name for stop, destroy and virtualization
                    // callbacks.
                    string cbType = System.Enum.GetName(typeof(EVENT_CALLBACK_TYPE), type);
                    Log.PostError($"Music event being destroyed for no reason, callback type: {cbType}");
                    break;
                }
        }
        return FMOD.RESULT.OK;
    }
}
