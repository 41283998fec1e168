/*
 * Drives a two-imp tackle in which an imp flies out of view, a pooled tackle attack is fired at
 * the target's position on the beat, and the imp crashes back down onto that spot. An instance
 * started while its buddy is not tackling leads: it forces the buddy into the ImpTackle state and
 * acts on even counts of its own beat counter. An instance started while its buddy is already
 * tackling follows and acts on odd counts. Both read the static tackle count set by the leader.
 * Each stops by unsubscribing from the beat event and starting its cooldown.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;

public class ImpTackle : EnemyCooldownAttack
{
    [Header("Imps"), SerializeField]
    private Imp _imp = null;
    [SerializeField]
    private Imp _buddy = null;
    [Header("Attack parameters"), SerializeField]
    private int _amountTackles = 2;
    [SerializeField]
    private PoolableObjectReference _impTackleAttack = null;
    [Header("Stats"), SerializeField]
    private InitialStats _impTackleStats = null;
    [SerializeField]
    private InitialStats _impTackleStatsEmpowered = null;
    [Header("Visual parameters"), SerializeField]
    private EnemyAnimation _animation = null;
    [SerializeField]
    private Sprite _flyUpSprite = null;
    [SerializeField]
    private Sprite _crashdownSprite = null;
    [Header("SFX parameters"), SerializeField]
    private EventReference _onFlyUpSFX = default;
    [SerializeField]
    private EventReference _onFlyDownSFX = default;
    [SerializeField]
    private EventReference _onImpactSFX = default;
    
    [SerializeField]
    private BeatSecondVariable _windupDuration = new BeatSecondVariable(2f);
    [Header("FlyUp"), SerializeField]
    private Vector2 _flyUpOffset = Vector2.zero;
    [SerializeField]
    private BeatSecondVariable _preFlyUpDuration = new BeatSecondVariable(0.2f);
    [Header("Crashdown"), SerializeField]
    private Vector2 _crashdownOffset = Vector2.zero;
    [SerializeField]
    private BeatSecondVariable _preCrashdownDuration = new BeatSecondVariable(0.2f);

    /// <summary>
    /// Shared by every ImpTackle instance: the leader writes the total tackle count and its buddy
    /// reads it. Setting it to 0 in ForceCancel therefore also ends the other imp on its next
    /// matching beat, since any counter is at least 0.
    /// </summary>
    private static int _requestedAmountOfTackles = 0;

    /// <summary>
    /// Each handle is null while its routine is not running. The leader branch of StartAttack
    /// relies on this with ??= so that a repeated call does not start duplicate routines.
    /// </summary>
    private Coroutine _windupRoutine = null;
    private Coroutine _summonRoutine = null;
    private Coroutine _recoveryRoutine = null;
    private Transform _target = null;
    private Vector2 _targetPosition = Vector2.zero;
    /// <summary>
    /// Beats counted since this instance subscribed to the beat event; reset to 0 on completion and
    /// on cancel.
    /// </summary>
    private int _elapsedBeats = 0;
    /// <summary>
    /// True for the leader, which acts when _elapsedBeats is even; false for the follower, which
    /// acts on odd counts.
    /// </summary>
    private bool _isEven = false;
    /// <summary>
    /// True while the imp is hidden after a windup; OnBeat starts a new windup only when it is
    /// false.
    /// </summary>
    private bool _airborn = false;
    private int _difficulty = 0;
    private ManuallyInitialized _impTackleDamage = null;


    private const string IMP_TACKLE_UP = "ImpTackleUp";
    private const string IMP_TACKLE_RECOVERY = "ImpTackleRecovery";


    public override void StartAttack(Transform target, int difficulty = 0)
    {
        _target = target;
        _difficulty = difficulty;
        // The buddy is not yet tackling, so this imp leads. It forces the buddy in and winds up,
        // and SummonBuddy later subscribes it to beats.
        if (_buddy.ImpState != EImpState.ImpTackle)
        {
            _summonRoutine ??= CoroutinesForNonBehaviours.StartThisCoroutine(SummonBuddy());
            _windupRoutine ??= CoroutinesForNonBehaviours.StartThisCoroutine(Windup(false));
            _requestedAmountOfTackles = _amountTackles;
            _isEven = true;
        }
        else
        {
            // The buddy is already tackling, so this imp follows and subscribes itself to beats
            // when its windup ends.
            _windupRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(Windup(true));
            _isEven = false;
        }
    }

    private void OnComplete()
    {
        // Unsubscribing first means no later beat can fire another tackle after completion.
        PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        _cooldownRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(Cooldown());
        OnAttackComplete?.Invoke();
        _elapsedBeats = 0;
    }

    private IEnumerator Windup(bool startAttack)
    {
        if(_animation){
            _animation.PlayAnimation(IMP_TACKLE_UP, false);
        }
        if (!_onFlyUpSFX.IsNull)
        {
            RuntimeManager.PlayOneShotAttached(_onFlyUpSFX, gameObject);
        }

        // The imp stays in place for the windup duration before the fly-up motion starts.
        yield return new WaitForBeatSeconds(_windupDuration);

        // Animation is paused while the fixed fly-up sprite is shown, and switched back on once
        // the imp is hidden.
        _animation.SetAnimations(false);
        _animation.SpriteRenderer.sprite = _flyUpSprite;

        Vector2 initialPosition = transform.position,
                elevatedPosition = (Vector2) transform.position + _crashdownOffset;
        
        float remainingTime = (float) _preFlyUpDuration.GetSeconds();
        if(_preFlyUpDuration.GetSeconds())
        {
            while (remainingTime > 0)
            {
                yield return null;

                remainingTime -= Time.deltaTime;
                // t runs from 1 down to 0, so the imp moves from its start toward the raised
                // point. With 0.2 s total and 0.1 s left, t is 0.5 and the imp is halfway.
                // Vector2.Lerp clamps t once remainingTime goes negative.
                _imp.transform.position = Vector2.Lerp(elevatedPosition, initialPosition, remainingTime / (float)_preFlyUpDuration.GetSeconds());
            }
        }

        _animation.SetAnimations(true);
        // The imp stays hidden until CrashdownWithRecovery shows it again.
        _imp.gameObject.SetActive(false);
        _airborn = true;
        _windupRoutine = null;

        // Only the follower subscribes to beats here; the leader subscribes from SummonBuddy.
        if (startAttack)
            StartAttack_Internal();
    }

    private IEnumerator SummonBuddy()
    {
        // Waits for the buddy to report ImpTackle and then one more windup duration, so the leader
        // subscribes no earlier than its own windup wait ends.
        _buddy.ForceAttack(EImpState.ImpTackle);
        yield return new WaitUntil(() => _buddy.ImpState == EImpState.ImpTackle);
        yield return new WaitForBeatSeconds(_windupDuration);

        _summonRoutine = null;
        StartAttack_Internal();
    }

    private void StartAttack_Internal()
    {
        PaceController.Instance.BeatEvent.AddListener(OnBeat);
    }

    private void OnBeat()
    {
        // Only beats matching this imp's parity act. With _amountTackles 2, the leader tackles on
        // its count 0 and completes on count 2, and the follower tackles on count 1 and completes
        // on count 3, so the pair lands two tackles.
        if (_isEven == (_elapsedBeats % 2 == 0))
        {
            if (_elapsedBeats >= _requestedAmountOfTackles)
            {
                OnComplete();
                return;
            }

            if (!_airborn)
            {
                // An imp that has already crashed down winds up again on its tackle beat; this
                // windup runs alongside the shot spawned below.
                _windupRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(Windup(false));
            }

            // The position is captured once per tackle, so the crashdown lands on this snapshot
            // even if the target moves.
            _targetPosition = _target.position;
            // Difficulty 0 uses the base tackle stats and any other value uses the empowered
            // stats; Shoot receives the pooled object when it is ready.
            PooledObjects.Instance.AcquireObject(_impTackleAttack, new ProjectileContext(
                base.gameObject,
                _targetPosition,
                Quaternion.identity,
                null,
                _difficulty == 0 ? _impTackleStats : _impTackleStatsEmpowered,
                new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>()), 
                _target,
                _target.position), Shoot);
        }
        // The counter advances on every beat, matching or not, which is what makes the two imps
        // alternate.
        _elapsedBeats++;
    }

    private void Shoot(ManuallyInitialized manuallyInitialized)
    {
        // Only objects carrying a Projectile are launched, but every spawned object is kept so
        // that ForceCancel can remove it.
        if (manuallyInitialized.TryGetComponent(out Projectile projectile))
        {
            projectile.Launch();
        }

        _impTackleDamage = manuallyInitialized;
        _recoveryRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(CrashdownWithRecovery());
    }

    private IEnumerator CrashdownWithRecovery()
    {
        // Starts the descent early by the pre-crashdown time so the imp lands near the next beat.
        // For example, 0.5 s to the beat and a 0.2 s lead give a 0.3 s wait.
        yield return new WaitForSeconds(PaceController.Instance.TimeToNextBeatAbsolute - (float)_preCrashdownDuration.GetSeconds());
        _animation.SetAnimations(false);
        _animation.SpriteRenderer.sprite = _crashdownSprite;

        // The imp reappears offset from the stored target spot and slides down onto it, with t
        // falling from 1 to 0 as in the windup.
        Vector2 elevatedPosition = _imp.transform.position = _targetPosition + _crashdownOffset;
        _imp.gameObject.SetActive(true);
        _airborn = false;

        float remainingTime = (float) _preCrashdownDuration.GetSeconds();

        if (!_onFlyDownSFX.IsNull)
        {
            RuntimeManager.PlayOneShotAttached(_onFlyDownSFX, gameObject);
        }

        if(_preCrashdownDuration.GetSeconds())
        {
            while(remainingTime > 0)
            {
                yield return null;

                remainingTime -= Time.deltaTime;
                _imp.transform.position = Vector2.Lerp(_targetPosition, elevatedPosition, remainingTime / (float) _preCrashdownDuration.GetSeconds());
            }
        }

        // After the slide, a further pre-crashdown duration passes before the impact sound and the
        // recovery animation.
        yield return new WaitForBeatSeconds(_preCrashdownDuration.GetSeconds());
        
        if (!_onImpactSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(_onImpactSFX, transform.position);
        }

        if(_animation){
            _animation.PlayAnimation(IMP_TACKLE_RECOVERY, false);
            _animation.SetAnimations(true);
        }
        
        // The final snap puts the imp exactly on the target spot, whatever the frame timing of the
        // slide.
        _imp.transform.position = _targetPosition;

        _recoveryRoutine = null;
        // After this the stored damage is no longer soft-destroyed by ForceCancel.
        _impTackleDamage = null;
    }

    protected void OnDestroy()
    {
        // No cancel work runs while the game is shutting down.
        if (GameState.IsInShutdown) return;
        ForceCancel();
    }

    public override bool TryCancel()
    {
        // This attack cannot be stopped through TryCancel; only ForceCancel ends it early.
        return false;
    }

    public override void ForceCancel()
    {
        // Each singleton is null-checked before use, since ForceCancel is also reached from
        // OnDestroy.
        if (PaceController.Instance != null)
        {
            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        }

        if (CoroutinesForNonBehaviours.Instance != null && _summonRoutine != null)
        {
            CoroutinesForNonBehaviours.StopThisCoroutine(_summonRoutine);
        }

        if (CoroutinesForNonBehaviours.Instance != null && _cooldownRoutine != null)
        {
            CoroutinesForNonBehaviours.StopThisCoroutine(_cooldownRoutine);
        }

        if (CoroutinesForNonBehaviours.Instance != null && _windupRoutine != null)
        {
            CoroutinesForNonBehaviours.StopThisCoroutine(_windupRoutine);
        }

        if (CoroutinesForNonBehaviours.Instance != null && _recoveryRoutine != null)
        {
            CoroutinesForNonBehaviours.StopThisCoroutine(_recoveryRoutine);
        }

        if (_impTackleDamage != null)
        {
            _impTackleDamage.SoftDestroy();
        }

        // All state returns to its initial values, so a later StartAttack begins again as a fresh
        // leader or follower.
        _requestedAmountOfTackles = 0;
        _target = null;
        _targetPosition = Vector2.zero;
        _elapsedBeats = 0;
        _isEven = false;
        _airborn = false;
        _summonRoutine = null;
        _cooldownRoutine = null;
        _windupRoutine = null;
        _recoveryRoutine = null;
        _impTackleDamage = null;
    }

    public override bool IsAvailable()
    {
        // Available only while no cooldown handle is held; ForceCancel clears the handle, so the
        // attack becomes available at once.
        return _cooldownRoutine == null;
    }

    public override bool IsInstant()
    {
        return false;
    }
}
