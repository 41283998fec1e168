/*
 * Extends the move-to-target attack with a damage zone that is switched on when the attack starts
 * and off when the move ends or is cancelled. Move holds MoveToTarget for _moveDuration beats,
 * then restores the earlier pattern, clears _moveRoutine and raises the completion event.
 */
using System.Collections;
using UnityEngine;

public class MoveToTargetAndDamageAttack : MoveToTargetAttack
{
    [Header("Attack Parameters")]
    [SerializeField] protected GameObject _damageZone;

    public override void StartAttack(Transform target, int version)
    {
        base.StartAttack(target, version);

        if (_damageZone != null)
        {
            _damageZone.SetActive(true);
        }
    }

    protected override IEnumerator Move()
    {
        _initialPattern = _boss.Movement.MovementPattern;
        _boss.Movement.ChangeMovementType(EMovementPattern.MoveToTarget);
        yield return new WaitForBeatSeconds(_moveDuration);
        _boss.Movement.ChangeMovementType(_initialPattern);
        if (_damageZone != null)
        {
            _damageZone.SetActive(false);
        }
        _moveRoutine = null;
        OnBossAttackComplete?.Invoke();
    }

    public override void ForceCancel()
    {
        base.ForceCancel();
        if (_damageZone != null)
        {
            _damageZone.SetActive(false);
        }
    }
}
