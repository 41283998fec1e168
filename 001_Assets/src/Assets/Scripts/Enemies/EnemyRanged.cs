/*
 * Drives a ranged enemy through a cycle of targeting, aiming, attacking and fleeing. While the
 * enemy is Targeting, Update starts AttackSequence once the target is within _attackRange. The
 * sequence stops the enemy, waits out the windup, fires a pooled projectile with Shoot as its
 * callback, waits out the recovery, then flees and hands over to ChangeBackToMoveTowards, which
 * resumes chasing after _fleeDuration. The two coroutine handles are the state that SoftDestroy
 * and OnDeath stop, and every state change is announced through OnAttackStateChanged.
 */
using System.Collections;
using UnityEngine;

public class EnemyRanged : Enemy
{
    [Header("Attack References Parameters")]

    [SerializeField]
    private PoolableObjectReference _projectileToFire = null;
    [SerializeField]
    private InitialStats _weaponStats = null;
    [SerializeField]
    private Transform _spawnPoint = null;
    [SerializeField]
    private EnemyAnimation _enemyAnimation = null;


    [Header("Ranged Enemy Parameters")]
    [SerializeField]
    private BeatSecondVariable _fleeDuration = new BeatSecondVariable(2.0f);
    [SerializeField]
    private BeatSecondVariable _attackWindupDuration = new BeatSecondVariable(2.0f);
    [SerializeField]
    private BeatSecondVariable _attackRecoveryDuration = new BeatSecondVariable(1.0f);
    [SerializeField]
    private float _attackRange = 15.0f;

    [SerializeField]
    private string _attackHoldAnimationName = "";
    [SerializeField]
    private string _attackBoolName = "";

    /// <summary>
    /// Set from an EnemyContext in Initialize. While it is null, Update never starts an attack.
    /// </summary>
    private Transform _target = null;
    private Coroutine _resetRoutine = null;
    private Coroutine _attackRoutine = null;

    /// <summary>
    /// Gates Update, because only Targeting lets a new AttackSequence start.
    /// </summary>
    private EAttackState _attackState = EAttackState.Targeting;

    public delegate void OnAttackStateChangedEvent(EAttackState attackState);
    [HideInInspector]
    public event OnAttackStateChangedEvent OnAttackStateChanged;

    private const string IDLE_ANIMATION = "Idle";

    #region MonoBehaviours
    void Update()
    {
        if(_target != null && _attackState == EAttackState.Targeting)
        {
            // This is the plain distance in world units, compared directly with _attackRange. With
            // the default of 15, a target 14.9 units away starts an attack.
            var sqrDistance = Vector2.Distance(_target.transform.position, transform.position);

            if(sqrDistance <= _attackRange)
            {
                // StartCoroutine runs AttackSequence up to its first yield at once, so
                // _attackState is already Aiming when this returns and the next frame does not
                // start a second sequence.
                _attackRoutine = StartCoroutine(AttackSequence());
            }
        }
    }
    #endregion


    #region Amazing private methods
    private IEnumerator AttackSequence()
    {
        // The enemy stands still through the windup and the recovery. Movement only changes again
        // when fleeing begins.
        _movement.ChangeMovementType(EMovementPattern.StandStill);
        
        _attackState = EAttackState.Aiming;
        
        OnAttackStateChanged?.Invoke(EAttackState.Aiming);

        _enemyAnimation.PlayAnimation(_attackHoldAnimationName, false);
        
        yield return new WaitForBeatSeconds(_attackWindupDuration);

        _enemyAnimation.SetAnimationBool(_attackBoolName, true);
       
        // The target position is captured now, after the windup. Shoot is passed as the callback
        // that receives the acquired projectile object.
        PooledObjects.Instance.AcquireObject(_projectileToFire,
                                             new ProjectileContext(gameObject,
                                                                   _spawnPoint.position,
                                                                   Quaternion.identity,
                                                                   parent: null, linkedStats: _weaponStats, dynamicStats: null,
                                                                   target: _target,
                                                                   targetPosition: _target.position),
                                             Shoot);

        yield return new WaitForBeatSeconds(_attackRecoveryDuration);

        _enemyAnimation.SetAnimationBool(_attackBoolName, false);

        _attackRoutine = null;

        // After recovery the enemy backs away from the target. The Fleeing state keeps Update from
        // starting another attack until the reset coroutine ends.
        _movement.ChangeMovementType(EMovementPattern.MoveAwayFromTarget);
        
        _attackState = EAttackState.Fleeing;
        
        OnAttackStateChanged?.Invoke(EAttackState.Fleeing);

        _attackRoutine = null;

        // From here only the reset handle is kept, so SoftDestroy and OnDeath can still stop the
        // flee timer.
        _resetRoutine = StartCoroutine(ChangeBackToMoveTowards());
    }

    /// <summary>
    /// Launches and reports Attacking only when the acquired object carries a Projectile. Otherwise
    /// the state stays Aiming until the recovery ends.
    /// </summary>
    private void Shoot(ManuallyInitialized manuallyInitialized)
    {
        if(manuallyInitialized.TryGetComponent(out Projectile projectile))
        {
            projectile.Launch();

        _attackState = EAttackState.Attacking;
        
        OnAttackStateChanged?.Invoke(EAttackState.Attacking);
        }
    }

    #endregion

    #region Override methods
    /// <summary>
    /// Clears the attack bool and returns the state to Targeting only if an attack was in progress.
    /// Movement is set to Invalid either way.
    /// </summary>
    public override void SoftDestroy()
    {
        base.SoftDestroy();

        _target = null;

        if(_attackRoutine != null)
        {
            StopCoroutine(_attackRoutine);
            _enemyAnimation.SetAnimationBool(_attackBoolName, false);

            _attackState = EAttackState.Targeting;

            _attackRoutine = null;
        }
        if(_resetRoutine != null)
        {
            StopCoroutine(_resetRoutine);
            _resetRoutine = null;
        }

        _movement.ChangeMovementType(EMovementPattern.Invalid);
    }

    /// <summary>
    /// Stops the coroutines before the base death handling runs. An interrupted attack leaves the
    /// state Invalid and the animation back on Idle.
    /// </summary>
    protected override void OnDeath(GameObject lastOrigin)
    {
        if(_attackRoutine != null)
        {
            StopCoroutine(_attackRoutine);

            _enemyAnimation.SetAnimationBool(_attackBoolName, false);

            _attackState = EAttackState.Invalid;
            _attackRoutine = null;

            _enemyAnimation.PlayAnimation(IDLE_ANIMATION, false);
        }
        if(_resetRoutine != null)
        {
            StopCoroutine(_resetRoutine);
            _resetRoutine = null;
        }

        base.OnDeath(lastOrigin);
    }

    /// <summary>
    /// Ends the flee phase after _fleeDuration. Chasing resumes, and Targeting lets Update consider
    /// a new attack.
    /// </summary>
    private IEnumerator ChangeBackToMoveTowards()
    {
        yield return new WaitForBeatSeconds(_fleeDuration);
        
        _movement.ChangeMovementType(EMovementPattern.MoveToTarget);
        
        _attackState = EAttackState.Targeting;
        
        OnAttackStateChanged?.Invoke(EAttackState.Targeting);

        _resetRoutine = null;
    }

    /// <summary>
    /// Resets the animation, movement and state after the base initialization, so a pooled enemy
    /// starts each use chasing in Targeting. A context that is not an EnemyContext leaves _target
    /// as it was.
    /// </summary>
    public override void Initialize(InitializationContext context)
    {
        base.Initialize(context);

        if(context is EnemyContext ctx)
        {
            _target = ctx.Target;
        }

        _enemyAnimation.SetAnimationBool(_attackBoolName, false);

        _movement.ChangeMovementType(EMovementPattern.MoveToTarget);

        _attackState = EAttackState.Targeting;

        OnAttackStateChanged?.Invoke(EAttackState.Targeting);
    }

    #endregion
}
