/*
 * Fires one projectile from the spawn point toward the target on each start, launches it through
 * the pool's callback, and reports completion right away. It counts as instant and always
 * available, and cancelling does nothing but return true.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class HarpVolleyHomingAttack : EnemyAttack
{
    [Header("Attack Parameters")]
    [SerializeField] private PoolableObjectReference _projectile;
    [SerializeField] private InitialStats _stats;
    [SerializeField] private Transform _bulletSpawnPoint;

    private Transform _target;
    
    public override bool IsAvailable()
    {
        return true;
    }

    public override void StartAttack(Transform target, int difficulty = 0)
    {
        enabled = true; 
        _target = target;

        SpawnProjectile();
    }

    private void SpawnProjectile()
    {
        // The context carries empty stat modifications and an aim point one unit from the spawn
        // point. Shoot runs when the pool provides the object.
        PooledObjects.Instance.AcquireObject(_projectile,
            new ProjectileContext(gameObject, _bulletSpawnPoint.position, Quaternion.identity, 
                null, _stats, new StatModifications<EWeaponStatType>(
                    new Dictionary<EWeaponStatType, BaseStat>()),
                _target, GetTargetPosition()), Shoot);
        
        // Completion is raised as soon as the projectile is requested.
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
    /// Example: spawn at (0,0) and target at (3,4) give direction (0.6,0.8) and return (0.6,0.8).
    /// If the target sits on the spawn point, Normalize yields zero and the spawn point itself is
    /// returned.
    /// </summary>
    private Vector2 GetTargetPosition()
    {
        Vector3 direction = _target.position - _bulletSpawnPoint.position; // Direction to the target
        
        direction.Normalize();
        
        return _bulletSpawnPoint.position + direction;
    }

    public override bool TryCancel()
    {
        return true;
    }

    public override bool IsInstant()
    {
        return true;
    }
}
