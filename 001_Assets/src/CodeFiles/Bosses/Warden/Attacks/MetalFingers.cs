/*
 * Aims a pooled metal-fingers damage object at a target. The object is spawned under an attack
 * parent, and the parent is turned toward the target every frame for part of the attack's
 * lifetime, then held still for the rest. After that the attack completes and its cooldown starts.
 * The linked hand stops updating its target during the held phase and is restored afterwards or on
 * any cancel. Difficulty 0 uses the base prefab and stats; any other value uses the empowered
 * ones.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

public class MetalFingers : EnemyCooldownAttack
{
    /// <summary>
    /// Share of the lifetime spent tracking the target; the remainder is spent with the aim frozen.
    /// </summary>
    [SerializeField, Range(0f, 1f)]
    private float _rotationTimingPercent = 0.75f;

    [SerializeField]
    private Hand _linkedHand = null;
    [SerializeField]
    private Transform _attackParent = null;
    [SerializeField]
    private PoolableObjectReference _metalFingersAttack = null;
    [Header("Stats"), SerializeField]
    private InitialStats _baseVersionStats = null;
    [SerializeField]
    private InitialStats _empoweredVersionStats = null;
    [SerializeField]
    private PoolableObjectReference _metalFingersEmpoweredAttack = null;
    [Header("Visual parameters"), SerializeField]
    private EnemyAnimation _animation = null;

    private ManuallyInitialized _createdDamage = null;
    private Transform _target = null;
    private Vector2 _targetPosition = new Vector2();
    private int _difficulty = 0;

    private Coroutine _attackRoutine = null;

    private const string IDLE_ANIMATION = "Idle";

    public override void StartAttack(Transform target, int difficulty = 0)
    {
        _target = target;
        _difficulty = difficulty;
        // Runs on this component through StartCoroutine, and ??= keeps a second StartAttack from
        // starting another sequence while one runs.
        _attackRoutine ??= StartCoroutine(AttackSequence());
    }

    private IEnumerator AttackSequence()
    {
        RotateAttack();
        // With no attack parent, the damage spawns at the world origin with no rotation and no
        // parent.
        PooledObjects.Instance.AcquireObject(_difficulty == 0 ? _metalFingersAttack : _metalFingersEmpoweredAttack, new DamageContext(
            gameObject,
            _attackParent != null ? (Vector2)_attackParent.position : Vector2.zero,
            _attackParent != null ? _attackParent.rotation : Quaternion.identity,
            _attackParent,
            _difficulty == 0 ? _baseVersionStats : _empoweredVersionStats,
            new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>())
        ), AttackSpawned);

        // The buffed Lifetime stat of the chosen stats sets the total aiming time, which
        // _rotationTimingPercent then splits into two phases.
        var timeToAim = new BeatSecondVariable((_difficulty == 0 ?
            _baseVersionStats.GetBuffedStat(EWeaponStatType.Lifetime) : 
            _empoweredVersionStats.GetBuffedStat(EWeaponStatType.Lifetime)).GetAmount(), true);
        // For example, with 2 seconds and 0.75, the attack tracks for 1.5 s and holds its aim for
        // the remaining 0.5 s.
        float remainingTime = (float)timeToAim.GetSeconds() * _rotationTimingPercent;
        while (remainingTime > 0)
        {
            yield return null;

            remainingTime -= Time.deltaTime;
            _targetPosition = _target.position;
            RotateAttack();
        }

        if (_linkedHand != null)
        {
            // The hand stops following the target while the aim is locked, matching the frozen
            // attack.
            _linkedHand.UpdateTarget = false;
        }

        remainingTime = (float)timeToAim.GetSeconds() * (1f - _rotationTimingPercent);
        yield return new WaitForSeconds(remainingTime);

        if (_linkedHand != null)
        {
            _linkedHand.UpdateTarget = true;
        }

        // One frame passes after the hand resumes before the idle animation plays and completion
        // is reported.
        yield return null;
        
        if(_animation){
            _animation.PlayAnimation(IDLE_ANIMATION, false);
        }

        // The reference is dropped without destroying the object, so later cancels leave it alone.
        _createdDamage = null;
        OnComplete();
        _attackRoutine = null;
    }

    private void RotateAttack()
    {
        if (_attackParent == null)
        {
            return;
        }

        // The Z angle is offset by -90 degrees so that the parent's up axis faces the target. A
        // target straight to the right gives atan2 of 0 and a rotation of -90, which turns up into
        // right.
        Vector3 dir = new Vector3(_targetPosition.x - transform.position.x, _targetPosition.y - transform.position.y);
        float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
        _attackParent.transform.rotation = Quaternion.Euler(0f, 0f, angle - 90f);
    }

    private void AttackSpawned(ManuallyInitialized manuallyInitialized)
    {
        _createdDamage = manuallyInitialized;
        // Rotating again once the object exists aligns it with the current _targetPosition.
        RotateAttack();
    }

    private void OnComplete()
    {
        _cooldownRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(Cooldown());
        OnAttackComplete?.Invoke();
    }

    protected void OnDestroy()
    {
        if (GameState.IsInShutdown) return;
        ForceCancel();
    }

    public override bool TryCancel()
    {
        // Cancelling removes the live damage, gives the hand back its targeting and returns to
        // idle.
        if (_attackRoutine != null)
        {
            StopCoroutine(_attackRoutine);

            if (_createdDamage != null)
            {
                _createdDamage.SoftDestroy();
                _createdDamage = null;
            }
            
            if (_linkedHand != null)
            {
                _linkedHand.UpdateTarget = true;
            }

            _attackRoutine = null;
            if(_animation != null){
                _animation.PlayAnimation(IDLE_ANIMATION, false);
            }
        }

        // Returns true even when nothing was running.
        return true;
    }
    
    public override void ForceCancel()
    {
        if (CoroutinesForNonBehaviours.Instance != null && _cooldownRoutine != null)
        {
            // Stopping the cooldown makes IsAvailable true at once.
            CoroutinesForNonBehaviours.StopThisCoroutine(_cooldownRoutine);
            _cooldownRoutine = null;
        }

        if (_attackRoutine != null)
        {
            StopCoroutine(_attackRoutine);

            if (_createdDamage != null)
            {
                _createdDamage.SoftDestroy();
                _createdDamage = null;
            }

            _attackRoutine = null;
        }

        if (_createdDamage != null)
        {
            _createdDamage.SoftDestroy();
        }
        
        if (_linkedHand != null)
        {
            _linkedHand.UpdateTarget = true;
        }

        _target = null;
        _targetPosition = Vector2.zero;
    }

    public override bool IsAvailable()
    {
        return _cooldownRoutine == null;
    }

    public override bool IsInstant()
    {
        return false;
    }
}
