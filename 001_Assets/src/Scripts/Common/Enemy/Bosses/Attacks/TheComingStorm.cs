/*
 * Boss attack that winds up with a channel animation and a damage object, then hands over to the
 * MoveToTargetAttack base for a faster chase. WindupRoutine spawns the damage, passes it the
 * windup time through SetInactiveTime, and plays the channel intro and outro so the outro ends
 * exactly when the windup does. It then sets the speed intensity and calls base.StartAttack. The
 * overridden Move chases the target for _moveDuration, restores movement, removes the damage
 * object, signals completion and starts the cooldown. IsAvailable is false while the base, the
 * windup or the cooldown is busy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TheComingStorm : MoveToTargetAttack
{
    private const string IDLE = "Idle";
    private const string IDLE_BLINKING = "BlinkingIdle";
    private const string CHANNEL_INTRO = "ChannelIntro";
    private const string CHANNEL_OUTRO = "ChannelOutro";
    private const string USE_SHORTENED_CHANNEL = "UseShortenedChannel";
    [SerializeField]
    protected PoolableObjectReference _damageToSpawn;

    [Header("Attack Parameters")]
    [SerializeField]
    protected BeatSecondVariable _windupTime = new BeatSecondVariable(1f, true);
    /// <summary>
    /// Applied as the boss's speed intensity for the chase, and reset to 1 when the chase ends or
    /// is cancelled.
    /// </summary>
    [SerializeField]
    protected float _speedModifier = 1.2f;

    [Header("Stats")]
    [SerializeField]
    protected InitialStats _damageStats;
    [SerializeField]
    protected InitialStats _damageStatsEmpowered;

    [Header("Animation")]
    [SerializeField]
    protected EnemyAnimation _animation;

    [Header("Cooldown")]
    [SerializeField]
    protected BeatSecondVariable _cooldown = new BeatSecondVariable(5f);
    [SerializeField]
    protected BeatSecondVariable _channelOutroDuration = new BeatSecondVariable(0.5f, true);
    /// <summary>
    /// Runs on CoroutinesForNonBehaviours, while the windup runs on this component.
    /// </summary>
    protected Coroutine _cooldownRoutine;

    private Coroutine _windupRoutine;
    private ManuallyInitialized _createdDamage;
    private int _difficulty;

    /// <summary>
    /// A call during an active windup starts nothing new.
    /// </summary>
    public override void StartAttack(Transform target, int version)
    {
        if(_windupRoutine == null)
        {
            _windupRoutine = StartCoroutine(WindupRoutine(target, version));
        }
        _difficulty = version;
    }

    private IEnumerator WindupRoutine(Transform target, int version)
    {
        if (_animation != null)
        {
            _animation.PlayAnimation(CHANNEL_INTRO);
            _animation.SetAnimationBool(USE_SHORTENED_CHANNEL, true);
        }

        PooledObjects.Instance.AcquireObject(_damageToSpawn, new DamageContext(_boss.gameObject,
            transform.position, Quaternion.identity, transform,
            (version == 0 ? _damageStats : _damageStatsEmpowered), new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>())),
            OnDamageSpawned);

        // Splits the windup so the outro animation finishes when the windup does. Example: a
        // windup of 1 and an outro of 0.5 play the outro at 0.5 and start the chase at 1.
        yield return new WaitForBeatSeconds(_windupTime - _channelOutroDuration);
        if (_animation != null)
        {
            _animation.PlayAnimation(CHANNEL_OUTRO);
        }
        yield return new WaitForBeatSeconds(_channelOutroDuration);

        _boss.Movement.SpeedIntensity = _speedModifier;
        if (_animation != null)
        {
            _animation.PlayAnimation(IDLE_BLINKING);
        }
        // The windup handle is cleared only after base.StartAttack, which keeps IsAvailable false
        // up to this point.
        base.StartAttack(target, version);
        _windupRoutine = null;
    }

    private void OnDamageSpawned(ManuallyInitialized createdDamage)
    {
        _createdDamage = createdDamage;
        if(_createdDamage.TryGetComponent(out TheComingStormDamage damage))
        {
            damage.SetInactiveTime(_windupTime);
        }
    }

    /// <summary>
    /// Records the current pattern before switching to MoveToTarget so it can be restored when the
    /// chase ends.
    /// </summary>
    protected override IEnumerator Move()
    {
        _initialPattern = _boss.Movement.MovementPattern;
        _boss.Movement.ChangeMovementType(EMovementPattern.MoveToTarget);

        yield return new WaitForBeatSeconds(_moveDuration);
        if(_animation != null)
        {
            _animation.PlayAnimation(IDLE);
        }
        _boss.Movement.ChangeMovementType(_initialPattern);
        _boss.Movement.SpeedIntensity = 1f;
        if(_createdDamage != null)
        {
            _createdDamage.SoftDestroy();
            _createdDamage = null;
        }
        OnBossAttackComplete?.Invoke();
        _cooldownRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(Cooldown());
        _moveRoutine = null;
    }

    protected IEnumerator Cooldown()
    {
        if(_cooldown == 0f)
        {
            _cooldownRoutine = null;
            yield break;
        }
        yield return new WaitForBeatSeconds(_cooldown);
        _cooldownRoutine = null;
    }

    public override bool IsAvailable()
    {
        return base.IsAvailable() && _windupRoutine == null && _cooldownRoutine == null;
    }

    /// <summary>
    /// Cancels base movement first, then the windup and the cooldown; the cooldown stop is skipped
    /// when the coroutine host instance is null, but the handle is cleared either way.
    /// </summary>
    public override void ForceCancel()
    {
        base.ForceCancel();
        if (_windupRoutine != null)
        {
            if (_animation != null)
            {
                _animation.PlayAnimation(IDLE);
            }
            StopCoroutine(_windupRoutine);
            _windupRoutine = null;
        }

        if (CoroutinesForNonBehaviours.Instance != null && _cooldownRoutine != null)
        {
            CoroutinesForNonBehaviours.StopThisCoroutine(_cooldownRoutine);
        }
        _cooldownRoutine = null;

        _boss.Movement.SpeedIntensity = 1f;
        if (_createdDamage != null)
        {
            _createdDamage.SoftDestroy();
            _createdDamage = null;
        }
    }
}
