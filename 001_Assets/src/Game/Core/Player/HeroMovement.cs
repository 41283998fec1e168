/*
 * Drives the hero's Rigidbody2D from input events through a small state machine of Idle, Moving,
 * Dash, Freeze and None. Input handlers store the stick value and pick the state, FixedUpdate
 * turns the state into velocity and counts the dash down, and Update refills dash charges over
 * time. Freeze, Unfreeze and Kill are called from outside; the frozen flag and Kill's None state
 * keep input from changing the state. Speed, dash cooldown and dash count are cached from the
 * character stats and refreshed when they change.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D), typeof(PlayerCharacterStats))]
public class HeroMovement : MonoBehaviour
{
    public delegate void OnDashEvent();
    public OnDashEvent OnDashStarted;
    public OnDashEvent OnDashCompleted;

    public delegate void OnMoveEvent(Vector2 position, Vector2 move);
    public OnMoveEvent OnMove;

    public delegate void OnMovementStateChangedEvent(MovementState oldState, MovementState newState);
    public OnMovementStateChangedEvent OnMovementStateChanged;

    [HeaderAttribute("Dash")]
    [SerializeField]
    private float _dashSpeedModifier = 3f;

    [SerializeField]
    private BeatSecondVariable _dashDuration = new BeatSecondVariable(0.2f);

    private Rigidbody2D _rigidBody;
    private PlayerCharacterStats _stats;

    /// <summary>
    /// Scales the x and y speed separately using the camera's MovementModifier, and stays one when
    /// there is no MainCamera.
    /// </summary>
    private Vector2 _perspectiveSpeedModifier = Vector2.one;

    private float _speed;
    /// <summary>
    /// _dashCooldown is the number of seconds per charge, and CurrentDashAmount is a fractional
    /// charge count.
    /// </summary>
    private float _dashCooldown;
    private float _remainingDashTime;
    private bool _isFrozen;

    public Vector2 MoveInputValue { get; private set; }
    public Vector2 LastViableMoveInput { get; private set; }
    public Vector2 DashDirection { get; private set; }
    public MovementState MoveState { get; private set; } = MovementState.Idle;
    public float CurrentDashAmount { get; private set; }
    public int MaxDashAmount { get; private set; }

    private void Awake()
    {
        _rigidBody = GetComponent<Rigidbody2D>();
        _stats = GetComponent<PlayerCharacterStats>();
        _stats.OnStatChanged += OnStatsChanged;

        _speed = _stats.GetBuffedStat(ECharacterStatType.MovementSpeed).GetAmount();
        _dashCooldown = _stats.GetBuffedStat(ECharacterStatType.DashCooldown).GetAmount();
        MaxDashAmount = (int)_stats.GetBuffedStat(ECharacterStatType.DashCount).GetAmount();
        CurrentDashAmount = MaxDashAmount;
    }

    private void Start()
    {
        if (MainCamera.Instance != null)
        {
            _perspectiveSpeedModifier = MainCamera.Instance.MovementModifier;
        }

        InputDistributor.Instance.OnPlayerMovePerformed += MovePerformed;
        InputDistributor.Instance.OnPlayerMoveCanceled += MoveCanceled;
        InputDistributor.Instance.OnPlayerDashPerformed += DashPerformed;
    }

    private void OnDestroy()
    {
        _stats.OnStatChanged -= OnStatsChanged;
        RemoveInputListeners();
    }

    private void RemoveInputListeners()
    {
        if (InputDistributor.Instance != null)
        {
            InputDistributor.Instance.OnPlayerMovePerformed -= MovePerformed;
            InputDistributor.Instance.OnPlayerMoveCanceled -= MoveCanceled;
            InputDistributor.Instance.OnPlayerDashPerformed -= DashPerformed;
        }
    }

    private void Update()
    {
        if (CurrentDashAmount < MaxDashAmount)
        {
            // Charges refill continuously: with a 2 second cooldown, each second adds 0.5, capped
            // at MaxDashAmount; a cooldown of zero or less refills at once.
            CurrentDashAmount = _dashCooldown > 0f
                ? Mathf.Min(CurrentDashAmount + Time.deltaTime / _dashCooldown, MaxDashAmount)
                : MaxDashAmount;
        }
    }

    private void FixedUpdate()
    {
        // Velocity is rewritten every fixed step, so any state other than Moving or Dash holds the
        // body still.
        Vector2 velocity = Vector2.zero;

        if (MoveState == MovementState.Moving)
        {
            velocity = _speed * _perspectiveSpeedModifier * MoveInputValue;
        }
        else if (MoveState == MovementState.Dash)
        {
            velocity = _speed * _dashSpeedModifier * _perspectiveSpeedModifier * DashDirection;

            // The dash lasts whole fixed steps; it ends into Freeze when frozen, otherwise into
            // Moving or Idle from the held input.
            _remainingDashTime -= Time.fixedDeltaTime;
            if (_remainingDashTime <= 0f)
            {
                EndDash(_isFrozen ? MovementState.Freeze : GetInputMoveState());
            }
        }

        _rigidBody.linearVelocity = velocity;

        if (velocity != Vector2.zero)
        {
            // Listeners get the position and this step's displacement, not the velocity.
            OnMove?.Invoke(_rigidBody.position, velocity * Time.fixedDeltaTime);
        }
    }

    private void OnStatsChanged(ECharacterStatType type)
    {
        if (type == ECharacterStatType.MovementSpeed)
        {
            _speed = _stats.GetBuffedStat(type).GetAmount();
        }

        if (type == ECharacterStatType.DashCooldown)
        {
            _dashCooldown = _stats.GetBuffedStat(type).GetAmount();
        }

        if (type == ECharacterStatType.DashCount)
        {
            MaxDashAmount = (int)_stats.GetBuffedStat(type).GetAmount();
            // Lowering the count trims stored charges; raising it lets Update refill up to the new
            // maximum.
            CurrentDashAmount = Mathf.Min(CurrentDashAmount, MaxDashAmount);
        }
    }

    #region Input

    private void MovePerformed(Vector2 input)
    {
        // Clamped to length one, so a diagonal (1,1) becomes about (0.71,0.71) while smaller
        // analog values keep their slower speed.
        MoveInputValue = Vector2.ClampMagnitude(input, 1f);

        if (MoveInputValue != Vector2.zero)
        {
            // The last nonzero direction is kept so that a dash still works while standing still.
            LastViableMoveInput = MoveInputValue.normalized;
        }

        UpdateMoveState();
    }

    private void MoveCanceled()
    {
        MoveInputValue = Vector2.zero;
        UpdateMoveState();
    }

    private void DashPerformed()
    {
        // A dash needs a whole charge and an earlier nonzero input, with no dash or freeze
        // running.
        if (_isFrozen || MoveState == MovementState.Dash || CurrentDashAmount < 1f || LastViableMoveInput == Vector2.zero)
        {
            return;
        }

        DashDirection = LastViableMoveInput;

        // listeners read the dash amount from before the dash
        OnDashStarted?.Invoke();

        CurrentDashAmount -= 1f;
        _remainingDashTime = _dashDuration.GetSeconds().Duration;
        SetMoveState(MovementState.Dash);

        if (GameDataTouchpoint.Instance != null && GameDataTouchpoint.Instance.RunStats != null)
        {
            GameDataTouchpoint.Instance.RunStats.AddFloat(StatisticsHelper.DASHES_USED_KEY, 1f);
        }
    }

    #endregion

    #region State

    private MovementState GetInputMoveState()
    {
        return MoveInputValue != Vector2.zero ? MovementState.Moving : MovementState.Idle;
    }

    private void UpdateMoveState()
    {
        // Input doesn't change the state while frozen, dashing or killed; EndDash and Unfreeze
        // read the held input when those end.
        if (_isFrozen || MoveState == MovementState.Dash || MoveState == MovementState.None)
        {
            return;
        }

        SetMoveState(GetInputMoveState());
    }

    private void SetMoveState(MovementState newState)
    {
        if (MoveState == newState)
        {
            return;
        }

        MovementState oldState = MoveState;
        MoveState = newState;
        OnMovementStateChanged?.Invoke(oldState, newState);
    }

    private void EndDash(MovementState nextState)
    {
        _remainingDashTime = 0f;
        // The new state is set before OnDashCompleted, so its listeners see the state the hero
        // ended in.
        SetMoveState(nextState);
        OnDashCompleted?.Invoke();
    }

    public void Freeze()
    {
        _isFrozen = true;

        if (MoveState == MovementState.Dash)
        {
            EndDash(MovementState.Freeze);
        }
        else
        {
            SetMoveState(MovementState.Freeze);
        }

        // Velocity is zeroed right away rather than at the next FixedUpdate.
        _rigidBody.linearVelocity = Vector2.zero;
    }

    public void Unfreeze()
    {
        _isFrozen = false;

        // Only a Freeze state is left, so calling Unfreeze after Kill keeps the hero in None.
        if (MoveState == MovementState.Freeze)
        {
            SetMoveState(GetInputMoveState());
        }
    }

    /// <summary>
    /// Stops all movement for good, the hero no longer listens to input
    /// </summary>
    public void Kill()
    {
        RemoveInputListeners();

        MoveInputValue = Vector2.zero;

        if (MoveState == MovementState.Dash)
        {
            EndDash(MovementState.None);
        }
        else
        {
            SetMoveState(MovementState.None);
        }

        _rigidBody.linearVelocity = Vector2.zero;
        // Disabling stops Update and FixedUpdate, so the zero velocity isn't rewritten and dash
        // charges stop refilling.
        enabled = false;
    }

    public void TeleportToPosition(Vector3 position)
    {
        // Both the body and the transform are moved, and the transform keeps its own z.
        _rigidBody.position = position;
        transform.position = new Vector3(position.x, position.y, transform.position.z);
    }

    #endregion
}
