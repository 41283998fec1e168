/*
 * Extends Boss with a list of Imp helpers. They are hidden on initialization, shown idling once
 * the spawn coroutine finishes, and each is spawned with the boss context in ActivateBoss. Each
 * boss attack's completion re-enters SelectAttack, which starts the next state and releases the
 * imps. SummonImps recalls every imp, and each finished return increments AvailableImps, which
 * HasAllImpsAvailable compares with the imp count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TheMeggy : Boss
{
    #region Fields

    [Header("Meggy Parameters")]
    [SerializeField]
    private List<Imp> _imps = new List<Imp>();

    [Header("Attack Parameters")]
    [SerializeField]
    private Dictionary<EMeggyState, BossAttack> _bossAttacks = new Dictionary<EMeggyState, BossAttack>();

    [SerializeField]
    private GameObject _meggyCollision;

    private const string IDLE_ANIMATION = "Idle";

    private Transform _target;

    private EMeggyState _lastState;

    private int _difficulty;

    private int _availableImps;
    #endregion

    #region Properties

    /// <summary>
    /// Clamped to the range 0 to TotalImpAmount; with three imps, a fourth return callback leaves
    /// it at 3.
    /// </summary>
    public int AvailableImps
    {
        get
        {
            return _availableImps;
        }

        private set
        {
            _availableImps = Mathf.Clamp(value, 0, TotalImpAmount);
        }
    }

    public int TotalImpAmount
    {
        get
        {
            return _imps.Count;
        }
    }

    public bool HasAllImpsAvailable
    {
        get
        {
            return AvailableImps == TotalImpAmount;
        }
    }

    /// <summary>
    /// SelectAttack sets this true before starting the chosen attack and checks it afterwards. If
    /// it has become false by then, the imps are not released and AvailableImps keeps its count.
    /// </summary>
    public bool ImpsAreFree
    {
        get;
        set;
    }

    #endregion

    #region Initialization Life-Cycle

    protected override void Initialize_Internal(InitializationContext initContext)
    {
        foreach (Imp imp in _imps)
        {
            imp.gameObject.SetActive(false);
        }

        TheMeggyAnimation meggyAnimation = _animation as TheMeggyAnimation;

        if (meggyAnimation != null)
        {
            EnemyBossContext castedContext = initContext as EnemyBossContext;

            if ((castedContext != null))
            {
                // Mirrors when the target lies to the right of the spawn position, for example a
                // target at x 5 against a position at x 2.
                meggyAnimation.SetMirror(castedContext.Target.position.x > castedContext.Position.x);
            }
        }

        base.Initialize_Internal(initContext);
    }

    protected override IEnumerator Spawn()
    {
        yield return base.Spawn();
        
        // Manually set Imps active
        foreach (Imp imp in _imps)
        {
            imp.gameObject.SetActive(true);
            imp.Animation.SetAnimationUpdate(true);

            // Each imp is mirrored by the same rule as the boss, using the boss context's target
            // and position.
            if (_context != null)
            {
                imp.Animation.SetMirror(_context.Target.position.x > _context.Position.x);
            }

            imp.Animation.PlayAnimation(IDLE_ANIMATION, false);
        }
    }

    #endregion

    public override void ActivateBoss()
    {
        base.ActivateBoss();

        if (_context != null)
        {
            _target = _context.Target;
            // Position is read before the imp loop because each Imp.Spawn writes its own target
            // point into an EnemyBossContext it receives.
            transform.position = _context.Position;
            _difficulty = _context.Difficulty;
        }

        foreach (Imp imp in _imps)
        {
            // Animation updates switched on by the spawn coroutine are turned off before each imp
            // is spawned.
            imp.Animation.SetAnimationUpdate(false);
            imp.Spawn(_context);
        }

        // No imp counts as returned at the start of the fight.
        AvailableImps = 0;
        SelectAttack();
    }

    public void SetMeggyCollisionEnabled(bool setActive)
    {
        _meggyCollision.SetActive(setActive);
    }

    #region Comand API

    public void ShowImps()
    {
        foreach (Imp imp in _imps)
        {
            imp.Show();
        }
    }

    public void HideImps()
    {
        foreach (Imp imp in _imps)
        {
            imp.Hide();
        }
    }

    /// <summary>
    /// Each imp calls OnImpReturn once its return finishes, so when all have come back,
    /// AvailableImps equals TotalImpAmount.
    /// </summary>
    public void SummonImps()
    {
        foreach (Imp imp in _imps)
        {
            imp.Recall(OnImpReturn);
        }
    }

    #endregion

    #region Life-Cycle Functions

    private void OnImpReturn()
    {
        AvailableImps++;
    }

    /// <summary>
    /// The current attack is cancelled and detached before the imps are killed, so it cannot
    /// complete into SelectAttack after death. Afterwards, AvailableImps is set to the full count.
    /// </summary>
    protected override void OnDeath(GameObject lastOrigin)
    {
        if (_bossAttacks.ContainsKey(_lastState) == true)
        {
            _bossAttacks[_lastState].ForceCancel();
            _bossAttacks[_lastState].OnBossAttackComplete -= SelectAttack;
        }

        foreach (Imp imp in _imps)
        {
            imp.Kill();
        }

        _lastState = EMeggyState.Invalid;
        AvailableImps = _imps.Count;
        _target = null;

        base.OnDeath(lastOrigin);
    }

    private void SelectAttack()
    {
        ImpsAreFree = true;

        // The handler is detached from the previous attack so a later completion of it does not
        // call SelectAttack again.
        if (_bossAttacks.ContainsKey(_lastState) == true)
        {
            _bossAttacks[_lastState].OnBossAttackComplete -= SelectAttack;
        }

        List<EMeggyState> availableStates = new List<EMeggyState>();

        foreach (KeyValuePair<EMeggyState, BossAttack> state in _bossAttacks)
        {
            // Excluding _lastState keeps the same attack from running twice in a row, unless the
            // Idle fallback is reached.
            if (state.Key != _lastState && state.Value.IsAvailable() == true)
            {
                availableStates.Add(state.Key);
            }
        }

        // FlatPress is always followed by HarpVolley whenever HarpVolley is available.
        if (_lastState == EMeggyState.FlatPress && availableStates.Contains(EMeggyState.HarpVolley) == true)
        {
            _lastState = EMeggyState.HarpVolley;
            _bossAttacks[EMeggyState.HarpVolley].StartAttack(_target, _difficulty);
            _bossAttacks[EMeggyState.HarpVolley].OnBossAttackComplete += SelectAttack;
        }
        else if (availableStates.Count > 0)
        {
            int selected = Random.Range(0, availableStates.Count);
            _lastState = availableStates[selected];
            _bossAttacks[_lastState].StartAttack(_target, _difficulty);
            _bossAttacks[_lastState].OnBossAttackComplete += SelectAttack;
        }
        else
        {
            // Idle must be a key in _bossAttacks for this fallback.
            _lastState = EMeggyState.Idle;
            _bossAttacks[EMeggyState.Idle].StartAttack(_target, _difficulty);
            _bossAttacks[EMeggyState.Idle].OnBossAttackComplete += SelectAttack;
        }

        if (ImpsAreFree == true)
        {
            foreach (Imp imp in _imps)
            {
                imp.Release();
            }

            // The imps are released and the returned count is reset together.
            AvailableImps = 0;
        }
    }

    #endregion
}
