/*
 * A projectile that, just before its lifetime ends, stops in place with zero damage, waits for the
 * next beat, and then homes back to the hero at boosted speed. Reaching the hero destroys it.
 * Initialize records the configured targeting mode so that SoftDestroy can restore it for the next
 * use.
 */
using System.Collections;
using UnityEngine;

public class RetractableProjectile : Projectile
{
    [Header("Retractable parameters")]
    [SerializeField] private float _retractingSpeedModifier = 1.5f;
    private Coroutine _waitForRetact;
    private EProjectileTargeting _initialTargetingType;
    private Transform _playerTarget;
    private DamageData _intendedDamage;

    private void Start()
    {
        // The hero transform is cached once as the return target.
        _playerTarget = Hero.Instance.transform;
    }

    public override void Initialize(InitializationContext context)
    {
        _initialTargetingType = _targetingType;
        base.Initialize(context);
    }

    public override void SoftDestroy()
    {
        if (_waitForRetact != null)
        {
            StopCoroutine(_waitForRetact);
            _waitForRetact = null;
        }
        _additionalMoveSpeed = 0f;
        _intendedDamage = new DamageData();
        _targetingType = _initialTargetingType;
        // Unsubscribing keeps reused instances from stacking handlers.
        OnTargetReached -= OnRetractTargetReached;
        _target = null;
        base.SoftDestroy();
    }

    protected override void FixedUpdate()
    {
        // Checks one frame ahead of expiry. After StopProjectile the lifetime is huge, so the
        // check does not repeat while the projectile waits or retracts.
        if (_launched && _targetingType != EProjectileTargeting.MoveToTargetMaxRotation && (float)(_lifeTime - Time.deltaTime) < 0)
        {
            StopProjectile();
        }
        base.FixedUpdate();
    }

    protected override void CalculateMoveDirection()
    {
        // While retracting, the lifetime stays above its initial value. If the hero is beyond the
        // turn limit, the lifetime resets so the base countdown destroys the projectile instead of
        // letting it fly straight forever.
        if (_lifeTime > _initialLifeTime && _targetingType == EProjectileTargeting.MoveToTargetMaxRotation)
        {
            Vector2 idealDirection = (_target.position - transform.position).normalized;
            idealDirection /= _perspectiveMovementModifier;
            idealDirection.Normalize();
            float angle = Vector2.Angle(idealDirection, _moveDirection);
            if (_maxRotationAngle < angle)
            {
                _lifeTime = _initialLifeTime;
            }
        }
        base.CalculateMoveDirection();
    }

    protected void StopProjectile()
    {
        // Keeps the projectile alive until the retract routine takes over.
        _lifeTime = new BeatSecondVariable(HIGH_BASE_VALUE);
        _targetingType = EProjectileTargeting.StayAtPosition;
        _moveDirection = Vector2.zero;
        // Damage is stashed and zeroed while the projectile waits, then restored when the retract
        // begins.
        _intendedDamage = _damageData;
        _damageData = new DamageData();
        if (_waitForRetact == null)
        {
            _waitForRetact = StartCoroutine(DelayedRetract());
        }
    }

    private IEnumerator DelayedRetract()
    {
        // Waits until the next beat before turning back.
        yield return new WaitForSeconds(PaceController.Instance.TimeToNextBeatAbsolute);
        _additionalMoveSpeed = _moveSpeed * (_retractingSpeedModifier - 1);
        _target = _playerTarget;
        _targetingType = EProjectileTargeting.MoveToTargetMaxRotation;
        _waitForRetact = null;
        _damageData = _intendedDamage;
        OnTargetReached += OnRetractTargetReached;
    }

    private void OnRetractTargetReached()
    {
        OnTargetReached -= OnRetractTargetReached;
        _manuallyInitialized.SoftDestroy();
    }
}
