/*
 * Keeps the enemy idle for a random span between two beat-or-second bounds, then reports
 * completion and starts the inherited cooldown. StartAttack picks the span and runs Idle on the
 * shared CoroutinesForNonBehaviours host rather than on this component. IsAvailable stays false
 * while either _idleRoutine or _cooldownRoutine is set.
 */
using System.Collections;
using UnityEngine;

public class EnemyIdleAttack : EnemyCooldownAttack
{
    [Header("Attack Parameters")]
    [SerializeField] private BeatSecondVariable _minIdleTime = new(2);
    [SerializeField] private BeatSecondVariable _maxIdleTime = new(20);
    private BeatSecondVariable _idleTime;
    private Coroutine _idleRoutine;

    public override bool IsAvailable() => _idleRoutine == null && _cooldownRoutine == null;

    public override void StartAttack(Transform target, int difficulty = 0)
    {
        // When the bounds use different units, the max is passed through GetOtherUnit before the
        // random pick, and the result takes _minIdleTime's unit.
        if (_minIdleTime.IsInBeats != _maxIdleTime.IsInBeats)
            _idleTime = new BeatSecondVariable(Random.Range(_minIdleTime, _maxIdleTime.GetOtherUnit()), _minIdleTime);
        else
            _idleTime = new BeatSecondVariable(Random.Range(_minIdleTime, _maxIdleTime), _minIdleTime);

        _idleRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(Idle());
    }

    private IEnumerator Idle()
    {
        yield return new WaitForBeatSeconds(_idleTime);
        // Cleared before the completion callback, so the idle phase counts as finished; the
        // cooldown started next keeps IsAvailable false while _cooldownRoutine is set.
        _idleRoutine = null;
        OnAttackComplete?.Invoke();
        _cooldownRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(Cooldown());
    }

    private void OnDestroy()
    {
        if (GameState.IsInShutdown)
            return;

        ForceCancel();
    }

    public override bool TryCancel()
    {
        // Stopping is skipped when the host no longer exists, but the handle is cleared either way
        // and the cancel reports success.
        if (CoroutinesForNonBehaviours.Instance != null && _idleRoutine != null)
            CoroutinesForNonBehaviours.StopThisCoroutine(_idleRoutine);

        _idleRoutine = null;
        return true;
    }

    public override bool IsInstant() => false;
}
