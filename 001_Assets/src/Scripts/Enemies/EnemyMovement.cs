/*
 * Moves an enemy's Rigidbody2D each physics step by the selected movement pattern toward or away
 * from a target transform or fixed point. The target comes from the initialization context, speed
 * comes from the MovementSpeed stat, and SpeedIntensity and a per-axis camera modifier scale each
 * step. Knockback set by EnemyHealth is added in DirectionalMove. Enemy switches the pattern and
 * intensity while dying, and PrepareForUsage or SoftDestroy clear the target so FixedUpdate stops
 * moving it.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D), typeof(CharacterStats))]
public class EnemyMovement : MonoBehaviour, IUseManualInitialization
{
    /// <summary>
    /// Invoked on every physics step the enemy is within TARGET_REACHED_MARGIN, not once.
    /// </summary>
    public delegate void OnTargetReachedEvent();
    public OnTargetReachedEvent OnTargetReached;

    /// <summary>
    /// In max-rotation modes, the heading is steered only while its angle to the target is at most
    /// this; otherwise the heading is kept.
    /// </summary>
    [SerializeField]
    protected float _maxAngleDegrees = 45f;
    [SerializeField]
    protected float _rotationSpeed = 1f;

    [HeaderAttribute("MovementType")]
    [SerializeField]
    protected EMovementPattern _movementPattern;

    protected Rigidbody2D _rigidBody;
    protected CharacterStats _stats;
    /// <summary>
    /// Null when no knockback is active; only the strongest pending push is kept.
    /// </summary>
    protected KnockbackData _knockback;

    protected Transform _targetTransform;
    protected Vector3 _originPoint;
    /// <summary>
    /// A value of Vector3.zero counts as "no point", so with no target transform FixedUpdate does
    /// not move.
    /// </summary>
    protected Vector3 _initialTargetPosition;

    /// <summary>
    /// Per-axis scale taken from MainCamera; it stays zero, and so does movement, until a camera
    /// provides it.
    /// </summary>
    protected Vector2 _perspectiveSpeedModifier;
    protected Vector2 _moveDirection = Vector2.zero;

    protected float _speed;
    /// <summary>
    /// Signed offset for zig-zag movement; ToggleZigZag flips its sign.
    /// </summary>
    protected float _zigZagAngle = 45f;
    protected Vector3 _currentMove;

    protected const float TARGET_REACHED_MARGIN = 0.2f;

    /// <summary>
    /// Multiplier on speed, set by Enemy during death and reset to 1 in EarlyInitialize.
    /// </summary>
    public float SpeedIntensity { get; set; } = 1f;
    public float Speed
    {
        get
        {
            return _speed;
        }
    }
    public Vector3 MoveDirection
    {
        get
        {
            return _moveDirection;
        }
    }
    public Vector3 CurrentMove
    {
        get
        {
            return _currentMove;
        }
    }
    public EMovementPattern MovementPattern
    {
        get
        {
            return _movementPattern;
        }
    }

    protected virtual void Awake()
    {
        if (_rigidBody == null)
        {
            _rigidBody = GetComponent<Rigidbody2D>();
        }

        if (_stats == null)
        {
            _stats = GetComponent<CharacterStats>();
            _stats.OnStatChanged += OnStatsChanged;
        }

        _speed = _stats.GetBuffedStat(ECharacterStatType.MovementSpeed).GetAmount();
    }

    /// <summary>
    /// Without a camera, the modifier is fetched when the pre-start event fires, or at once outside
    /// pre-game; it stays zero if the camera is still missing.
    /// </summary>
    protected virtual void Start()
    {
        if (MainCamera.Instance != null)
        {
            _perspectiveSpeedModifier = MainCamera.Instance.MovementModifier;
        }
        else if (GameDataTouchpoint.Instance != null)
        {
            if (GameDataTouchpoint.Instance.IsPreGame)
            {
                GameDataTouchpoint.Instance.OnPreStartGame += Initialize;
            }
            else
            {
                Initialize();
            }
        }
    }

    protected void FixedUpdate()
    {
        if (_targetTransform != null || _initialTargetPosition != Vector3.zero)
        {
            DoMovement();
        }
    }

    protected virtual void OnDestroy()
    {
        if (_stats != null)
        {
            _stats.OnStatChanged -= OnStatsChanged;
        }

        if (GameDataTouchpoint.Instance != null)
        {
            GameDataTouchpoint.Instance.OnPreStartGame -= Initialize;
        }
    }

    protected void Initialize()
    {
        if (MainCamera.Instance != null)
        {
            _perspectiveSpeedModifier = MainCamera.Instance.MovementModifier;
        }
    }

    public void ChangeMovementType(EMovementPattern newMovementPattern)
    {
        _movementPattern = newMovementPattern;
    }

    protected void OnStatsChanged(ECharacterStatType type)
    {
        if(type == ECharacterStatType.MovementSpeed)
        {
            _speed = _stats.GetBuffedStat(ECharacterStatType.MovementSpeed).GetAmount();
        }
    }

    /// <summary>
    /// Resets the heading so locked-direction modes compute a new one; the stat subscription is
    /// added only when _stats was null, avoiding a double subscription.
    /// </summary>
    protected void Initialize_Internal(Transform spawnTargetTransform, Vector2 targetPosition, Vector2 originPoint)
    {
        _targetTransform = spawnTargetTransform;
        _initialTargetPosition = targetPosition;
        _originPoint = originPoint;

        _moveDirection = Vector2.zero;

        if (_stats == null)
        {
            _stats = GetComponent<CharacterStats>();
            _stats.OnStatChanged += OnStatsChanged;
        }

        _speed = _stats.GetBuffedStat(ECharacterStatType.MovementSpeed).GetAmount();
    }

    public void ToggleZigZag()
    {
        _zigZagAngle *= -1;
    }

    /// <summary>
    /// Patterns not listed, Invalid among them, leave the body unmoved for that step.
    /// </summary>
    protected void DoMovement()
    {
        switch (_movementPattern)
        {
            case EMovementPattern.MoveToTarget:
                MoveTowardsTarget();
                break;
            case EMovementPattern.MoveAwayFromTarget:
                MoveAwayFromTarget();
                break;
            case EMovementPattern.StandStill:
                _rigidBody.linearVelocity = Vector3.zero;
                _currentMove = Vector2.zero;
                // Still called with zero direction so any active knockback keeps moving the body.
                DirectionalMove(Vector2.zero);
                break;
            case EMovementPattern.MoveInTargetDirection:
                MoveTowardsTargetPoint();
                break;
            case EMovementPattern.ZigZagToTarget:
                MoveZigZagTowardsTarget();
                break;
            case EMovementPattern.MoveToPoint:
                MoveTowardsPoint(_initialTargetPosition);
                break;
            case EMovementPattern.MoveToTargetMaxRotation:
                MoveTowardsTargetMaxRotation();
                break;
            case EMovementPattern.MoveToTargetPositionMaxRotation:
                MoveTowardsTargetPositionMaxRotation(_initialTargetPosition);
                break;
        }
    }

    /// <summary>
    /// Speed 3, intensity 1, step 0.02 s, modifier (1, 0.5) and direction (0.6, 0.8) give an offset
    /// of (0.036, 0.024), plus any knockback; knockback is dropped once it reports invalid.
    /// </summary>
    protected void DirectionalMove(Vector2 direction)
    {
        _currentMove = (Vector2)transform.position + _speed * SpeedIntensity * Time.fixedDeltaTime * _perspectiveSpeedModifier * direction;

        if (_knockback != null)
        {
            _currentMove += (Vector3)_knockback.UpdateKnockback();

            if (!_knockback.IsValid)
            {
                _knockback = null;
            }
        }

        _rigidBody.MovePosition(_currentMove);
    }

    protected void MoveAwayFromTarget()
    {
        _moveDirection = (transform.position - _targetTransform.position).normalized;
        // Dividing by the modifier before normalizing cancels its later multiplication in
        // DirectionalMove, so the path stays parallel to the world direction. For example, (0.6,
        // 0.8) becomes about (0.351, 0.936), then (0.351, 0.468) after scaling.
        _moveDirection /= _perspectiveSpeedModifier;
        _moveDirection.Normalize();

        DirectionalMove(_moveDirection);
    }

    protected void MoveTowardsTarget()
    {
        MoveTowardsPoint(_targetTransform.position);
    }

    /// <summary>
    /// The signed angle's negated sign turns the heading toward the target, by t = rotationSpeed ×
    /// step / angle; 90°/s at 0.02 s over 30° gives t = 0.06. Above 90° it turns toward a
    /// half-angle rotation instead. On arrival it snaps to the point but keeps its heading.
    /// </summary>
    protected void MoveTowardsTargetPositionMaxRotation(Vector3 targetPosition)
    {
        if (_moveDirection != Vector2.zero)
        {
            Vector2 divergence = (targetPosition - transform.position).normalized;
            divergence /= _perspectiveSpeedModifier;
            divergence.Normalize();

            float angle = Vector2.SignedAngle(divergence, _moveDirection);
            float sign = -Mathf.Sign(angle);

            angle = Mathf.Abs(angle);

            if (_maxAngleDegrees >= angle)
            {
                if (angle > 90)
                {
                    _moveDirection = Vector2.Lerp(_moveDirection, Quaternion.Euler(0f, 0f, sign * angle * 0.5f) * _moveDirection, Mathf.Clamp01((_rotationSpeed * Time.fixedDeltaTime) / angle));
                    _moveDirection.Normalize();
                }
                else
                {
                    _moveDirection = Vector2.Lerp(_moveDirection, divergence, Mathf.Clamp01((_rotationSpeed * Time.fixedDeltaTime) / angle));
                    _moveDirection.Normalize();
                }
            }
        }
        else
        {
            _moveDirection = (targetPosition - transform.position).normalized;
            _moveDirection /= _perspectiveSpeedModifier;
            _moveDirection.Normalize();
        }

        DirectionalMove(_moveDirection);

        if (Vector2.Distance(transform.position, targetPosition) < TARGET_REACHED_MARGIN)
        {
            OnTargetReached?.Invoke();
            _rigidBody.MovePosition(targetPosition);
        }
    }

    protected void MoveTowardsTargetMaxRotation()
    {
        if (_targetTransform == null)
        {
            return;
        }

        MoveTowardsTargetPositionMaxRotation(_targetTransform.position);
    }

    /// <summary>
    /// Inside the margin, the heading is zeroed and OnTargetReached fires each step until the enemy
    /// leaves the margin.
    /// </summary>
    protected void MoveTowardsPoint(Vector3 targetPosition)
    {
        if (Vector2.Distance(transform.position, targetPosition) > TARGET_REACHED_MARGIN)
        {
            _moveDirection = (targetPosition - transform.position).normalized;
            _moveDirection /= _perspectiveSpeedModifier;
            _moveDirection.Normalize();
        }
        else
        {
            OnTargetReached?.Invoke();
            _moveDirection = Vector2.zero;
        }


        DirectionalMove(_moveDirection);
    }

    /// <summary>
    /// Heads to the target rotated by _zigZagAngle, so without ToggleZigZag calls the offset stays
    /// constant.
    /// </summary>
    protected void MoveZigZagTowardsTarget()
    {
        _moveDirection = (_targetTransform.position - transform.position).normalized;
        _moveDirection /= _perspectiveSpeedModifier;
        _moveDirection.Normalize();

        _moveDirection = Quaternion.Euler(0f, 0f, _zigZagAngle) * _moveDirection;

        DirectionalMove(_moveDirection);
    }

    /// <summary>
    /// The heading is fixed on the first step from origin to initial target and then kept; a group
    /// context uses the group centre as origin, so all members travel in parallel.
    /// </summary>
    protected void MoveTowardsTargetPoint()
    {
        if (_moveDirection == Vector2.zero)
        {
            _moveDirection = (_initialTargetPosition - _originPoint).normalized;
            _moveDirection /= _perspectiveSpeedModifier;
            _moveDirection.Normalize();
        }

        DirectionalMove(_moveDirection);
    }

    public void SetPosition(Vector2 position)
    {
        transform.position = position;
    }

    /// <summary>
    /// A new push replaces the current one only when its squared magnitude is larger.
    /// </summary>
    public void AddKnockBack(Vector2 force)
    {
        if(_knockback == null)
        {
            _knockback = new KnockbackData(force);
        }
        else if(_knockback.SqrMagnitude() < force.sqrMagnitude)
        {
            _knockback = new KnockbackData(force);
        }
    }

    public void RemoveKnockback()
    {
        _knockback = null;
    }

    public void EarlyInitialize(InitializationContext context)
    {
        if (context is EnemyContext enemyContext)
        {
            transform.position = enemyContext.Position;
        }

        SpeedIntensity = 1f;
    }

    /// <summary>
    /// The group context is checked first so it takes the group-centre origin; each branch needs a
    /// non-null Target, and a context matching none leaves the target unset.
    /// </summary>
    public void Initialize(InitializationContext context)
    {
        if(context is EnemyGroupContext groupContext)
        {
            Initialize_Internal(groupContext.Target, groupContext.Target.position, groupContext.GroupCenter);
        }
        else if (context is EnemyContext enemyContext)
        {
            Initialize_Internal(enemyContext.Target, enemyContext.Target.position, transform.position);
        }
        else if(context is EnemyMoveContext moveContext)
        {
            Initialize_Internal(moveContext.Target, moveContext.TargetPosition, transform.position);
        }

        ChangeMovementType(_movementPattern);
        enabled = true;
    }

    public void LateInitialize(InitializationContext context)
    {

    }

    /// <summary>
    /// Clearing the target and point makes FixedUpdate skip movement until Initialize runs.
    /// </summary>
    public void PrepareForUsage()
    {
        enabled = false;

        _targetTransform = null;
        _initialTargetPosition = Vector3.zero;
        _moveDirection = Vector3.zero;
    }

    /// <summary>
    /// Also drops knockback and zeroes velocity so a reused enemy starts at rest.
    /// </summary>
    public virtual void SoftDestroy()
    {
        enabled = false;

        _knockback = null;
        _targetTransform = null;
        _initialTargetPosition = Vector3.zero;
        _moveDirection = Vector3.zero;

        if (_rigidBody != null)
        {
            _rigidBody.linearVelocity = Vector3.zero;
        }
    }
}
