/*
 * Runs a boss attack in two phases. A call to start plays the harp windup animation and sound,
 * waits the windup time on a coroutine, then starts a continuous random attack and fires a
 * targeted volley on every beat. Update counts frame time and stops the attack once the attack
 * duration has passed. The version number passed in picks the normal or the empowered pair of
 * sub-attacks, and that choice holds until a stop or cancel sets it back to zero. _coroutine holds
 * the windup or cooldown routine, whichever is running, and IsAvailable reads it.
 */
using System.Collections;
using FMODUnity;
using FMOD.Studio;
using UnityEngine;

public class HarpVolleyAttack : BossAttack 
{
    [Header("Linked boss")]
    [SerializeField] private TheMeggy _boss;
    [Header("Random Attack")]
    [SerializeField] private EnemyAttack _randomContinuousAttack;
    [SerializeField] private EnemyAttack _randomContinuousAttackEmpowered;
    [Header("Target Attack")]
    [SerializeField] private MultiEnemyAttack _harpVolleyTargetedAttack;
    [SerializeField] private MultiEnemyAttack _harpVolleyTargetedAttackEmpowered;
    [Header("Attack Duration")]
    [SerializeField] private BeatSecondVariable _attackDuration = new(2);
    [SerializeField] private BeatSecondVariable _windupDuration = new(2);
    [SerializeField] private BeatSecondVariable _cooldown = new(2);
    [Header("Visual parameters")]
    [SerializeField] private TheMeggyAnimation _animation;
    [Header("SFX parameters")]
    [SerializeField] private EventReference _onWindupFX;
    [SerializeField] private EventReference _onAttackStartSFX;
    [SerializeField] private EventReference _onAttackStopSFX;
    
    /// <summary>
    /// Counts frame time in seconds while attacking and is reset to zero at each start, so every
    /// run measures its own duration.
    /// </summary>
    private BeatSecondVariable _elapsedDuration = new(0);
    private Transform _target;
    private Coroutine _coroutine;
    /// <summary>
    /// Only ForceCancel clears this flag; after a normal stop, Update is held off by the elapsed
    /// time having reached the duration.
    /// </summary>
    private bool _isAttacking;
    private int _difficulty;
    /// <summary>
    /// Handle to the one tracked sound instance. PostEvent stops and replaces it on every call.
    /// </summary>
    private EventInstance _eventInstance;
    
    private const string HARP_VOLLEY_START = "HarpStart";
    private const string IDLE = "Idle";

    /// <summary>
    /// Version 0 selects the normal sub-attacks; any other value selects the empowered ones.
    /// </summary>
    private const int MIN_DIFFICULTY = 0;

    public override bool IsAvailable()
    {
        return _coroutine == null;
    }

    public override void StartAttack(Transform target, int version)
    {
        _target = target;
        _difficulty = version;
        
        // Target and difficulty are written before this check, so a repeat call during windup
        // changes what the pending attack uses but does not start a second windup.
        if (_coroutine == null)
        {
            _animation.PlayAnimation(HARP_VOLLEY_START, false);
            _coroutine = CoroutinesForNonBehaviours.StartThisCoroutine(DelayedStart());
            PostEvent(_onWindupFX);
        }
    }

    private IEnumerator DelayedStart()
    {
        yield return new WaitForBeatSeconds(_windupDuration);
        
        StartAttack_Internal();
        // Cleared only after StartAttack_Internal has run, so the handle covers the whole windup.
        _coroutine = null;
    }

    private void StartAttack_Internal()
    {
        _elapsedDuration = new BeatSecondVariable(0);
        _isAttacking = true;
        // The start sound is kept as a tracked instance so the stop sound posted later fades it
        // out.
        PostEvent(_onAttackStartSFX, true);

        if (_difficulty == MIN_DIFFICULTY)
            _randomContinuousAttack.StartAttack(_target);
        else
        {
            _randomContinuousAttackEmpowered.StartAttack(_target);
        }

        // OnBeat fires one targeted volley per beat for as long as this listener is attached;
        // StopAttack and ForceCancel both remove it.
        PaceController.Instance.BeatEvent.AddListener(OnBeat);
    }

    private void OnBeat()
    {
        if (_difficulty == MIN_DIFFICULTY)
        {
            _harpVolleyTargetedAttack.TryAttack(_target, _difficulty);
        }
        else
        {
            _harpVolleyTargetedAttackEmpowered.TryAttack(_target, _difficulty);
        }
    }

    private void Update()
    {
        // Example: with a 2 second duration and 0.5 second frames, elapsed goes 0.5, 1, 1.5, 2;
        // the fourth frame calls StopAttack, and after that the outer check stays false.
        if (_isAttacking && _elapsedDuration < _attackDuration.GetSeconds())
        {
            _elapsedDuration += Time.deltaTime;

            if ((float)_elapsedDuration >= (float)_attackDuration.GetSeconds())
            {
                StopAttack();
            }

            if (_target != null)
            {
                // Mirrors the sprite when the target is to the right of the boss.
                _animation.SetMirror(_target.position.x > transform.position.x);
            }
        }
    }

    private void StopAttack()
    {
        // _difficulty still holds the version chosen at start, so the matching pair is reset;
        // HarpVolleyComplete clears it only afterwards.
        if (_difficulty == MIN_DIFFICULTY)
        {
            _harpVolleyTargetedAttack.Reset();
            _randomContinuousAttack.TryCancel();
        }
        else
        {
            _harpVolleyTargetedAttackEmpowered.Reset();
            _randomContinuousAttackEmpowered.TryCancel();
        }

        PaceController.Instance.BeatEvent.RemoveListener(OnBeat);

        _animation.PlayAnimation(IDLE, false);
        // Starts the cooldown, resets difficulty and raises completion, in that order.
        HarpVolleyComplete();
        // Posting the stop sound also stops and releases the tracked start-sound instance.
        PostEvent(_onAttackStopSFX);
    }

    private IEnumerator Cooldown()
    {
        yield return new WaitForBeatSeconds(_cooldown);
        _coroutine = null;
    }

    private void HarpVolleyComplete()
    {
        // The cooldown reuses _coroutine, so IsAvailable stays false until the cooldown ends.
        _coroutine = CoroutinesForNonBehaviours.StartThisCoroutine(Cooldown());
        _difficulty = MIN_DIFFICULTY;
        OnBossAttackComplete?.Invoke();
    }

    public override void ForceCancel()
    {
        // The checks for PaceController and CoroutinesForNonBehaviours let this run from OnDestroy
        // while those singletons are gone.
        if (PaceController.Instance)
        {
            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        }

        if (CoroutinesForNonBehaviours.Instance != null && _coroutine != null)
        {
            CoroutinesForNonBehaviours.StopThisCoroutine(_coroutine);
        }
        _coroutine = null;
            
        
        
        // Resets the pair chosen by the current difficulty before difficulty is set back to zero.
        if (_difficulty == MIN_DIFFICULTY)
        {
            _harpVolleyTargetedAttack.Reset();
            _randomContinuousAttack.ForceCancel();
        }
        else
        {
            _harpVolleyTargetedAttackEmpowered.Reset();
            _randomContinuousAttackEmpowered.ForceCancel();
        }
        
        _difficulty = MIN_DIFFICULTY;
        _target = null;
        _elapsedDuration = new BeatSecondVariable();
        _isAttacking = false;
    }

    private void PostEvent(EventReference sfxEvent, bool keepTrack = false)
    {
        // Any earlier tracked instance is faded out and released first, even when sfxEvent is
        // null, so at most one tracked instance exists.
        if (_eventInstance.isValid())
        {
            _eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _eventInstance.release();
            _eventInstance.clearHandle();
        }
        
        if (!sfxEvent.IsNull)
        {
            // A tracked instance gets its 3D position once, at start; otherwise a fire-and-forget
            // one-shot plays at the boss.
            if (keepTrack)
            {
                _eventInstance = RuntimeManager.CreateInstance(sfxEvent);
                _eventInstance.set3DAttributes(transform.position.To3DAttributes());
                _eventInstance.start();
            }
            else
            {
                RuntimeManager.PlayOneShot(sfxEvent, transform.position);
            }
        }
    }

    private void OnDestroy()
    {
        // Skips teardown during shutdown, when the singletons it touches may already be gone.
        if (GameState.IsInShutdown)
            return;
        
        if (_eventInstance.isValid())
        {
            _eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _eventInstance.release();
            _eventInstance.clearHandle();
        }
        
        ForceCancel();
    }
}
