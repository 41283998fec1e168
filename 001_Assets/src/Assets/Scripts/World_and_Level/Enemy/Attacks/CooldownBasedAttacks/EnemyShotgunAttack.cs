/*
 * Fires a fan of pooled projectiles from a spawn point toward the target and reports completion
 * within the same call. Start fixes the projectile count from the buffed stats and derives the fan
 * spacing. StartAttack stores the target and acquires each projectile with an aim point from
 * GetTargetPosition. Shoot launches each one once the pool hands it over.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class EnemyShotgunAttack : EnemyAttack
{
    [Header("Attack Parameters")]
    [SerializeField] private float _coneAngleEuler = 45;
    [SerializeField] private PoolableObjectReference _projectile;
    [SerializeField] private InitialStats _stats;
    [SerializeField] private Transform _bulletSpawnPoint;
    private Transform _target;
    private int _projectileAmount;
    private float _angleBetweenEuler;
    private float _angleOffsetEuler;

    public override bool IsAvailable() => true;
    private void Start()
    {
        // The count is read only at Start, so later stat changes do not alter the fan.
        _projectileAmount = Mathf.FloorToInt(_stats.GetBuffedStat(EWeaponStatType.ProjectileCount).GetAmount());

        if (_projectileAmount <= 0)
            return;

        // With 45 degrees and 3 projectiles, the spacing is 15 and the offset is 15, so the shots
        // go at -15, 0 and +15 degrees. The fan spans spacing*(n-1), which is narrower than the
        // cone angle.
        _angleBetweenEuler = _coneAngleEuler / _projectileAmount;
        _angleOffsetEuler = _angleBetweenEuler * (_projectileAmount - 1) * 0.5f;
    }

    public override void StartAttack(Transform target, int difficulty = 0)
    {
        enabled = true;
        _target = target;
        SpawnProjectiles();
        OnAttackComplete?.Invoke();
    }

    private void SpawnProjectiles()
    {
        for (int i = 0; i < _projectileAmount; i++)
        {
            PooledObjects.Instance.AcquireObject(_projectile, new ProjectileContext(gameObject, _bulletSpawnPoint.position, 
                Quaternion.identity, null, _stats, new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>()), _target, GetTargetPosition(i)), Shoot);
        }
    }

    private void Shoot(ManuallyInitialized manuallyInitialized)
    {
        if (manuallyInitialized.TryGetComponent(out Projectile projectile))
        {
            projectile.Launch();
        }
    }

    private Vector2 GetTargetPosition(int index)
    {
        // The enemy-to-target vector is rotated about z, so each aim point sits at the target's
        // distance from the enemy, measured from the enemy rather than from the spawn point.
        Vector2 toTarget = _target.position - transform.position;
        float goalAngle = index * _angleBetweenEuler;
        return (Vector2)transform.position + (Vector2)(Quaternion.Euler(0, 0, (goalAngle) - _angleOffsetEuler) * toTarget);
    }

    public override bool TryCancel()
    {
        _target = null;
        return true;
    }

    public override bool IsInstant() => true;
}
