/*
 * Runs an imp as an attack loop: SelectAttack starts an EnemyAttack and subscribes
 * OnAttackComplete, which detaches that handler and selects again. A pending forced state wins the
 * next selection. Otherwise, while attacking is blocked, the imp runs _returnToMaggy toward
 * _targetPoint and then calls the callback given to Recall. The owner steers it through Spawn,
 * Recall, Release and ForceAttack. In the initialization calls, EarlyInitialize clears _inactive,
 * Initialize starts the loop, and SoftDestroy cancels the loop and stops it.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(ManuallyInitialized))]
public class Imp : SerializedMonoBehaviour, IUseManualInitialization
{
    #region Fields

    [Header("Visual")]
    [SerializeField]
    protected Transform _rotationPivot;

    [SerializeField]
    private SpriteRenderer _renderer;

    [SerializeField]
    private SpriteRenderer _shadowRenderer;

    [SerializeField]
    private EnemyAnimation _animation;

    [SerializeField]
    private EnemyAttack _returnToMaggy;

    [SerializeField]
    private Dictionary<EImpState, EnemyAttack> _attacks = new Dictionary<EImpState, EnemyAttack>();

    /// <summary>
    /// ForceAttack never cancels an attack in this state; the forced state then waits until that
    /// attack completes.
    /// </summary>
    [SerializeField]
    private EImpState _stateToContinueWhenRequestingTackle = EImpState.ImpishTricks;

    [Header("Movement")]
    [SerializeField]
    protected EnemyMovement _movement;

    /// <summary>
    /// Serves both as the position Spawn writes into the context and as the target of the return
    /// attack.
    /// </summary>
    [SerializeField]
    private Transform _targetPoint;

    protected ManuallyInitialized _manuallyInitialized;

    private Transform _target;

    private UnityAction _returnCallback;

    private int _difficulty;

    private bool _canAttack = true;

    /// <summary>
    /// While this is true, SelectAttack does nothing. It is cleared in EarlyInitialize and set
    /// again in SoftDestroy.
    /// </summary>
    private bool _inactive = true;

    /// <summary>
    /// Any value other than Invalid is used and reset by the next SelectAttack, ahead of every
    /// other choice.
    /// </summary>
    private EImpState _forcedState;
    #endregion

    #region Properties

    public EnemyAnimation Animation
    {
        get
        {
            return _animation;
        }
    }

    public EImpState ImpState
    {
        get;
        private set;
    }

    #endregion

    #region Delegates
    public delegate void OnSoftDestroyEvent();
    #endregion

    #region Events

    public event OnSoftDestroyEvent OnSoftDestroy;

    #endregion

    #region MonoBehaviour Functions

    protected virtual void Awake()
    {
        _manuallyInitialized = GetComponent<ManuallyInitialized>();
    }

    #endregion

    #region Life-Cycle Functions

    /// <summary>
    /// Checks run in this order: an inactive imp does nothing, then a pending forced state, then a
    /// return when attacking is blocked, then a random pick among attacks whose IsAvailable is
    /// true.
    /// </summary>
    private void SelectAttack()
    {
        if (_inactive)
        {
            return;
        }

        if (_forcedState != EImpState.Invalid)
        {
            _attacks[_forcedState].StartAttack(_target, _difficulty);
            _attacks[_forcedState].OnAttackComplete += OnAttackComplete;
            ImpState = _forcedState;
            _forcedState = EImpState.Invalid;
            return;
        }

        if (_canAttack == false)
        {
            ReturnToMaggy();
            return;
        }
        
        List<EImpState> availableStates = new List<EImpState>();

        foreach (KeyValuePair<EImpState, EnemyAttack> impState in _attacks)
        {
            if (impState.Value.IsAvailable() == true)
            {
                availableStates.Add(impState.Key);
            }
        }

        // With nothing available, Range(0, 0) yields 0 and the list then holds only Idle, so Idle
        // runs. This means Idle must be a key in _attacks.
        int selected = UnityEngine.Random.Range(0, availableStates.Count);

        if (availableStates.Count == 0)
        {
            availableStates.Add(EImpState.Idle);
        }

        ImpState = availableStates[selected];
        _attacks[ImpState].StartAttack(_target, _difficulty);
        _attacks[ImpState].OnAttackComplete += OnAttackComplete;
    }

    /// <summary>
    /// The current attack is cut short only if it is not the protected state and TryCancel
    /// succeeds. A returning imp abandons its return without invoking the recall callback and keeps
    /// _canAttack false, so after the forced attack it starts returning again. In every other case,
    /// the forced state waits for the current attack's completion.
    /// </summary>
    public void ForceAttack(EImpState state)
    {
        _forcedState = state;

        if (ImpState != _stateToContinueWhenRequestingTackle && _attacks.ContainsKey(ImpState) == true &&
            _attacks[ImpState].TryCancel() == true)
        {
            _attacks[ImpState].OnAttackComplete -= OnAttackComplete;
            SelectAttack();
        }
        else if(ImpState == EImpState.Returning)
        {
            _returnToMaggy.OnAttackComplete -= ReturnCompleted;
            _canAttack = false;
            SelectAttack();
        }
    }

    /// <summary>
    /// The handler is detached before selecting because the same EnemyAttack can be picked again,
    /// and a second += would make it call this handler twice.
    /// </summary>
    private void OnAttackComplete()
    {        
        if (_attacks.ContainsKey(ImpState) == true)
        {
            _attacks[ImpState].OnAttackComplete -= OnAttackComplete;
        }

        SelectAttack();
    }

    #region Initialization Life-Cycle

    protected virtual void Initialize_Internal(InitializationContext initContext)
    {
        if (_movement == null)
        {
            _movement = GetComponent<EnemyMovement>();
        }

        // With any other context type, difficulty and target keep the values they already had.
        if (initContext is EnemyBossContext context)
        {
            if (_movement != null)
            {
                _movement.Initialize(context);
            }

            _difficulty = context.Difficulty;
            _target = context.Target;
        }

        // This starts the loop only if EarlyInitialize has already cleared _inactive.
        SelectAttack();
    }

    #endregion

    #endregion

    #region IUseManualInitialization Functions

    /// <summary>
    /// Writes _targetPoint's position into the passed context object itself, then runs the three
    /// initialization stages in order. Contexts that are not boss contexts are ignored.
    /// </summary>
    public virtual void Spawn(InitializationContext context)
    {
        if (context is EnemyBossContext castedContext)
        {
            castedContext.Position = _targetPoint.position;
            _manuallyInitialized.EarlyInitialize(castedContext);
            _manuallyInitialized.Initialize(castedContext);
            _manuallyInitialized.LateInitialize(castedContext);
        }
    }

    #endregion

    #region API

    /// <summary>
    /// Does nothing unless attacking was blocked, so repeated calls do not start extra attacks.
    /// </summary>
    public void Release()
    {
        if (_canAttack == false)
        {
            _canAttack = true;
            SelectAttack();
        }
    }

    /// <summary>
    /// If the current attack cannot be cancelled now, or a forced state is pending, the return
    /// happens later through OnAttackComplete. At that point SelectAttack, after any forced attack,
    /// finds _canAttack false and calls ReturnToMaggy.
    /// </summary>
    public void Recall(UnityAction callback)
    {
        _returnCallback = callback;

        _canAttack = false;

        if (_attacks.ContainsKey(ImpState) == true && _forcedState == EImpState.Invalid && _attacks[ImpState].TryCancel() == true)
        {
            _attacks[ImpState].OnAttackComplete -= OnAttackComplete;
            ReturnToMaggy();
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

    #endregion

    private void ReturnToMaggy()
    {        
        ImpState = EImpState.Returning;
        _returnToMaggy.StartAttack(_targetPoint, 0);
        _returnToMaggy.OnAttackComplete += ReturnCompleted;
    }

    /// <summary>
    /// ImpState stays Returning afterwards and no new attack is selected, so the imp waits for
    /// Release or ForceAttack. The callback is cleared so it fires only once.
    /// </summary>
    private void ReturnCompleted()
    {
        _returnToMaggy.OnAttackComplete -= ReturnCompleted;
        _returnCallback?.Invoke();
        _returnCallback = null;
    }

    #region IPoolableObject Functions

    public virtual void Kill()
    {
        _manuallyInitialized.SoftDestroy();
    }

    /// <summary>
    /// _inactive must be cleared here, before Initialize, so that the SelectAttack call in
    /// Initialize_Internal can start the loop.
    /// </summary>
    public virtual void EarlyInitialize(InitializationContext context)
    {
        if (context is EnemyContext castedContext)
        {
            _rotationPivot.transform.rotation = castedContext.Rotation;
        }

        _inactive = false;
    }

    public virtual void Initialize(InitializationContext context)
    {
        Initialize_Internal((InitializationContext)context);
        this.enabled = true;
    }

    public virtual void LateInitialize(InitializationContext context)
    {
    }

    /// <summary>
    /// Stays disabled while pooled; Initialize enables the component again.
    /// </summary>
    public virtual void PrepareForUsage()
    {
        this.enabled = false;
    }

    /// <summary>
    /// This function is called after <see cref="Kill"/>, after all <see cref="Timer"/> purge are finished and if the
    /// object still exists in the game. If <see cref="Kill"/> immediately makes the object destroy, then it won't be
    /// called.
    /// </summary>
    public virtual void SoftDestroy()
    {
        this.enabled = false;

        if (_movement != null)
        {
            _movement.SpeedIntensity = 1.0f;
        }

        // The running attack is cancelled and its handler detached, so a late completion cannot
        // restart selection.
        if (ImpState != EImpState.Invalid && _attacks.ContainsKey(ImpState) == true)
        {
            _attacks[ImpState].ForceCancel();
            _attacks[ImpState].OnAttackComplete -= OnAttackComplete;
        }

        _canAttack = true;
        _returnToMaggy.OnAttackComplete -= ReturnCompleted;
        ImpState = EImpState.Invalid;
        // This makes any later SelectAttack a no-op until the next EarlyInitialize.
        _inactive = true;
        OnSoftDestroy?.Invoke();
    }

    #endregion
}
