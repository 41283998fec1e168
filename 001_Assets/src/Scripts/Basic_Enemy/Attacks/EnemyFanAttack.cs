/*
 * Fires projectiles one at a time across _fireDuration, fanned over a cone around the target
 * position locked when the attack starts. Start computes spacing and offset once from
 * ProjectileCount. StartAttack sets the shot interval and starts the Shoot coroutine if it is not
 * already running. Completion is reported after the last shot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyFanAttack : EnemyAttack
{
    [Header("Attack Parameters")]
    [SerializeField] private PoolableObjectReference _projectile;
    [SerializeField] private InitialStats _stats;
    [SerializeField] private Transform _bulletSpawnPoint;
    [SerializeField] private float _coneAngleEuler = 45f;
    [SerializeField] private BeatSecondVariable _fireDuration = new(1f);

    private Transform _target;
    private Vector2 _lockedPosition;
    private int _projectileAmount;
    private float _timeBetweenShot;
    private float _angleBetweenEuler;
    private float _angleOffsetEuler;
    private Coroutine _shootRoutine;
    private WaitForSeconds _wait;

    #region EnemyAttack Implementation

    public override bool IsAvailable()
    {
        return true;
    }

    #endregion

    private void Start()
    {
        _projectileAmount = Mathf.FloorToInt(_stats.GetBuffedStat(EWeaponStatType.ProjectileCount).GetAmount());

        if (_projectileAmount <= 0)
        {
            return;
        }

        if (_projectileAmount == 1)
        {
            _angleBetweenEuler = 0f;
            _angleOffsetEuler = 0f;
            return;
        }

        // With 3 projectiles in a 45° cone, the spacing is 22.5 and the offset is 22.5, giving
        // angles of -22.5, 0 and 22.5. With 4 projectiles, the spacing is 15 and the offset is 15,
        // giving angles of -15, 0, 15 and 30.
        _angleBetweenEuler = _coneAngleEuler / (_projectileAmount - 1);
        _angleOffsetEuler = (_coneAngleEuler - ((_projectileAmount + 1) % 2) * _angleBetweenEuler) / 2;
    }

    public override void StartAttack(Transform target, int difficulty = 0)
    {
        enabled = true;

        _target = target;
        // For example, a 1 s duration with 4 projectiles gives 0.25 s between shots.
        _timeBetweenShot = (float)_fireDuration.GetSeconds() / _projectileAmount;
        _wait = new WaitForSeconds(_timeBetweenShot);

        if (_target != null)
        {
            // With no target, the previously locked position is kept.
            _lockedPosition = _target.position;
        }

        // A repeated call while firing does not restart the volley, but the shots still to come
        // use the new target and locked position.
        if (_shootRoutine == null)
        {
            _shootRoutine = StartCoroutine(Shoot());
            return;
        }
    }

    private IEnumerator Shoot()
    {
        for (int i = 0; i < _projectileAmount; i++)
        {
            SpawnProjectile(i);
            yield return _wait;
        }
        // Cleared before completion is invoked, so a handler can start a new volley.
        _shootRoutine = null;
        OnAttackComplete?.Invoke();
    }

    private void SpawnProjectile(int index)
    {
        PooledObjects.Instance.AcquireObject(_projectile, new ProjectileContext(gameObject, _bulletSpawnPoint.position, Quaternion.identity, null, _stats, new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>()), _target, GetTargetPosition(index)), Shoot);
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
        // Rotating the attacker-to-target offset keeps every shot at the same distance from the
        // attacker.
        Vector2 origin = _lockedPosition - (Vector2)transform.position;
        float angle = index * _angleBetweenEuler;

        return (Vector2)transform.position + (Vector2)(Quaternion.Euler(0, 0, angle - _angleOffsetEuler) * origin);
    }

    /// <summary>
    /// Stops the volley without raising OnAttackComplete.
    /// </summary>
    public override bool TryCancel()
    {
        if (_shootRoutine != null)
        {
            StopCoroutine(_shootRoutine);
            _shootRoutine = null;
        }
        _target = null;
        _lockedPosition = Vector2.zero;
        return true;
    }

    public override bool IsInstant()
    {
        return false;
    }
}
