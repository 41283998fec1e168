/*
 * Acts as a boss idle phase: it waits a random time between the minimum and maximum, then raises
 * completion. The routine handle doubles as the busy flag that IsAvailable reads.
 */
using System.Collections;
using UnityEngine;

public class IdleAttack : BossAttack
{
    [Header("Linked boss")]
    [SerializeField] private TheMeggy _boss;
    [Header("Attack Parameters")]
    [SerializeField] private BeatSecondVariable _minIdleTime = new (2);
    [SerializeField] private BeatSecondVariable _maxIdleTime = new(20);
    
    private BeatSecondVariable _idleTime;
    private Coroutine _idleRoutine;
    
    public override bool IsAvailable()
    {
        return _idleRoutine == null;
    }
    
    public override void StartAttack(Transform target, int version)
    {
        // Si les deux valeurs sont de différentes conversions, alors les deux on la conversion minimale.
        if (_minIdleTime.IsInBeats != _maxIdleTime.IsInBeats)
        {
            // GetOtherUnit puts the maximum in the minimum's unit so both bounds of the draw
            // match, and _minIdleTime is passed along with the drawn value.
            _idleTime = new BeatSecondVariable(
                Random.Range(_minIdleTime, _maxIdleTime.GetOtherUnit()),
                _minIdleTime);
        }
        else
        {
            _idleTime = new BeatSecondVariable(
                Random.Range(_minIdleTime, _maxIdleTime),
                _minIdleTime);

        }
        
        // IsAvailable reports false until Idle finishes or ForceCancel runs.
        _idleRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(Idle());
    }

    private IEnumerator Idle()
    {
        yield return new WaitForBeatSeconds(_idleTime);
        
        // Cleared before the completion event, so a listener that starts a new attack already sees
        // this one as available.
        _idleRoutine = null;
        OnBossAttackComplete?.Invoke();
    }

    public override void ForceCancel()
    {
        // Stops the wait without raising completion.
        if (CoroutinesForNonBehaviours.Instance != null && _idleRoutine != null)
        {
            CoroutinesForNonBehaviours.StopThisCoroutine(_idleRoutine);
            _idleRoutine = null;
        }
    }

    private void OnDestroy()
    {
        // Skips cancelling during shutdown.
        if (GameState.IsInShutdown)
            return;
        
        ForceCancel();
    }
}
