/*
 * Runs the boss as an alternating loop. A random available movement from _movementStates runs
 * first; its completion picks a random available attack from _attacks, whose completion picks a
 * movement again, and _lastState holds whichever is running. Initialization also requests
 * _dumpsterCount dumpsters from the pool around the boss. When a PaceController exists, it listens
 * to the beat, where one counter enables a random disabled dumpster and another fires every
 * enabled one. OnDeath cancels the running state, destroys the dumpsters, stops listening to beats
 * and clears _target, which halts both selection methods.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class War : Boss
{
    #region Fields

    [Header("Attack Parameters")]
    [SerializeField]
    private Dictionary<EWarState, BossAttack> _movementStates = new Dictionary<EWarState, BossAttack>();

    [SerializeField]
    private Dictionary<EWarState, BossAttack> _attacks = new Dictionary<EWarState, BossAttack>();

    [Header("Dumpster Fire Parameters")]

    [SerializeField]
    private int _dumpsterCount = 5;

    [SerializeField]
    [Tooltip("This is only taken as Beat")]
    private BeatSecondVariable _dumpsterTriggerCooldown = new BeatSecondVariable(4.0f, true);

    [SerializeField]
    [Tooltip("This is only taken as Beat")]
    private BeatSecondVariable _dumpsterEnableCooldown = new BeatSecondVariable(15.0f, true);

    [SerializeField]
    private float _dumpsterDistance = 10.0f;

    [SerializeField]
    private PoolableObjectReference _dumpsterFireReference;

    /// <summary>
    /// Beats left before the next dumpster is enabled; the event fires when this countdown drops
    /// below zero.
    /// </summary>
    private int _remainingBeatUntillDumpsterEnable;

    private int _remainingBeatUntillDumpsterTrigger;

    private Transform _target;

    private EWarState _lastState;

    private int _difficulty;

    /// <summary>
    /// Filled by OnDumpsterSpawned as the pool delivers each dumpster.
    /// </summary>
    private List<Dumpster> _spawnedDumpsters = new List<Dumpster>();

    #endregion

    #region MonoBehaviour

    /// <summary>
    /// The beat listener is also removed here, so it is dropped even if the boss is destroyed
    /// without OnDeath.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (PaceController.Instance != null)
        {
            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        }
    }

    #endregion

    /// <summary>
    /// Picks uniformly among dumpsters that are not enabled; when every dumpster is enabled, it
    /// does nothing.
    /// </summary>
    private void EnableRandomDumpster()
    {
        List<int> unavailableDumpsters = new List<int>();

        for (int i = 0; i < _spawnedDumpsters.Count; i++)
        {
            if (_spawnedDumpsters[i].IsEnabled == false)
            {
                unavailableDumpsters.Add(i);
            }
        }

        if (unavailableDumpsters.Count > 0)
        {
            int selected = Random.Range(0, unavailableDumpsters.Count);
            _spawnedDumpsters[unavailableDumpsters[selected]].EnableDumpster(true);
        }
    }

    #region Initialization Life-Cycle

    protected override void Initialize_Internal(InitializationContext initContext)
    {
        // base runs first, then target, difficulty and position are taken from a boss context.
        // Otherwise they keep their previous values, and a null _target makes SelectMovementState
        // below do nothing.
        base.Initialize_Internal(initContext);
        
        if (initContext is EnemyBossContext context)
        {
            _target = context.Target;
            _difficulty = context.Difficulty;
            transform.position = context.Position;
        }

        Vector2 spawnPoint = Vector2.zero;

        for (int i = 0; i < _dumpsterCount; i++)
        {
            // The Vector3 position becomes a Vector2, dropping z, and each dumpster is offset from
            // it.
            spawnPoint = transform.position;

            ECardinalDirection cardinal = ECardinalDirection.Invalid;

            switch (i)
            {
                case 0:
                    // Example: with the boss at (0, 0) and a distance of 10, dumpster 0 sits at
                    // (0, 10).
                    spawnPoint += Vector2.up * _dumpsterDistance;
                    cardinal = ECardinalDirection.North;
                    break;

                case 1:
                    spawnPoint += Vector2.right * _dumpsterDistance;
                    cardinal = ECardinalDirection.East;
                    break;

                case 2:
                    spawnPoint += Vector2.down * _dumpsterDistance;
                    cardinal = ECardinalDirection.South;
                    break;

                case 3:
                    spawnPoint += Vector2.left * _dumpsterDistance;
                    cardinal = ECardinalDirection.West;
                    break;

                default:
                    break;
            }

            // Each dumpster arrives through OnDumpsterSpawned, which adds it to the list in a
            // disabled state.
            PooledObjects.Instance.AcquireObject(_dumpsterFireReference, new DumpsterContext(gameObject, spawnPoint,
                this, cardinal), OnDumpsterSpawned);
        }

        SelectMovementState();

        if (PaceController.Instance != null)
        {
            PaceController.Instance.BeatEvent.AddListener(OnBeat);
            // This enables a dumpster only if OnDumpsterSpawned has already added at least one by
            // now.
            EnableRandomDumpster();
            // Durations given in seconds are converted with GetOtherUnit and truncated to whole
            // beats; for example, 15.9 beats becomes 15.
            _remainingBeatUntillDumpsterEnable = _dumpsterEnableCooldown.IsInBeats ? (int)_dumpsterEnableCooldown.Duration : (int)_dumpsterEnableCooldown.GetOtherUnit().Duration;
            _remainingBeatUntillDumpsterTrigger = _dumpsterTriggerCooldown.IsInBeats ? (int)_dumpsterTriggerCooldown.Duration : (int)_dumpsterTriggerCooldown.GetOtherUnit().Duration;
        }
    }

    /// <summary>
    /// Each counter starts at N beats and fires when decremented below zero, then adds N back. With
    /// N = 4, the first firing lands on beat 5 and later ones every 4 beats. With N = 0, the
    /// counter stays at -1 after one firing, and the &gt;= 0 guard stops it.
    /// </summary>
    private void OnBeat()
    {
        if (_remainingBeatUntillDumpsterEnable >= 0)
        {
            _remainingBeatUntillDumpsterEnable--;

            if (_remainingBeatUntillDumpsterEnable < 0)
            {
                EnableRandomDumpster();
                // Adding to the negative value, for example -1 + 4 = 3, makes every later period
                // exactly N beats.
                _remainingBeatUntillDumpsterEnable += _dumpsterEnableCooldown.IsInBeats ? (int)_dumpsterEnableCooldown.Duration : (int)_dumpsterEnableCooldown.GetOtherUnit().Duration;
            }
        }

        if (_remainingBeatUntillDumpsterTrigger >= 0)
        {
            _remainingBeatUntillDumpsterTrigger--;

            if (_remainingBeatUntillDumpsterTrigger < 0)
            {
                foreach (Dumpster dumpster in _spawnedDumpsters)
                {
                    if (dumpster.IsEnabled == true)
                    {
                        dumpster.ActivateDumpster();
                    }
                }

                _remainingBeatUntillDumpsterTrigger += _dumpsterTriggerCooldown.IsInBeats ? (int)_dumpsterTriggerCooldown.Duration : (int)_dumpsterTriggerCooldown.GetOtherUnit().Duration;
            }
        }
    }

    private void OnDumpsterSpawned(ManuallyInitialized spawnedDumpster)
    {
        // Dumpsters start disabled; EnableRandomDumpster turns them on one at a time.
        if (_spawnedDumpsters != null && spawnedDumpster.TryGetComponent(out Dumpster dumpster) == true)
        {
            _spawnedDumpsters.Add(dumpster);
            dumpster.EnableDumpster(false);
        }
    }

    #endregion

    #region Life-Cycle Functions

    protected override void OnDeath(GameObject lastOrigin)
    {
        // _lastState may name either a movement or an attack, so both dictionaries are checked and
        // the matching handler is detached.
        if (_movementStates.ContainsKey(_lastState) == true)
        {
            _movementStates[_lastState].ForceCancel();
            _movementStates[_lastState].OnBossAttackComplete -= OnMoveComplete;
        }

        if (_attacks.ContainsKey(_lastState) == true)
        {
            _attacks[_lastState].ForceCancel();
            _attacks[_lastState].OnBossAttackComplete -= OnAttackComplete;
        }

        _lastState = EWarState.Invalid;
        _target = null;

        foreach (Dumpster dumpster in _spawnedDumpsters)
        {
            dumpster.DestroyDumpster();
        }

        // The list is cleared so the next initialization fills it with fresh dumpsters only.
        _spawnedDumpsters.Clear();

        if (PaceController.Instance != null)
        {
            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        }

        base.OnDeath(lastOrigin);
    }

    /// <summary>
    /// Completions alternate: the end of an attack selects a movement, and the end of a movement
    /// selects an attack.
    /// </summary>
    private void OnAttackComplete()
    {
        if (_attacks.ContainsKey(_lastState) == true)
        {
            _attacks[_lastState].OnBossAttackComplete -= OnAttackComplete;
        }

        SelectMovementState();
    }

    private void OnMoveComplete()
    {
        if (_movementStates.ContainsKey(_lastState) == true)
        {
            _movementStates[_lastState].OnBossAttackComplete -= OnMoveComplete;
        }

        SelectAttackState();
    }

    private void SelectMovementState()
    {
        // A null target, as after OnDeath, ends the loop here.
        if (_target == null)
        {
            return;
        }

        List<EWarState> availableStates = new List<EWarState>();

        foreach (KeyValuePair<EWarState, BossAttack> state in _movementStates)
        {
            if (state.Value.IsAvailable() == true)
            {
                availableStates.Add(state.Key);
            }
        }

        if (availableStates.Count > 0)
        {
            int selected = Random.Range(0, availableStates.Count);
            _lastState = availableStates[selected];
            _movementStates[_lastState].StartAttack(_target, _difficulty);
            _movementStates[_lastState].OnBossAttackComplete += OnMoveComplete;
        }
        else
        {
            Peldedex.Logs.Log.PostError("No Movement available, attempting to force move to player");
            // MoveToPlayerClose must be a key in _movementStates for this fallback.
            _lastState = EWarState.MoveToPlayerClose;
            _movementStates[_lastState].StartAttack(_target, _difficulty);
            _movementStates[_lastState].OnBossAttackComplete += OnMoveComplete;
        }
    }

    private void SelectAttackState()
    {
        if (_target == null)
        {
            return;
        }

        List<EWarState> availableStates = new List<EWarState>();

        foreach (KeyValuePair<EWarState, BossAttack> state in _attacks)
        {
            if (state.Value.IsAvailable() == true)
            {
                availableStates.Add(state.Key);
            }
        }

        if (availableStates.Count > 0)
        {
            int selected = Random.Range(0, availableStates.Count);
            _lastState = availableStates[selected];
            _attacks[_lastState].StartAttack(_target, _difficulty);
            _attacks[_lastState].OnBossAttackComplete += OnAttackComplete;
        }
        else
        {
            // With no attack available, the boss moves again instead of waiting.
            SelectMovementState();
        }
    }

    #endregion
}
