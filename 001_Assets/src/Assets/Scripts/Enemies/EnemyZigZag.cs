/*
 * Moves an enemy toward its target in timed zig-zag bursts, then charges straight in once the
 * target is within _engageRange. In the default mode, FixedUpdate counts down each burst and, when
 * it runs out, stops the enemy and starts WaitRoutine. After the cooldown, PostWait flips the
 * zig-zag and starts the next burst; with _moveOnBeat set, OnBeat starts the next burst instead. A
 * charge sets Attacking and subscribes OnAttack to the AuraEnemy, and OnAttack returns the enemy
 * to Targeting and to the wait cycle.
 */
using System.Collections;
using UnityEngine;

public class EnemyZigZag : Enemy
{
    [Header("ZigZag Enemy Parameters")]

    [SerializeField]
    private float _engageRange = 5.0f;
    [SerializeField]
    private bool _moveOnBeat = false;
    [SerializeField]
    private BeatSecondVariable _moveDuration = new BeatSecondVariable(0.8f);
    [SerializeField]
    private BeatSecondVariable _moveCooldown = new BeatSecondVariable(0.2f);

    [SerializeField]
    private AuraEnemy _attack = null;
    [SerializeField]
    private EnemyAnimation _animation = null;

    private Transform _target = null;
    private EAttackState _attackState = EAttackState.Invalid;

    /// <summary>
    /// Seconds left in the current burst. It is set to -1 so that FixedUpdate has nothing to count
    /// down.
    /// </summary>
    private float _remainingMoveTime = 0.0f;

    private Coroutine _waitRoutine = null;

    private const string ZIGZAG_PARAMATER = "IsZigZaging";
    private const string MOVING_PARAMATER = "IsMoving";

    public delegate void OnAttackStateChangedEvent(EAttackState attackState);
    [HideInInspector]
    public event OnAttackStateChangedEvent OnAttackStateChanged;

    protected override void OnDestroy()
    {
        base.OnDestroy();
        
        _attack.OnEnemyAttack -= OnAttack;

        if(_moveOnBeat && PaceController.Instance)
        {
            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        }
    }

    void FixedUpdate()
    {
        // The countdown pauses while a wait runs. With a 0.02 s fixed step and 0.8 from
        // GetSeconds, the burst ends at about the 40th step.
        if(_waitRoutine == null && _remainingMoveTime > 0)
        {
            _remainingMoveTime -= Time.fixedDeltaTime;
        
            if(_remainingMoveTime <= 0 && _remainingMoveTime <= 0 && _attackState == EAttackState.Targeting)
            {
                _movement.ChangeMovementType(EMovementPattern.StandStill);

                _waitRoutine = StartCoroutine(WaitRoutine());
            }
        }

        if(_target != null && _attackState == EAttackState.Targeting)
        {
            // This is the plain distance, compared directly with _engageRange.
            var sqrDistance = Vector2.Distance(_target.transform.position, transform.position);
        
            if(sqrDistance <= _engageRange)
            {
                // Within range, the zig-zag gives way to a straight run at the target.
                _animation.SetAnimationBool(ZIGZAG_PARAMATER, false);
                _animation.SetAnimationBool(MOVING_PARAMATER, true);

                _movement.ChangeMovementType(EMovementPattern.MoveToTarget);
                _attackState = EAttackState.Attacking;

                OnAttackStateChanged?.Invoke(_attackState);
                
                // Removing before adding keeps OnAttack subscribed at most once, even if this
                // branch runs again.
                _attack.OnEnemyAttack -= OnAttack;
                _attack.OnEnemyAttack += OnAttack;
            }
        }
    }

    /// <summary>
    /// Called by the AuraEnemy after a charge. It restarts the wait cycle unless a wait is already
    /// running, and it unsubscribes itself so that only one attack is handled per charge.
    /// </summary>
    private void OnAttack()
    {
        _attackState = EAttackState.Targeting;

        OnAttackStateChanged?.Invoke(_attackState);

        if(_waitRoutine == null)
        {
            _movement.ChangeMovementType(EMovementPattern.StandStill);

            // The value -1 keeps the FixedUpdate countdown from starting a second wait for this
            // same stop.
            _remainingMoveTime = -1;
            _waitRoutine = StartCoroutine(WaitRoutine());
        }
        
        _attack.OnEnemyAttack -= OnAttack;
    }

    private IEnumerator WaitRoutine()
    {
        _animation.SetAnimationBool(MOVING_PARAMATER, false);
        
        yield return new WaitForBeatSeconds(_moveCooldown);

        // Cleared before PostWait so that FixedUpdate and OnBeat see that no wait is running.
        _waitRoutine = null;

        PostWait();
    }


    /// <summary>
    /// In beat mode this only flips the zig-zag, and the next burst waits for OnBeat.
    /// </summary>
    private void PostWait()
    {
        _movement.ToggleZigZag();

        if(_attackState == EAttackState.Targeting && !_moveOnBeat)
        {
            _movement.ChangeMovementType(EMovementPattern.ZigZagToTarget);

            _animation.SetAnimationBool(MOVING_PARAMATER, true);

            _remainingMoveTime = (float)_moveDuration.GetSeconds();
        }
    }

    /// <summary>
    /// Ignored during a wait or a charge, so a beat never cuts a cooldown short or interrupts a
    /// charge.
    /// </summary>
    private void OnBeat()
    {
        if(_attackState == EAttackState.Targeting && _waitRoutine == null)
        {
            _movement.ChangeMovementType(EMovementPattern.ZigZagToTarget);
            _animation.SetAnimationBool(MOVING_PARAMATER, true);
            _remainingMoveTime = (float)_moveDuration.GetSeconds();
        }
    }

    /// <summary>
    /// Stops the wait, removes the beat listeners only if a PaceController instance still exists,
    /// and sets the countdown to -1 so that FixedUpdate stays idle.
    /// </summary>
    protected override void OnDeath(GameObject lastOrigin)
    {
       _target = null;

       if(_waitRoutine != null)
       {
            StopCoroutine(_waitRoutine);
            _waitRoutine = null;
        }

        if(PaceController.Instance != null)
        {
            if(_moveOnBeat)
            {
                PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
            }

            PaceController.Instance.BeatEvent.RemoveListener(_movement.ToggleZigZag);
        }

        _attack.OnEnemyAttack -= OnAttack;

        _remainingMoveTime = -1;
        
       base.OnDeath(lastOrigin);
    }

    #region Override methods
    /// <summary>
    /// Mirrors OnDeath's cleanup for pooling and also sets movement to Invalid.
    /// </summary>
    public override void SoftDestroy()
    {
        base.SoftDestroy();
        
        _target = null;

       if(_waitRoutine != null)
       {
            StopCoroutine(_waitRoutine);
            _waitRoutine = null;
        }

        if(_moveOnBeat)
        {
            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        }

        PaceController.Instance.BeatEvent.RemoveListener(_movement.ToggleZigZag);
        
        _attack.OnEnemyAttack -= OnAttack;

        _remainingMoveTime = -1;

        _movement.ChangeMovementType(EMovementPattern.Invalid);   
    }

    /// <summary>
    /// Subscribes OnBeat only in beat mode, matching the removals in OnDeath, SoftDestroy and
    /// OnDestroy. Then it starts zig-zagging toward the target in Targeting.
    /// </summary>
    public override void Initialize(InitializationContext context)
    {
        base.Initialize(context);

        if(context is EnemyContext ctx)
        {
            _target = ctx.Target;
        }

        if(_moveOnBeat)
        {
            PaceController.Instance.BeatEvent.AddListener(OnBeat);
        }
        
        _animation.SetAnimationBool(ZIGZAG_PARAMATER, true);
        _animation.SetAnimationBool(MOVING_PARAMATER, true);

        _movement.ChangeMovementType(EMovementPattern.ZigZagToTarget);

        _attackState = EAttackState.Targeting;

        OnAttackStateChanged?.Invoke(_attackState);
    }

    #endregion
}
