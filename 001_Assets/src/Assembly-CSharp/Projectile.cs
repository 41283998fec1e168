/*
 * Moves a damaging object each physics step under one of several targeting modes, and damages
 * enemies it touches while counting down its pierces. EarlyInitialize sets area and scale.
 * Initialize reads damage, knockback, speed and pierce from the context stats and works out a
 * first direction. Launch recomputes that direction and turns on movement, so FixedUpdate only
 * counts lifetime down until Launch has run. Running out of lifetime, shrinking to no area,
 * reaching the target and using up all pierces each end in _manuallyInitialized.SoftDestroy.
 * SoftDestroy then resets the per-use state so the instance can be reused.
 */
using UnityEngine;

public class Projectile : Damage
{
    #region Delegates

    /// <summary>
    /// Raised when a followed target comes within reach distance or becomes inactive, or when a
    /// projectile aimed at a position starts moving away from that position.
    /// </summary>
    public delegate void OnTargetReachedEvent();

    #endregion

    #region Events and Delegates

    public OnTargetReachedEvent OnTargetReached;

    #endregion

    #region Serialized Fields

    /// <summary>
    /// When false, hits still set knockback direction and use up pierces, but TakeDamage is not
    /// called.
    /// </summary>
    [SerializeField] protected bool _shouldDamage = true;
    /// <summary>
    /// Also makes Initialize clamp a negative pierce total to 0, so at least one hit always
    /// destroys the projectile.
    /// </summary>
    [SerializeField] protected bool _destroyOnMaxPiercePassed = true;
    [SerializeField] protected EProjectileTargeting _targetingType;
    [SerializeField] protected bool _faceMoveDirection = true;
    [SerializeField] protected bool _destroyOnTargetReached;
    [SerializeField] protected bool _ignoreLifeTime;
    [SerializeField] protected bool _ignoreKnockback;
    [SerializeField] protected bool _ignoreArea;
    [SerializeField] protected bool _applyAreaToZ;
    /// <summary>
    /// Reach distance is DISTANCE_EPSYLON times this value, so 1 gives 0.1 units and 3 gives 0.3
    /// units. At 0 neither reach check in FixedUpdate can pass.
    /// </summary>
    [SerializeField, Range(0f, 10f), Tooltip("Modifies the target reached check distance")] protected float _targetReachedLeniencyModifier = 1f;
    /// <summary>
    /// In the two directional modes this is the number of degrees per second the direction turns.
    /// In RotateAroundPlayer it is the total number of degrees swept over the initial lifetime.
    /// </summary>
    [SerializeField, Tooltip("Only used when targeting is MoveInTargetDirection or MoveInTargetDirectionSin")] protected float _rotationEuler;
    /// <summary>
    /// Radius of the circle around the parent in RotateAroundPlayer.
    /// </summary>
    [SerializeField] protected float _offset = 1f;
    [SerializeField, Tooltip("Only used when targeting is move to target max rotation")] protected float _sinAmplitude = 1f;
    /// <summary>
    /// Multiplied by the elapsed lifetime inside the sine. Initialize overwrites it when
    /// _sinBeatForPeriod is set.
    /// </summary>
    [SerializeField] protected float _sinPeriod = 1f;
    /// <summary>
    /// Added to _additionalMoveSpeed once per second. A negative value can slow the projectile to
    /// zero and then reverse it.
    /// </summary>
    [SerializeField] protected float _acceleration;
    [SerializeField, Tooltip("Only used when targeting is move to target max rotation")] protected float _rotationSpeed = 1f;
    [SerializeField, Tooltip("Only used when targeting is move to target max rotation")] protected float _maxRotationAngle = 90f;
    /// <summary>
    /// Added to _area once per second. If the area reaches zero or below, the projectile is
    /// destroyed.
    /// </summary>
    [SerializeField] protected float _areaGrowthAcceleration;
    [SerializeField] protected bool _sinBeatForPeriod;

    #endregion

    #region Public Fields

    /// <summary>
    /// Multiplies the summed speed. PrepareForUsage and SoftDestroy set it back to 1.
    /// </summary>
    public float MoveSpeedModifier { get; set; } = 1f;

    #endregion

    #region Protected Fields

    protected float _moveSpeed;
    protected float _additionalMoveSpeed;
    protected Vector2 _moveDirection = Vector2.zero;
    protected Vector2 _moveDirectionRotated = Vector2.zero;
    /// <summary>
    /// Lifetime captured at Initialize. The sine offset uses it to work out elapsed time, and the
    /// orbit uses it to work out angular speed.
    /// </summary>
    protected BeatSecondVariable _initialLifeTime;
    protected float _area = 1f;
    protected int _totalPierceCount;
    /// <summary>
    /// Counts down once per enemy hit. Destruction happens when it reaches -1, so a total of 0
    /// allows one hit and a total of 2 allows three.
    /// </summary>
    protected int _remainingPierceCount;
    protected Rigidbody2D _rigidbody2D;
    protected Transform _source;
    protected Transform _target;
    /// <summary>
    /// Taken from the camera. Directions are divided by it and then normalized, while movement is
    /// multiplied by it.
    /// </summary>
    protected Vector2 _perspectiveMovementModifier = Vector2.one;
    protected bool _launched;
    protected bool _attachedToHero;
    protected Vector2 _givenTargetPosition = Vector2.zero;
    protected float _angle;
    /// <summary>
    /// Set when the hero's last horizontal input was zero or to the right.
    /// </summary>
    protected bool _clockwise;
    /// <summary>
    /// Starts very high so that the first step can never count as having passed the given position.
    /// </summary>
    protected float _lastDistance = HIGH_BASE_VALUE;

    /// <summary>
    /// Serves both as an effectively endless lifetime and as the starting value for the last
    /// distance.
    /// </summary>
    protected const float HIGH_BASE_VALUE = 1000000f;

    protected const float MAX_ACCELERATION_ROTATION = 0.1f;
    protected const float DISTANCE_EPSYLON = 0.1f;
    protected const float FULL_CIRCLE = 360f;

    #endregion

    #region Properties

    public Vector2 MoveDirection => _moveDirection;
    public Transform Target => _target;

    /// <summary>
    /// Projectiles in these two modes destroy themselves in Initialize when no target is given.
    /// </summary>
    protected bool RequiresTarget => _targetingType == EProjectileTargeting.MoveToTarget || _targetingType == EProjectileTargeting.MoveToTargetMaxRotation;

    /// <summary>
    /// For example, base 5, additional 1 and modifier 2 give (5 + 1) * 2 = 12.
    /// </summary>
    protected float MoveSpeed => (_moveSpeed + _additionalMoveSpeed) * MoveSpeedModifier;

    #endregion


    /// <summary>
    /// Runs the base reset first, then clears movement, targeting and lifetime so a reused instance
    /// starts unlaunched and still.
    /// </summary>
    public override void SoftDestroy()
    {
        base.SoftDestroy();

        _launched = false;
        _moveDirection = Vector2.zero;
        _moveDirectionRotated = Vector2.zero;
        _remainingPierceCount = 0;
        _moveSpeed = 0f;
        _additionalMoveSpeed = 0f;
        _target = null;
        _area = 1f;
        _lifeTime = new BeatSecondVariable();
        _initialLifeTime = new BeatSecondVariable();
        _lastDistance = HIGH_BASE_VALUE;
        _clockwise = false;
        MoveSpeedModifier = 1f;
    }

    /// <summary>
    /// FixedUpdate skips all movement when no Rigidbody2D is found.
    /// </summary>
    protected virtual void Awake()
    {
        if (_rigidbody2D == null)
        {
            _rigidbody2D = GetComponent<Rigidbody2D>();
        }
    }

    public override void PrepareForUsage()
    {
        base.PrepareForUsage();

        MoveSpeedModifier = 1f;
    }

    public override void EarlyInitialize(InitializationContext context)
    {
        base.EarlyInitialize(context);

        // Area is the buffed linked stat plus the dynamic stat. With another kind of context,
        // _area keeps its current value, which is 1 after SoftDestroy.
        if (context is ProjectileContext projectileContext && !_ignoreArea)
        {
            _area = (projectileContext.LinkedStats.GetBuffedStat(EWeaponStatType.Area) + projectileContext.DynamicStats.GetStat(EWeaponStatType.Area)).GetAmount();
        }

        if (!_ignoreArea)
        {
            // Scale is twice the area, so an area of 1.5 gives a scale of 3. Z is scaled only when
            // _applyAreaToZ is set.
            transform.localScale = new Vector3(_area * 2f, _area * 2f, _applyAreaToZ ? (_area * 2f) : 1f);
        }
    }

    public override void Initialize(InitializationContext context)
    {
        base.Initialize(context);

        if (context is ProjectileContext projectileContext)
        {
            _damageData.PhysicalDamage = (projectileContext.LinkedStats.GetBuffedStat(EWeaponStatType.Damage) + projectileContext.DynamicStats.GetStat(EWeaponStatType.Damage)).GetAmount();
            _damageData.KnockbackForce = (projectileContext.LinkedStats.GetBuffedStat(EWeaponStatType.Knockback) + projectileContext.DynamicStats.GetStat(EWeaponStatType.Knockback)).GetAmount();
            _moveSpeed = (projectileContext.LinkedStats.GetBuffedStat(EWeaponStatType.ProjectileSpeed) + projectileContext.DynamicStats.GetStat(EWeaponStatType.ProjectileSpeed)).GetAmount();
            // Pierce is floored, so 2.7 gives 2 pierces.
            _totalPierceCount = Mathf.FloorToInt((projectileContext.LinkedStats.GetBuffedStat(EWeaponStatType.ProjectilePierce) + projectileContext.DynamicStats.GetStat(EWeaponStatType.ProjectilePierce)).GetAmount());
            _perspectiveMovementModifier = MainCamera.Instance.MovementModifier;

            if (projectileContext.SourceObject != null)
            {
                _source = projectileContext.SourceObject.transform;
            }
            if (_destroyOnMaxPiercePassed && _totalPierceCount < 0)
            {
                _totalPierceCount = 0;
            }
            if (_ignoreLifeTime)
            {
                // A projectile that ignores lifetime gets HIGH_BASE_VALUE seconds, which in
                // practice never runs out.
                _initialLifeTime = new BeatSecondVariable(HIGH_BASE_VALUE);
            }
            else
            {
                _initialLifeTime = _lifeTime;
            }

            if (_targetingType != EProjectileTargeting.Invalid)
            {
                _target = projectileContext.Target;
                _givenTargetPosition = projectileContext.TargetPosition;
                // The direction is computed now so that facing is already set before Launch, which
                // computes it again.
                CalculateMoveDirection();
            }
            _attachedToHero = projectileContext.Parent != null;
            if (_attachedToHero)
            {
                // Starting orbit angle is the direction from the parent to the projectile's spawn
                // position.
                Vector2 directionFromOrigin = (Vector2)transform.position - (Vector2)transform.parent.position;
                _angle = Mathf.Atan2(directionFromOrigin.y, directionFromOrigin.x) * Mathf.Rad2Deg;

                if (projectileContext.Parent.gameObject.TryGetComponent(out Hero hero))
                {
                    if (hero.HeroMovement.LastViableMoveInput.x >= 0)
                    {
                        _clockwise = true;
                    }
                }
            }
        }
        // With any other kind of context, the previous total pierce and initial lifetime are
        // reused.
        _remainingPierceCount = _totalPierceCount;
        _lifeTime = _initialLifeTime;

        if (_targetingType == EProjectileTargeting.MoveInTargetDirectionSin && PaceController.Instance.TimeBetweenBeats != 0 && _sinBeatForPeriod)
        {
            // Makes the sine take two beats for a full cycle. For example, 0.5 s between beats
            // gives π / 0.5 ≈ 6.28 rad/s, which is one cycle per second.
            _sinPeriod = Mathf.PI / PaceController.Instance.TimeBetweenBeats;
        }
        if (RequiresTarget && _target == null)
        {
            // Destroys the projectile immediately when a targeting mode that requires a target has
            // none.
            _manuallyInitialized.SoftDestroy();
        }
    }

    /// <summary>
    /// Must follow Initialize. Until this runs, FixedUpdate only ages the projectile.
    /// </summary>
    public virtual void Launch()
    {
        CalculateMoveDirection();

        _launched = true;
    }

    /// <summary>
    /// Example of the perspective step: a modifier of (1, 0.5) turns the raw direction (0.707,
    /// 0.707) into (0.707, 1.414), which normalizes to (0.447, 0.894). Movement then multiplies it
    /// back to (0.447, 0.447), so on screen the projectile still heads diagonally.
    /// </summary>
    protected virtual void CalculateMoveDirection()
    {
        switch (_targetingType)
        {
            case EProjectileTargeting.MoveToTarget:
                if (_target == null)
                {
                    return;
                }
                _moveDirection = (_target.position - transform.position).normalized;
                _moveDirection /= _perspectiveMovementModifier;
                _moveDirection.Normalize();
                break;
            case EProjectileTargeting.MoveInTargetDirection:
                _moveDirection = (_givenTargetPosition - (Vector2)transform.position).normalized;
                _moveDirection /= _perspectiveMovementModifier;
                _moveDirection.Normalize();
                break;
            case EProjectileTargeting.MoveInTargetDirectionSin:
                _moveDirection = (_givenTargetPosition - (Vector2)transform.position).normalized;
                _moveDirection /= _perspectiveMovementModifier;
                _moveDirection.Normalize();
                // Vector2.Perpendicular turns the direction 90° counterclockwise. The sine offset
                // pushes along this axis.
                _moveDirectionRotated = Vector2.Perpendicular(_moveDirection);
                break;
            case EProjectileTargeting.MoveToTargetMaxRotation:
                if (_target == null)
                {
                    return;
                }
                // The first call, with a zero direction, points straight at the target. Later
                // calls turn gradually.
                if (_moveDirection != Vector2.zero)
                {
                    Vector2 idealDirection = (_target.position - transform.position).normalized;
                    idealDirection /= _perspectiveMovementModifier;
                    idealDirection.Normalize();
                    // The signed angle runs from the ideal direction to the current one, so the
                    // negated sign rotates the current direction back toward the ideal.
                    float angle = Vector2.SignedAngle(idealDirection, _moveDirection);
                    float sign = -Mathf.Sign(angle);
                    angle = Mathf.Abs(angle);
                    // When the target lies beyond _maxRotationAngle, the direction is left
                    // unchanged and the projectile flies straight.
                    if (_maxRotationAngle >= angle)
                    {
                        if (angle > 90f)
                        {
                            //when over 90 deg angle, only rotate so it starts targeting again
                            _moveDirection = Vector2.Lerp(_moveDirection, Quaternion.Euler(0, 0, sign * angle * 0.5f) * _moveDirection, Mathf.Clamp01((_rotationSpeed * Time.fixedDeltaTime) / angle));
                            _moveDirection.Normalize();
                        }
                        else
                        {
                            // The lerp factor is rotationSpeed times the step time, divided by the
                            // angle. For example, 180 × 0.02 / 60 = 0.06 of the way per step,
                            // clamped to at most 1.
                            _moveDirection = Vector2.Lerp(_moveDirection, idealDirection, Mathf.Clamp01((_rotationSpeed * Time.fixedDeltaTime) / angle));
                            _moveDirection.Normalize();
                        }
                    }
                }
                else
                {
                    _moveDirection = (_target.position - transform.position).normalized;
                    _moveDirection /= _perspectiveMovementModifier;
                    _moveDirection.Normalize();
                }
                break;
            case EProjectileTargeting.StayAtPosition:
            case EProjectileTargeting.RotateAroundPlayer:
                _moveDirection = Vector2.zero;
                break;
            case EProjectileTargeting.Invalid:
            default:
                break;
        }

        if (_faceMoveDirection)
        {
            // The sprite's up axis faces the on-screen direction, because the modifier is
            // multiplied back in.
            transform.rotation = Quaternion.LookRotation(Vector3.forward, _moveDirection * _perspectiveMovementModifier);
        }
    }

    /// <summary>
    /// Overriding without calling the base keeps the base per-frame logic from running. All updates
    /// happen in FixedUpdate.
    /// </summary>
    protected override void Update()
    {
        // not used
    }

    protected virtual void FixedUpdate()
    {
        // Lifetime counts down before the launch check, so an unlaunched projectile still expires.
        _lifeTime -= Time.fixedDeltaTime;
        if ((float)_lifeTime < 0)
        {
            OnLifetimeEnded?.Invoke();
            _manuallyInitialized.SoftDestroy();
            return;
        }

        if (!_launched)
        {
            return;
        }

        if (_rigidbody2D == null)
        {
            return;
        }

        // Example: acceleration -2 with base speed 3 reaches zero speed after 1.5 s, and after
        // that MoveSpeed turns negative.
        _additionalMoveSpeed += Time.fixedDeltaTime * _acceleration;

        if (_acceleration < 0f && Mathf.Abs(_additionalMoveSpeed) > Mathf.Abs(_moveSpeed) && _faceMoveDirection)
        {
            // Once deceleration has outweighed base speed, the sprite is turned to face the
            // reversed travel.
            transform.rotation = Quaternion.LookRotation(Vector3.forward, Mathf.Sign(MoveSpeed) * _moveDirection * _perspectiveMovementModifier);
        }

        if (_areaGrowthAcceleration != 0)
        {
            _area += Time.fixedDeltaTime * _areaGrowthAcceleration;

            if (_area <= 0f)
            {
                _manuallyInitialized.SoftDestroy();
                return;
            }
            transform.localScale = new Vector3(_area * 2f, _area * 2f, _applyAreaToZ ? (_area * 2f) : 1f);
        }

        if (_rotationEuler != 0f)
        {
            //this is not how you rotate it
            //its to keep the projectile rotated in the general direction they start
            if (_targetingType == EProjectileTargeting.MoveInTargetDirection || _targetingType == EProjectileTargeting.MoveInTargetDirectionSin)
            {
                // Turns the direction by _rotationEuler × step degrees, for example 90 × 0.02 =
                // 1.8° each step.
                _moveDirection = Quaternion.Euler(0, 0, _rotationEuler * Time.fixedDeltaTime) * _moveDirection;

                if (_faceMoveDirection)
                {
                    transform.rotation = Quaternion.LookRotation(Vector3.forward, _moveDirection * _perspectiveMovementModifier);
                }
            }
        }

        // Stationary, orbiting and hero-attached projectiles enter this block even when their
        // speed is zero.
        if (MoveSpeed != 0f || _targetingType == EProjectileTargeting.StayAtPosition || _targetingType == EProjectileTargeting.RotateAroundPlayer || _attachedToHero)
        {
            float distance = 0f;
            if (_targetingType == EProjectileTargeting.MoveToTarget || _targetingType == EProjectileTargeting.MoveToTargetMaxRotation)
            {
                if (_target != null)
                {
                    // Followed targets are re-aimed every step, before the distance is measured.
                    CalculateMoveDirection();
                    distance = Vector2.Distance(_target.position, transform.position);
                    if (distance < DISTANCE_EPSYLON * _targetReachedLeniencyModifier && _targetReachedLeniencyModifier != 0)
                    {
                        // Snaps onto the target before raising the event.
                        _rigidbody2D.MovePosition(_target.position);
                        OnTargetReached?.Invoke();
                        if (_destroyOnTargetReached)
                        {
                            _manuallyInitialized.SoftDestroy();
                            return;
                        }
                    }
                    //try to prevent too much delay in deafult gameplay when it goes too slow due to loosing target
                    else if (!_target.gameObject.activeSelf)
                    {
                        OnTargetReached?.Invoke();
                        if (_destroyOnTargetReached)
                        {
                            _manuallyInitialized.SoftDestroy();
                            return;
                        }
                    }
                }
            }
            //do nothing when to move direction
            if (_moveDirection == Vector2.zero && (_targetingType != EProjectileTargeting.StayAtPosition && _targetingType != EProjectileTargeting.RotateAroundPlayer))
            {
                return;
            }

            Vector2 moveDelta = MoveSpeed * Time.fixedDeltaTime * _moveDirection * _perspectiveMovementModifier;
            Vector2 rotationModifier = transform.position;

            if (_attachedToHero && _targetingType == EProjectileTargeting.RotateAroundPlayer)
            {
                // Example: 360° over a 2 s initial lifetime gives 180°/s, so one full circle per
                // lifetime.
                float angularSpeed = _rotationEuler / _initialLifeTime;
                if (_clockwise)
                {
                    _angle -= angularSpeed * Time.deltaTime;
                }
                else
                {
                    _angle += angularSpeed * Time.deltaTime;
                }


                // Only the upward direction wraps. Clockwise orbits let the angle go below zero,
                // which Quaternion.Euler accepts.
                if (_angle > FULL_CIRCLE)
                {
                    _angle -= FULL_CIRCLE; //cap the angle at 360 to keep nice clean number
                }

                // Point on a circle of radius _offset at _angle around the parent.
                Vector2 offsetIntoRotation = Quaternion.Euler(0, 0, _angle) * Vector2.right * _offset;
                rotationModifier = transform.parent.position + new Vector3(offsetIntoRotation.x, offsetIntoRotation.y);
                //turn to direction of movement
                Vector2 directionFromOrigin = (Vector2)rotationModifier - (Vector2)transform.parent.position;
                // Faces outward from the parent toward the new orbit point.
                float angle = Mathf.Atan2(directionFromOrigin.y, directionFromOrigin.x) * Mathf.Rad2Deg;

                if (_rigidbody2D != null)
                {
                    _rigidbody2D.MoveRotation(angle);
                }
            }

            // Orbiting projectiles add the step to the orbit point. Every other mode adds it to
            // the current position.
            rotationModifier += moveDelta;

            if (_targetingType == EProjectileTargeting.MoveInTargetDirectionSin)
            {
                // The offset scales with step length and builds on the position from the previous
                // step, so the sine sets the sideways velocity and the path waves.
                rotationModifier += _sinAmplitude * Mathf.Sin((_initialLifeTime - _lifeTime) * _sinPeriod) * (MoveSpeed * Time.fixedDeltaTime) * _moveDirectionRotated * _perspectiveMovementModifier;
            }

            _rigidbody2D.MovePosition(rotationModifier);

            if (_targetingType != EProjectileTargeting.MoveToTarget && _targetingType != EProjectileTargeting.MoveToTargetMaxRotation)
            {
                // Non-followed modes measure the distance to the given position instead of to a
                // target.
                distance = Vector2.Distance(_givenTargetPosition, transform.position);
            }
            //passed mark for no target
            if ((_targetingType != EProjectileTargeting.MoveToTarget && _targetingType != EProjectileTargeting.MoveToTargetMaxRotation) && distance > _lastDistance)
            {
                OnTargetReached?.Invoke();
                if (_destroyOnTargetReached)
                {
                    _manuallyInitialized.SoftDestroy();
                    return;
                }
            }

            if (_targetingType == EProjectileTargeting.MoveToTarget || _targetingType == EProjectileTargeting.MoveToTargetMaxRotation)
            {
                if (_target != null && distance < DISTANCE_EPSYLON * _targetReachedLeniencyModifier)
                {
                    _rigidbody2D.MovePosition(_target.position);
                    OnTargetReached?.Invoke();
                    if (_destroyOnTargetReached)
                    {
                        _manuallyInitialized.SoftDestroy();
                        return;
                    }
                }
            }
            // Kept for the next step's passing check. For followed modes this is the distance
            // measured before moving.
            _lastDistance = distance;
        }
    }

    protected virtual void OnTriggerEnter2D(Collider2D collision)
    {
        // Entered when damaging, or when pierce tracking is active and pierces remain.
        if (_shouldDamage || (_destroyOnMaxPiercePassed && _totalPierceCount >= 0 && _remainingPierceCount >= 0))
        {
            // The layer check tests the collider's layer bit against _enemyLayer.
            if (((1 << collision.gameObject.layer) & _enemyLayer) != 0 && collision.TryGetComponent<IDamageable>(out IDamageable damageable))
            {
                if (_damageData.KnockbackForce != 0 && !_ignoreKnockback)
                {
                    // Knockback pushes along the line from the source to the hit object.
                    _damageData.KnockbackDirection = ((Vector2)collision.transform.position - (Vector2)_source.position).normalized;
                }

                if (_shouldDamage)
                {
                    OnPreHit?.Invoke(collision.ClosestPoint(transform.position));
                    float damage = damageable.TakeDamage(_damageData);
                    OnHit?.Invoke(damage);
                }

                // Decremented even when no damage is dealt. Destruction happens only on the exact
                // step to -1.
                _remainingPierceCount--;
                if (_destroyOnMaxPiercePassed && _remainingPierceCount == -1)
                {
                    _manuallyInitialized.SoftDestroy();
                    return;
                }
            }
        }
    }
}
