/*
 * A base for enemy attacks with a beat-based cooldown. _cooldownRoutine is non-null while the
 * cooldown runs.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public abstract class EnemyCooldownAttack : EnemyAttack
{
    [Header("Cooldown")]
    [SerializeField] protected BeatSecondVariable _cooldown = new(5f);
    protected Coroutine _cooldownRoutine;

    protected IEnumerator Cooldown()
    {
        // A zero cooldown finishes immediately, without waiting.
        if (_cooldown == 0f)
        {
            _cooldownRoutine = null;
            yield break;
        }
        yield return new WaitForBeatSeconds(_cooldown);
        _cooldownRoutine = null;
    }

    public override void ForceCancel()
    {
        TryCancel();

        // Stops the cooldown through the shared coroutine runner so the attack is no longer
        // cooling down, but only when that runner still exists.
        if (CoroutinesForNonBehaviours.Instance != null && _cooldownRoutine != null)
        {
            CoroutinesForNonBehaviours.StopThisCoroutine(_cooldownRoutine);
            _cooldownRoutine = null;
        }
    }
}
