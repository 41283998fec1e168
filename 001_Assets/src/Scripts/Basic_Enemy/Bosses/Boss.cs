/*
 * Defines the contract for a boss attack: an availability check, a start against a target with a
 * version number, a forced cancel, and a completion delegate for callers to listen to.
 */
using UnityEngine;

public abstract class BossAttack : MonoBehaviour
{
    #region Events and Delegates

    public delegate void OnBossAttackCompleteEvent();
    public OnBossAttackCompleteEvent OnBossAttackComplete;

    #endregion

    public abstract bool IsAvailable();

    public abstract void StartAttack(Transform target, int version);

    public abstract void ForceCancel();
}
