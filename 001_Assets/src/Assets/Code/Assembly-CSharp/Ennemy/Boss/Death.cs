/*
 * Runs a boss that starts at most one attack per beat and waits for it to finish before picking
 * again. On each beat with a target, it unsubscribes from the beat and picks the close-range or
 * long-range table by distance. It then chooses a random available attack other than the last one,
 * starts it, and listens for its completion. Completion re-subscribes to the beat, so the next
 * beat starts the next attack. Death cancels the current attack and clears the selection.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
public class Death : Boss
{
    [SerializeField]
    [Header("Attack Parameters")]
    private Dictionary<EDeathState, BossAttack> _closeRangeAttacks = new Dictionary<EDeathState, BossAttack>();
    [SerializeField]
    private Dictionary<EDeathState, BossAttack> _longRangeAttacks = new Dictionary<EDeathState, BossAttack>();
    [SerializeField]
    private float _attackDistance = 5f;
    private Transform _target;
    private EDeathState _lastState;
    /// <summary>
    /// The vanish states pass 1 as the second StartAttack argument, and all other states pass 0.
    /// </summary>
    private bool ShouldVanish(EDeathState state)
    {
        switch (state)
        {
            case EDeathState.VanishAndDashClose:
            case EDeathState.VanishAndExplosionFar:
            case EDeathState.VanishAndReapFar:
            case EDeathState.VanishAndReapClose:
            case EDeathState.VanishAndSwingFar:
                return true;
            default:
                return false;
        }
    }
    protected override void Initialize_Internal(InitializationContext initContext)
    {
        base.Initialize_Internal(initContext);
        if (initContext is EnemyBossContext enemyBossContext)
        {
            _target = enemyBossContext.Target;
            base.transform.position = enemyBossContext.Position;
        }
        if (PaceController.Instance != null)
        {
            PaceController.Instance.BeatEvent.AddListener(OnBeat);
        }
    }
    protected override void OnDeath(GameObject lastOrigin)
    {
        // The same state key may appear in both tables, so each table is checked and cancelled on
        // its own.
        if (_closeRangeAttacks.ContainsKey(_lastState))
        {
            _closeRangeAttacks[_lastState].ForceCancel();
            _closeRangeAttacks[_lastState].OnBossAttackComplete -= OnAttackComplete;
        }
        if (_longRangeAttacks.ContainsKey(_lastState))
        {
            _longRangeAttacks[_lastState].ForceCancel();
            _longRangeAttacks[_lastState].OnBossAttackComplete -= OnAttackComplete;
        }
        if (PaceController.Instance != null)
        {
            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        }
        // Resetting to Invalid stops the last attack of this life from being excluded from the
        // first pick of the next.
        _lastState = EDeathState.Invalid;
        _target = null;
        base.OnDeath(lastOrigin);
    }
    /// <summary>
    /// Only the handler for _lastState is removed. Re-adding the beat listener lets the next beat
    /// choose a new attack.
    /// </summary>
    private void OnAttackComplete()
    {
        if (_closeRangeAttacks.ContainsKey(_lastState))
        {
            _closeRangeAttacks[_lastState].OnBossAttackComplete -= OnAttackComplete;
        }
        if (_longRangeAttacks.ContainsKey(_lastState))
        {
            _longRangeAttacks[_lastState].OnBossAttackComplete -= OnAttackComplete;
        }
        if (PaceController.Instance != null)
        {
            PaceController.Instance.BeatEvent.AddListener(OnBeat);
        }
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (PaceController.Instance != null)
        {
            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        }
    }
    private void OnBeat()
    {
        // With no target, nothing is removed, so selection is retried on every beat.
        if (!(_target == null))
        {
            if (PaceController.Instance != null)
            {
                // Removing the listener here stops new picks while the chosen attack runs.
                // OnAttackComplete adds it back.
                PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
            }
            bool isClose = Vector2.Distance(base.transform.position, _target.position) < _attackDistance;
            List<EDeathState> availableStates = new List<EDeathState>();
            if (isClose)
            {
                foreach (KeyValuePair<EDeathState, BossAttack> closeRangeAttack in _closeRangeAttacks)
                {
                    // The last state is skipped, so the same attack never runs twice in a row
                    // while another one is available.
                    if (closeRangeAttack.Key != _lastState && closeRangeAttack.Value.IsAvailable())
                    {
                        availableStates.Add(closeRangeAttack.Key);
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<EDeathState, BossAttack> longRangeAttack in _longRangeAttacks)
                {
                    if (longRangeAttack.Key != _lastState && longRangeAttack.Value.IsAvailable())
                    {
                        availableStates.Add(longRangeAttack.Key);
                    }
                }
            }
            if (availableStates.Count > 0)
            {
                // The integer Random.Range excludes its upper bound, so the index is always valid.
                int index = Random.Range(0, availableStates.Count);
                _lastState = availableStates[index];
                if (isClose)
                {
                    _closeRangeAttacks[_lastState].StartAttack(_target, ShouldVanish(_lastState) ? 1 : 0);
                    _closeRangeAttacks[_lastState].OnBossAttackComplete += OnAttackComplete;
                }
                else
                {
                    _longRangeAttacks[_lastState].StartAttack(_target, ShouldVanish(_lastState) ? 1 : 0);
                    _longRangeAttacks[_lastState].OnBossAttackComplete += OnAttackComplete;
                }
            }
            else
            {
                // The fallback always uses the close-range table, even when the target is far.
                // This requires _closeRangeAttacks to contain MoveToPlayerClose, or the indexer
                // throws KeyNotFoundException.
                _lastState = EDeathState.MoveToPlayerClose;
                _closeRangeAttacks[_lastState].StartAttack(_target, 0);
                _closeRangeAttacks[_lastState].OnBossAttackComplete += OnAttackComplete;
            }
        }
    }
}
