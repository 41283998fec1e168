/*
 * Moves the boss toward its target for a random duration between two bounds, then restores its
 * previous movement pattern and raises OnBossAttackComplete. While _moveRoutine is set, a run is
 * in progress; IsAvailable reports this, and ForceCancel stops the run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using UnityEngine.Events;

public class MoveToTargetAttack : BossAttack
{
    [Header("Linked boss")]
    [SerializeField] protected Enemy _boss;
    
    [Header("Attack Parameters")]
    [SerializeField] protected BeatSecondVariable _minMoveDuration = new BeatSecondVariable(2f);
    [SerializeField] protected BeatSecondVariable _maxMoveDuration = new BeatSecondVariable(20f);

    protected BeatSecondVariable _moveDuration;
    protected Coroutine _moveRoutine;
    protected EMovementPattern _initialPattern;

    public override bool IsAvailable()
    {
        return _moveRoutine == null;
    }

    public override void StartAttack(Transform target, int version)
    {
        // When the bounds use different units, the maximum is converted to the other unit, so both
        // bounds are in the minimum's unit; for example, a minimum of 2 beats with a maximum of 20
        // seconds draws in beats.
        if(_minMoveDuration.IsInBeats != _maxMoveDuration.IsInBeats)
        {
            _moveDuration = new BeatSecondVariable(Random.Range((float)_minMoveDuration, (float)_maxMoveDuration.GetOtherUnit()), (bool)_minMoveDuration);
        }
        else
        {
            _moveDuration = new BeatSecondVariable(Random.Range((float)_minMoveDuration, (float)_maxMoveDuration), (bool)_minMoveDuration);
        }
        _moveRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(Move());
    }

    protected virtual IEnumerator Move()
    {
        _initialPattern = _boss.Movement.MovementPattern;
        _boss.Movement.ChangeMovementType(EMovementPattern.MoveToTarget);
        yield return new WaitForBeatSeconds(_moveDuration);
        _boss.Movement.ChangeMovementType(_initialPattern);
        _moveRoutine = null;

        OnBossAttackComplete?.Invoke();
    }

    public override void ForceCancel()
    {
        // Stops the routine only while the runner instance exists; the reference is cleared either
        // way.
        if(CoroutinesForNonBehaviours.Instance != null && _moveRoutine != null)
        {
            CoroutinesForNonBehaviours.StopThisCoroutine(_moveRoutine);
        }
        _moveRoutine = null;
        
        if(_initialPattern != EMovementPattern.Invalid)
        {
            _boss.Movement.ChangeMovementType(_initialPattern);
        }
    }

    protected virtual void OnDestroy()
    {
        // Shutdown skips the cancel; otherwise destruction stops the move and restores the
        // recorded pattern.
        if(GameState.IsInShutdown)
        {
            return;
        }
        ForceCancel();
    }
}
