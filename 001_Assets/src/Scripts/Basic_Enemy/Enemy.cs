/*
 * Defines the contract for an enemy attack. By default ForceCancel just calls TryCancel and
 * ignores its result. IsInstant separates attacks that complete within StartAttack from those that
 * complete later through OnAttackComplete.
 */
using System;
using UnityEngine;

[Serializable]
public abstract class EnemyAttack : MonoBehaviour
{
    #region Delegates

    public delegate void OnAttackCompleteEvent();

    #endregion

    #region Events and Delegates

    public OnAttackCompleteEvent OnAttackComplete;

    #endregion

    public abstract bool IsAvailable();

    public abstract bool IsInstant();

    public abstract bool TryCancel();

    public abstract void StartAttack(Transform target, int difficulty = 0);

    public virtual void ForceCancel()
    {
        TryCancel();
    }
}
