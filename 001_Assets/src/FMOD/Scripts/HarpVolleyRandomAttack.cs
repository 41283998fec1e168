/*
 * Sprays projectiles continuously once started. Update counts down and, at zero, fires a
 * projectile aimed at the target and turned by a random angle within plus or minus half of
 * _eulerAngle, then reloads the countdown from the HitInterval stat. TryCancel disables the
 * component and reloads the countdown, so a later start waits a full interval before its first
 * shot. Members are protected and virtual so subclasses can change spawning and launching.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class HarpVolleyRandomAttack : EnemyAttack
{
    [Header("Attack Parameters")]
    [SerializeField] protected PoolableObjectReference _projectile;
    [SerializeField] protected InitialStats _stats;
    [SerializeField] protected float _eulerAngle = 45;
    [SerializeField] protected Transform _bulletSpawnPoint;

    protected Transform _target;
    protected BeatSecondVariable _timeBetweenShots;
    protected float _timeToNextShot;
    protected float _halfAngle;

    protected void Awake()
    {
        // No target exists at load, so the component starts disabled and Update does not fire
        // until StartAttack enables it.
        if (_target == null)
        {
            enabled = false;
        }
    }

    public override bool IsAvailable()
    {
        return true;
    }

    public override void StartAttack(Transform target, int difficulty = 0)
    {
        enabled = true; 
        _target = target;
        // Example: a spread of 45 gives offsets between -22.5 and 22.5 degrees.
        _halfAngle = _eulerAngle * 0.5f;
        _timeBetweenShots = new BeatSecondVariable(_stats.GetBuffedStat(EWeaponStatType.HitInterval).GetAmount(), true);
    }

    protected virtual void Update()
    {
        // On the very first start the countdown is 0, so the first shot fires on the first frame.
        if (_timeToNextShot > 0)
        {
            _timeToNextShot -= Time.deltaTime;
        }
        else
        {
            SpawnProjectile();
            _timeToNextShot = (float)_timeBetweenShots.GetSeconds();
        }
    }

    protected virtual void SpawnProjectile()
    {
        PooledObjects.Instance.AcquireObject(_projectile,
            new ProjectileContext(gameObject, _bulletSpawnPoint.position, Quaternion.identity, 
                null, _stats, new StatModifications<EWeaponStatType>(
                    new Dictionary<EWeaponStatType, BaseStat>()),
                _target, GetTargetPosition()), Shoot);
    }

    protected virtual void Shoot(ManuallyInitialized manuallyInitialized)
    {
        if (manuallyInitialized.TryGetComponent(out Projectile projectile))
        {
            projectile.Launch();
        }
    }
    
    private Vector2 GetTargetPosition()
    {
        Vector2 direction = (Vector2)(_target.position - _bulletSpawnPoint.position); // Direction to the target
        direction.Normalize(); // Normalize direction for proper angle offset calculation.
        
        // Each shot draws a new offset, so shots scatter within the cone.
        float angleOffset = Random.Range(-_halfAngle, _halfAngle);
        
        // Adjust target position based on angle offset
        Vector2 spawnerPosition = (Vector2)_bulletSpawnPoint.position;
        // Rotates the unit direction about Z. Example: direction (1,0) with a 90 degree offset
        // aims at spawn plus (0,1).
        Vector2 targetPosition = spawnerPosition + (Vector2)(Quaternion.Euler(0, 0, angleOffset) * (Vector3)(direction));
        
        return targetPosition;
    }

    protected virtual void OnDestroy()
    {
        enabled = false;
    }

    public override bool TryCancel()
    {
        enabled = false; 
        _target = null; 
        // Reloading the full interval here delays the first shot of the next start.
        _timeToNextShot = (float)_timeBetweenShots.GetSeconds();
        return true;
    }

    public override bool IsInstant()
    {
        return false;
    }
}
