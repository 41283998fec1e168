/*
 * Controls a boss hand that alternates between movement behaviours and attacks, each held in a
 * dictionary keyed by EConquestState. After Initialize, the hand runs a random movement and counts
 * beats from PaceController. Once more than _beatsBetweenAttacks beats have passed, it cancels the
 * movement and starts an attack; when the attack completes, it returns to movement and resumes
 * counting. ConquestState names the running behaviour and is the key used to unsubscribe or cancel
 * it. Meanwhile, Update feeds the target direction to the animator and eases the visual between
 * random float offsets.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class Hand : SerializedMonoBehaviour, IUseManualInitialization
{
    [Header("Visual")]
    [SerializeField]
    protected Transform _rotationPivot = null;
    [SerializeField]
    private SpriteRenderer _renderer = null;
    [SerializeField]
    private SpriteRenderer _shadowRenderer = null;
    [SerializeField]
    private EnemyAnimation _animation = null;
    public EnemyAnimation Animation => _animation;

    [Header("Movement")]
    [SerializeField]
    protected EnemyMovement _movement = null;

    /// <summary>
    /// Attacks keyed by state. SelectAttack picks among these, and MetalFingers is reserved for the
    /// non-varied slot.
    /// </summary>
    [SerializeField]
    private Dictionary<EConquestState, EnemyAttack> _attacks = new Dictionary<EConquestState, EnemyAttack>();

    /// <summary>
    /// Movements keyed by state. SelectMovement falls back to the Idle entry when none is
    /// available, so an Idle key must exist or the lookup throws.
    /// </summary>
    [SerializeField]
    private Dictionary<EConquestState, EnemyAttack> _moves = new Dictionary<EConquestState, EnemyAttack>();

    /// <summary>
    /// An attack starts on the beat after this count is exceeded. With 4, the fifth counted beat
    /// triggers it.
    /// </summary>
    [SerializeField]
    protected int _beatsBetweenAttacks = 4;
    /// <summary>
    /// When _elapsedAttacks modulo this interval equals _uniqueAttackTiming, a varied attack is
    /// chosen. Every other slot uses MetalFingers.
    /// </summary>
    [SerializeField]
    protected int _uniqueAttackInterval = 4;
    [SerializeField]
    protected int _uniqueAttackTiming = 2;

    [SerializeField]
    protected float _maxFloatOffset = 0.2f;
    [SerializeField]
    protected float _minFloatOffset = 0.1f;
    [SerializeField]
    protected float _floatXMultiplier = 0.2f;
    [SerializeField]
    protected float _floatSpeed = 0.2f;

    protected ManuallyInitialized _manuallyInitialized = null;

    private Transform _target = null;
    private int _difficulty = 0;
    private int _elapsedBeats = 0;
    private int _elapsedAttacks = 0;

    /// <summary>
    /// Set by SoftDestroy and cleared by EarlyInitialize. While it is true, SelectAttack and
    /// SelectMovement do nothing.
    /// </summary>
    private bool _inactive = true;

    /// <summary>
    /// The float target relative to _startFloatPosition. Its y sign alternates from one leg to the
    /// next, so the visual bobs up and down.
    /// </summary>
    private Vector2 _targetFloatOffset = Vector2.zero;

    private Vector2 _startFloatPosition = Vector2.zero;

    private float _timeToReachFloatTarget = 0;
    private float _elapsedToReachFloatTarget = 0;

    private Vector2 _currentFloatPosition = Vector2.zero;

    private const string TARGET_X = "TargetX";
    private const string TARGET_Y = "TargetY";

    [SerializeField]
    private bool _updateTarget = true;
    /// <summary>
    /// Turning this back on re-locks the animation rotation and clears mirroring. While it is off,
    /// Update neither rotates nor floats the visual.
    /// </summary>
    public bool UpdateTarget
    {
        get  => _updateTarget;
        set
        {
            if(value != _updateTarget)
            {
                _updateTarget = value;

                if(value && _animation != null)
                {
                    _animation.LockRotation = true;
                    _animation.SetMirror(false);
                }
            }
        }
    }

    public EConquestState ConquestState { get; private set;}

    protected virtual void Awake()
    {
        _manuallyInitialized = GetComponent<ManuallyInitialized>();
        _startFloatPosition = _animation.transform.localPosition;

        if(_animation != null)
        {
            _animation.LockRotation = true;
            _animation.SetMirror(false);
        }
    }

    
    /// <summary>
    /// With varied true, picks at random among available attacks other than MetalFingers. With
    /// varied false, only MetalFingers qualifies, whether or not it reports available. If nothing
    /// qualifies, the state becomes Invalid and OnAttackComplete runs at once, so the hand goes
    /// straight back to moving.
    /// </summary>
    private void SelectAttack(bool varied)
    {
        if(_inactive)
        {
            return;
        }

        List<EConquestState> availableAttacks = new List<EConquestState>();

        foreach(var kv in _attacks)
        {
            if((kv.Value.IsAvailable() && varied && kv.Key != EConquestState.MetalFingers) || (!varied && kv.Key == EConquestState.MetalFingers))
            {
                availableAttacks.Add(kv.Key);
            }
        }

        if(availableAttacks.Count > 0)
        {
            var select = Random.Range(0, availableAttacks.Count);

            ConquestState = availableAttacks[select];
            _attacks[ConquestState].StartAttack(_target, _difficulty);
            _attacks[ConquestState].OnAttackComplete += OnAttackComplete;
        }
        else
        {
            ConquestState = EConquestState.Invalid;

            OnAttackComplete();
        }
    }

    #region MonoBehaviours
    void Update()
    {
        if(_target != null && _animation != null && _updateTarget)
        {
            RotateVisual();

            // A leg has finished, or none has started because the time is 0. A new leg begins from
            // the current local position.
            if(_elapsedToReachFloatTarget >= _timeToReachFloatTarget)
            {
                _currentFloatPosition = _animation.transform.localPosition;
                // With the defaults, the horizontal jitter stays within ±0.04 and each vertical
                // leg moves 0.1 to 0.2 up or down.
                var randX = Random.Range(-_maxFloatOffset * _floatXMultiplier, _maxFloatOffset * _floatXMultiplier);

                // A target below the rest point is followed by one above it, and the reverse. The
                // first leg, starting from a zero target, goes down.
                if(_targetFloatOffset.y < 0)
                {
                    _targetFloatOffset = new Vector2(randX, Random.Range(_minFloatOffset, _maxFloatOffset));
                }
                else
                {
                    _targetFloatOffset = new Vector2(randX, Random.Range(-_maxFloatOffset, -_minFloatOffset));
                }

                _elapsedToReachFloatTarget = 0;
                // Dividing the leg's length by _floatSpeed gives its duration in seconds.
                _timeToReachFloatTarget = (_targetFloatOffset - (_startFloatPosition - _currentFloatPosition)).magnitude/_floatSpeed;
            }

            _elapsedToReachFloatTarget += Time.deltaTime;

            // SmoothStep clamps its input to the range 0 to 1, so once the leg's time is spent the
            // visual rests on the target until the next leg is chosen.
            _animation.transform.localPosition = Vector2.Lerp(_currentFloatPosition, _targetFloatOffset + _startFloatPosition, Mathf.SmoothStep(0, 1, _elapsedToReachFloatTarget/_timeToReachFloatTarget));
        }
    }
    #endregion

    private void RotateVisual()
    {
        // Normalizing keeps the two animator floats between -1 and 1 at any distance.
        Vector2 lookVector = _target.position - transform.position;
        lookVector.Normalize();
        _animation.SetAnimationFloat(TARGET_X, lookVector.x);
        _animation.SetAnimationFloat(TARGET_Y, lookVector.y);
    }

    /// <summary>
    /// Zeroing both timers makes the next Update start a fresh float leg from the rest position.
    /// </summary>
    public void ResetVisualRotation()
    {
        _timeToReachFloatTarget = 0;
        _elapsedToReachFloatTarget = 0;
    
        _animation.transform.localPosition = _startFloatPosition;
        _currentFloatPosition = _startFloatPosition;
        _targetFloatOffset = Vector2.zero;

        if(_animation.SpriteRenderer == null)
        {
            return;
        }

        _animation.SpriteRenderer.transform.localRotation = Quaternion.identity; 
    }

    /// <summary>
    /// Picks a random available movement, falling back to Idle. Subscribing OnMovementComplete
    /// chains one movement after another until OnBeat interrupts them for an attack.
    /// </summary>
    private void SelectMovement()
    {
        if(_inactive)
        {
            return;
        }

        List<EConquestState> availableMoves = new List<EConquestState>();

        foreach(var kv in _moves)
        {
            if(kv.Value.IsAvailable())
            {
                availableMoves.Add(kv.Key);
            }
        }

        if(availableMoves.Count > 0)
        {
            var select = Random.Range(0, availableMoves.Count);
            ConquestState = availableMoves[select];
            _moves[ConquestState].StartAttack(_target, _difficulty);
            _moves[ConquestState].OnAttackComplete += OnMovementComplete;
        }
        else
        {
            ConquestState = EConquestState.Idle;
            _moves[ConquestState].StartAttack(_target, _difficulty);
            _moves[ConquestState].OnAttackComplete += OnMovementComplete;
        }
    }

    private void OnMovementComplete()
    {
        if(_moves.ContainsKey(ConquestState))
        {
            _moves[ConquestState].OnAttackComplete -= OnMovementComplete;
        }

        SelectMovement();
    }

    /// <summary>
    /// Called when an attack finishes or when none could be chosen. It counts the attack, returns
    /// to movement and resumes the beat counting that OnBeat stopped before the attack.
    /// </summary>
    private void OnAttackComplete()
    {
        if(_attacks.ContainsKey(ConquestState))
        {
            _attacks[ConquestState].OnAttackComplete -= OnAttackComplete;
        }

        if(_animation != null)
        {
            _animation.LockRotation = true;
            _animation.SetMirror(false);
        }

        _elapsedAttacks++;

        SelectMovement();

        PaceController.Instance.BeatEvent.AddListener(OnBeat);
    }

    /// <summary>
    /// Counts beats while moving. Past the threshold, it stops listening, cancels the current
    /// movement and chooses the next attack. With interval 4 and timing 2, completed-attack counts
    /// of 2, 6 and 10 give a varied attack, and counts of 0, 1, 3 and so on give MetalFingers.
    /// </summary>
    private void OnBeat()
    {
        _elapsedBeats++;

        if(_elapsedBeats > _beatsBetweenAttacks)
        {
            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);

            _elapsedBeats = 0;

            if(_moves.ContainsKey(ConquestState))
            {
                _moves[ConquestState].TryCancel();
                _moves[ConquestState].OnAttackComplete -= OnMovementComplete;
            }

            SelectAttack(_elapsedAttacks % _uniqueAttackInterval == _uniqueAttackTiming);
        }
    }

    #region Override methods
    /// <summary>
    /// Takes a target and difficulty only from an EnemyBossContext; any other context keeps the
    /// previous values. It starts the move-and-beat cycle, so EarlyInitialize must already have
    /// cleared _inactive.
    /// </summary>
    protected virtual void Initialize_Internal(InitializationContext initContext)
    {
        if (_movement == null)
        {
            _movement = GetComponent<EnemyMovement>();
        }

        if (initContext is EnemyBossContext context)
        {
            if (_movement != null)
            {
                _movement.Initialize(context);
            }

            _difficulty = context.Difficulty;
            _target = context.Target;
        }

        SelectMovement();

        PaceController.Instance.BeatEvent.AddListener(OnBeat);
    }

    /// <summary>
    /// For an EnemyBossContext only, runs the three initialization phases on the
    /// ManuallyInitialized component in order.
    /// </summary>
    public virtual void Spawn(InitializationContext context)
    {
        if(context is EnemyBossContext enemyBossContext)
        {
            _manuallyInitialized.EarlyInitialize(enemyBossContext);
            _manuallyInitialized.Initialize(enemyBossContext);
            _manuallyInitialized.LateInitialize(enemyBossContext);
        }
    }

    public void Show()
    {
        _renderer.enabled = true;
        _shadowRenderer.enabled = true;
    }

    public void Hide()
    {
        _renderer.enabled = false;
        _shadowRenderer.enabled = false;
    }

    /// <summary>
    /// Puts the visual back at rest before the soft destroy.
    /// </summary>
    public virtual void Kill()
    {
        ResetVisualRotation();
        _manuallyInitialized.SoftDestroy();
    }

    /// <summary>
    /// Applies the context rotation to the pivot and allows selection again.
    /// </summary>
    public virtual void EarlyInitialize(InitializationContext context)
    {
        if(context is EnemyContext ctx)
        {
            _rotationPivot.transform.rotation = ctx.Rotation;
        }

        _inactive = false;
    }

    public virtual void Initialize(InitializationContext context)
    {
        Initialize_Internal(context);
        this.enabled = true;
    }

    public virtual void LateInitialize(InitializationContext context)
    {}

    /// <summary>
    /// Stays disabled until Initialize enables it, so Update does not run while the hand sits in
    /// the pool.
    /// </summary>
    public virtual void PrepareForUsage()
    {
        this.enabled = false;
    }

    /// <summary>
    /// Cancels whichever behaviour ConquestState names, checking attacks first unless the state is
    /// Idle. Then it stops beat counting and resets the counters, and _inactive makes any later
    /// completion callback select nothing.
    /// </summary>
    public virtual void SoftDestroy()
    {
        this.enabled = false;

        if(_movement != null)
        {
            _movement.SpeedIntensity = 1;
        }

        if(ConquestState != EConquestState.Idle && _attacks.ContainsKey(ConquestState))
        {
            _attacks[ConquestState].ForceCancel();
            _attacks[ConquestState].OnAttackComplete -= OnAttackComplete;
        }
        else if(_moves.ContainsKey(ConquestState))
        {
            _moves[ConquestState].ForceCancel();
            _moves[ConquestState].OnAttackComplete -= OnMovementComplete;
        }

        PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        _elapsedAttacks = 0;
        _elapsedBeats = 0;
        ConquestState = EConquestState.Invalid;
        _inactive = true;
    }
    #endregion
}
