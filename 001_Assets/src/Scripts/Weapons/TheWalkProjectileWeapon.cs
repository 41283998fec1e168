/*
 * Spawner that fires one pooled projectile from each spawn point and then releases itself.
 * EarlyInitialize places and parents it from a DamageContext and keeps that context for Fire. Each
 * projectile is launched in OnProjectileSpawned. SoftDestroy drops the context and restores the
 * parent recorded in PrepareForUsage.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(ManuallyInitialized))]
public class TheWalkProjectileWeapon : MonoBehaviour, IUseManualInitialization
{
    [SerializeField]
    private List<Transform> _spawnPoints = new List<Transform>();
    [SerializeField]
    private PoolableObjectReference _projectile;

    private Transform _parent;
    private ManuallyInitialized _manuallyInitialized;
    private DamageContext _damageContext;

    private const int Z_ROTATION_EULER = 45;

    /// <summary>
    /// Needs the DamageContext from EarlyInitialize; after SoftDestroy that context is null.
    /// </summary>
    public void Fire()
    {
        Transform target = null;
        Vector2 queuedTarget = Vector2.down;
        if (Hero.Instance != null)
        {
            target = Hero.Instance.transform;
        }
        foreach (Transform point in _spawnPoints)
        {
            Vector2 directionOriented = queuedTarget;
            // Points right of this object rotate down by -45 degrees to (-0.71, -0.71), and points
            // on the left rotate by 45 degrees to (0.71, -0.71), so the shots angle inward and
            // down.
            if (point.position.x > transform.position.x)
            {
                directionOriented = Quaternion.Euler(0, 0, -Z_ROTATION_EULER) * directionOriented;
            }
            else
            {
                directionOriented = Quaternion.Euler(0, 0, Z_ROTATION_EULER) * directionOriented;
            }
            // The direction becomes a world position one unit from the spawn point. It is passed
            // to the projectile along with the hero as target when one exists.
            directionOriented += (Vector2)point.transform.position;
            PooledObjects.Instance.AcquireObject(_projectile, new ProjectileContext(_damageContext.SourceObject, point.position, Quaternion.identity, null, _damageContext.LinkedStats, _damageContext.DynamicStats, target, directionOriented), OnProjectileSpawned);
        }
        _manuallyInitialized.SoftDestroy();
    }

    private void OnProjectileSpawned(ManuallyInitialized spawnedProjectile)
    {
        if (spawnedProjectile.TryGetComponent(out Projectile projectileComponent))
        {
            projectileComponent.Launch();
        }
    }

    public virtual void EarlyInitialize(InitializationContext context)
    {   
        if (context is DamageContext damageContext)
        {
            transform.SetPositionAndRotation(damageContext.Position, damageContext.Rotation);
            transform.parent = damageContext.Parent;
            _damageContext = damageContext;
        }   
        if (_manuallyInitialized == null)
        {
            _manuallyInitialized = GetComponent<ManuallyInitialized>();
        }
    }

    public virtual void Initialize(InitializationContext context)
    {
    }

    public virtual void LateInitialize(InitializationContext context)
    {
    }

    public virtual void PrepareForUsage()
    {
        // Records the parent held at preparation so SoftDestroy can undo the reparenting done in
        // EarlyInitialize.
        _parent = transform.parent;
        _manuallyInitialized = GetComponent<ManuallyInitialized>();
    }

    public virtual void SoftDestroy()
    {
        _damageContext = null;
        transform.SetParent(_parent);
        enabled = false;
    }
}
