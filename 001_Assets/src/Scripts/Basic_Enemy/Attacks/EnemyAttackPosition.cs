/*
 * An instant enemy attack that requests one pooled projectile at the spawn point, aimed at the
 * target's current position, and launches it when the pool hands it over. Completion is reported
 * straight after the request, without waiting for the projectile.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyAttackPosition : EnemyAttack
{
    [Header("Attack Parameters")]
    [SerializeField] private PoolableObjectReference _projectile;
    [SerializeField] private InitialStats _stats;
    [SerializeField] private Transform _bulletSpawnPoint;

    private Transform _target;
    private int _projectileAmount;

    #region EnemyAttack Implementation

    public override bool IsAvailable()
    {
        return true;
    }

    #endregion

    private void Start()
    {
        _projectileAmount = Mathf.FloorToInt(_stats.GetBuffedStat(EWeaponStatType.ProjectileCount).GetAmount());
    }

    public override void StartAttack(Transform target, int difficulty = 0)
    {
        enabled = true;

        _target = target;

        // No parent is passed, so the projectile is not attached. The empty dynamic stats leave
        // only the linked stats in effect.
        PooledObjects.Instance.AcquireObject(_projectile, new ProjectileContext(gameObject,
            _bulletSpawnPoint.position, Quaternion.identity, null, _stats, new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>()),
            _target, _target.position), Shoot);
        OnAttackComplete?.Invoke();
    }

    private void Shoot(ManuallyInitialized manuallyInitialized)
    {
        if (manuallyInitialized.TryGetComponent(out Projectile projectile))
        {
            projectile.Launch();
        }
    }

    /// <summary>
    /// Only clears the target. A projectile already fired keeps flying.
    /// </summary>
    public override bool TryCancel()
    {
        _target = null;
        return true;
    }

    public override bool IsInstant()
    {
        return true;
    }
}
