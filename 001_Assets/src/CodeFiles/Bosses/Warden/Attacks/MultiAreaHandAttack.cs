/*
 * Makes the boss vanish, fires a pooled area attack around the boss fight position, and brings the
 * boss back near the target once the attack has run. AttackSequence backs away from the target at
 * boosted speed, hides the linked hand, spawns the attack and waits a time scaled by the number of
 * areas. It then plays the appear animation and moves the boss to a random point on a circle
 * around the target. The spawned object is told to track the target, empowered when difficulty is
 * 1. TryCancel and ForceCancel undo the movement, hand and animation changes.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

public class MultiAreaHandAttack : EnemyCooldownAttack
{
    [SerializeField]
    private PoolableObjectReference _theSnapAttack = null;
    
    [SerializeField]
    private Hand _linkedHand = null;
    [SerializeField]
    private EnemyMovement _movement = null;
    [Header("Stats"), SerializeField]
    private InitialStats _baseVersionStats = null;
    [SerializeField]
    private InitialStats _empoweredVersionStats = null;
    [Header("Visual parameters"), SerializeField]
    private EnemyAnimation _animation = null;
    
    /// <summary>
    /// Speed intensity used while backing away; it is reset to 1 afterwards.
    /// </summary>
    [SerializeField]
    private float _vanishSpeedModifier = 3f;
    /// <summary>
    /// Radius of the circle around the target on which the boss reappears.
    /// </summary>
    [SerializeField]
    private float _reappearDistance = 30f;
    [SerializeField]
    private BeatSecondVariable _vanishDuration = new BeatSecondVariable(2f);
    [SerializeField]
    private BeatSecondVariable _postAttackDuration = new BeatSecondVariable(2f);
    [SerializeField]
    private BeatSecondVariable _appearDuration = new BeatSecondVariable(1f);
    /// <summary>
    /// Scales the post-attack wait, as traced in AttackSequence.
    /// </summary>
    [SerializeField]
    private int _amountOfAreas = 4;

    private ManuallyInitialized _createdDamage = null;
    private Transform _target = null;
    private int _difficulty = 0;
    private Coroutine _attackRoutine = null;

    /// <summary>
    /// Holds the animation's LockRotation value from before the attack, so it can be restored after
    /// the forced lock.
    /// </summary>
    private bool _shouldLockRotation = true;

    private const string VANISH_ANIMATION = "Vanish";
    private const string IDLE_ANIMATION = "Idle";
    private const string APPEAR_ANIMATION = "Appear";

    public override void StartAttack(Transform target, int difficulty = 0)
    {
        _target = target;
        _difficulty = difficulty;
        // Runs on the shared coroutine host; ??= prevents a second sequence from starting while
        // one runs.
        _attackRoutine ??= CoroutinesForNonBehaviours.StartThisCoroutine(AttackSequence());
    }
    
    private IEnumerator AttackSequence()
    {
        if (_animation != null)
        {
            // The hand changes happen only when an animation is assigned: the hand stops aiming
            // and its visual rotation is reset before the vanish.
            _linkedHand.UpdateTarget = false;
            _linkedHand.ResetVisualRotation();

            _shouldLockRotation = _animation.LockRotation;
            _animation.LockRotation = true;
            if (_target != null)
            {
                // The mirror is set when the target lies left of the boss, that is, when the x
                // difference is negative.
                _animation.SetMirror(_target.position.x - transform.position.x < 0);
            }
            _animation.PlayAnimation(VANISH_ANIMATION, false);
        }
        if (_movement != null)
        {
            // For the vanish duration the boss moves away from the target; after that it stands
            // still at normal speed.
            _movement.ChangeMovementType(EMovementPattern.MoveAwayFromTarget);
            _movement.SpeedIntensity = _vanishSpeedModifier;
        }

        yield return new WaitForBeatSeconds(_vanishDuration);

        if (_movement != null)
        {
            _movement.ChangeMovementType(EMovementPattern.StandStill);
            _movement.SpeedIntensity = 1f;
        }
        if(_animation){
            _animation.PlayAnimation(IDLE_ANIMATION, false);
        }

        _linkedHand.Hide();
        // The attack spawns at the boss fight position, not at the boss, with base stats for
        // difficulty 0 and empowered stats otherwise.
        PooledObjects.Instance.AcquireObject(_theSnapAttack, new DamageContext(
            gameObject,
            BossSpawner.Instance.BossFightPosition,
            Quaternion.identity,
            null,
            _difficulty == 0 ? _baseVersionStats : _empoweredVersionStats,
            new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>())
        ), AttackSpawned);

        var postAttackDuration = new BeatSecondVariable((_difficulty == 0 ?
            _baseVersionStats.GetBuffedStat(EWeaponStatType.Lifetime) : 
            _empoweredVersionStats.GetBuffedStat(EWeaponStatType.Lifetime)).GetAmount(), true);

        // The wait is Lifetime plus Lifetime times the area count, doubled per area on difficulty
        // 1. Lifetime 1 and 4 areas give 5, or 9 on difficulty 1.
        if (_difficulty == 1)
        {
            postAttackDuration.Duration += _amountOfAreas * postAttackDuration.Duration * 2f;
        }
        else
        {
            postAttackDuration.Duration += _amountOfAreas * postAttackDuration.Duration;
        }

        yield return new WaitForBeatSeconds(postAttackDuration);

        // A fixed extra post-attack wait follows, then the appear animation with the mirror test
        // reversed.
        yield return new WaitForSeconds((float)_postAttackDuration);
        
        if(_animation != null){
            _animation.LockRotation = true;
            if (_target != null)
            {
                _animation.SetMirror(_target.position.x - transform.position.x > 0);
            }
            _animation.PlayAnimation(APPEAR_ANIMATION, false);
        }
        
        // Waits for the appear animation before restoring the saved lock, clearing the mirror and
        // returning to idle.
        yield return new WaitForSeconds((float)_appearDuration);

        if(_animation){
            _animation.SetMirror(false);
            _animation.LockRotation = _shouldLockRotation;
            _animation.PlayAnimation(IDLE_ANIMATION, false);
        }

        // Random angle in radians around the target. An angle of 0 with radius 30 places the boss
        // 30 units to the target's right.
        float angle = Random.Range(0, 2f * Mathf.PI);
        _movement.SetPosition(new Vector2(Mathf.Cos(angle) * _reappearDistance, Mathf.Sin(angle) * _reappearDistance) + (Vector2) _target.position);

        _linkedHand.UpdateTarget = true;
        _linkedHand.Show();

        // The reference is dropped without destroying the object.
        _createdDamage = null;
        OnComplete();
        _attackRoutine = null;
    }

    private void AttackSpawned(ManuallyInitialized manuallyInitialized)
    {
        _createdDamage = manuallyInitialized;

        if (_createdDamage.TryGetComponent(out TheSnapDamage theSnapDamage))
        {
            // Both damage types receive the target and an empowered flag that is true only for
            // difficulty 1; other objects are left unconfigured.
            theSnapDamage.SetTargeting(_target, _difficulty == 1);
        }
        else if (_createdDamage.TryGetComponent(out SeismicFistDamage seismicFistDamage))
        {
            seismicFistDamage.SetTargeting(_target, _difficulty == 1);
        }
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
        // Cancelling restores movement, hand visibility and aiming, and the animation state saved
        // at start. It returns true even when idle.
        if (_attackRoutine != null)
        {
            CoroutinesForNonBehaviours.StopThisCoroutine(_attackRoutine);

            if (_createdDamage != null)
            {
                _createdDamage.SoftDestroy();
                _createdDamage = null;
            }

            if(_movement != null)
            {
                _movement.ChangeMovementType(EMovementPattern.StandStill);
                _movement.SpeedIntensity = 1f;
            }

            _linkedHand.Show();
            _linkedHand.UpdateTarget = true;
            _attackRoutine = null;

            if (_animation != null)
            {
                _animation.SetMirror(false);
                _animation.PlayAnimation(IDLE_ANIMATION, false);
                _animation.LockRotation = _shouldLockRotation;
            }
        }
        
        return true;
    }

    public override void ForceCancel()
    {
        if (CoroutinesForNonBehaviours.Instance != null && _cooldownRoutine != null)
        {
            // Stopping the cooldown makes the attack available at once.
            CoroutinesForNonBehaviours.StopThisCoroutine(_cooldownRoutine);
            _cooldownRoutine = null;
        }

        if (_attackRoutine != null)
        {
            if (CoroutinesForNonBehaviours.Instance != null)
            {
                CoroutinesForNonBehaviours.StopThisCoroutine(_attackRoutine);
            }
            
            if (_createdDamage != null)
            {
                _createdDamage.SoftDestroy();
                _createdDamage = null;
            }

            if(_movement != null)
            {
                _movement.SpeedIntensity = 1f;
            }

            if (_animation != null)
            {
                _animation.SetMirror(false);
                _animation.PlayAnimation(IDLE_ANIMATION, false);
                _animation.LockRotation = _shouldLockRotation;
            }

            _linkedHand.Show();
            _linkedHand.UpdateTarget = true;
            _attackRoutine = null;
        }

        if (_createdDamage != null)
        {
            _createdDamage.SoftDestroy();
        }

        _target = null;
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
