/*
 * A weapon that, on each activation, drops pooled damage objects on random enemies found within
 * _range of itself. It fires either all at once or one per beat/second interval through a
 * coroutine. _shotEnemies records who has been hit during the current activation, so later shots
 * can avoid or repeat them. Each spawned object is passed to the caller's callback, and Shoot
 * later makes its AOE explode when damage is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.Events;

public class PlayerWeaponTargetedMortar : PlayerActive
{
    [SerializeField] protected bool _shouldDamage = true;
    [SerializeField] protected bool _useProjectileCount = true;
    [SerializeField] protected int _projectileCountOverride = 1;
    [SerializeField] protected float _range = 15f;
    /// <summary>
    /// _allowSameEnemy lets a shot pick an enemy already hit in this activation; _hasToBeSameEnemy
    /// makes every shot after the first reuse the first enemy.
    /// </summary>
    [SerializeField] protected bool _allowSameEnemy = false;
    [SerializeField] protected bool _hasToBeSameEnemy = false;

    private List<GameObject> _shotEnemies = new();

    private Coroutine _delayedFireRoutine;

    public override void AquireDamage(Vector2 target, Transform hero, UnityAction<PlayerActive, ManuallyInitialized> callback)
    {
        base.AquireDamage(target, hero, callback);

        int projectileCount = _projectileCountOverride;
        if (_useProjectileCount)
        {
            // The count is the base stat plus the weapon's dynamic buffs, floored: 2.7 gives 2
            // mortars. When _useProjectileCount is off this is skipped and
            // _projectileCountOverride is used.
            projectileCount = Mathf.FloorToInt((_stats.GetBuffedStat(EWeaponStatType.ProjectileCount) + _dynamicStatBuffs.GetStat(EWeaponStatType.ProjectileCount))
            .GetAmount());
        }

        BeatSecondVariable interval = new((_stats.GetBuffedStat(EWeaponStatType.ProjectileInterval) + _dynamicStatBuffs.GetStat(EWeaponStatType.ProjectileInterval)).GetAmount(), true);

        // Reset the shot enemies on aquire in case we need to spawn multiple mortars over time
        _shotEnemies = new List<GameObject>();

        // A volley still running from the previous activation is stopped, with a warning logged,
        // before the new one starts.
        if (null != _delayedFireRoutine)
        {
            StopCoroutine(_delayedFireRoutine);
            Log.PostWarning("CanceledShots");
            _delayedFireRoutine = null;
        }

        if (projectileCount <= 0)
            return;

        // A negative interval or a single shot fires everything this frame; an interval of exactly
        // 0 with several shots still takes the coroutine path.
        if (interval.GetSeconds() < 0 || projectileCount == 1)
        {
            for (int i = 0; i < projectileCount; i++)
            {
                FireMortar(target, callback);
            }
        }
        else
        {
            _delayedFireRoutine = StartCoroutine(FireAtInterval(interval, projectileCount, target, callback));
        }
    }

    private IEnumerator FireAtInterval(BeatSecondVariable interval, int projectileCount, Vector2 target, UnityAction<PlayerActive, ManuallyInitialized> callback)
    {
        // Fires before waiting, so the first mortar lands at once and the last wait comes after
        // the final shot. The field is cleared at the end so the next activation sees no running
        // volley.
        for (int i = 0; i < projectileCount; i++)
        {
            FireMortar(target, callback);
            yield return new WaitForBeatSeconds(interval);
        }

        _delayedFireRoutine = null;
    }

    private void FireMortar(Vector2 target, UnityAction<PlayerActive, ManuallyInitialized> callback)
    {

        // The target passed in is replaced by the chosen enemy's position. When no enemy is
        // available the shot is skipped, so a volley can produce fewer mortars than its count.
        Transform targetTransform = GetRandomTargetInRange();
        if (targetTransform == null) { return; }

        target = targetTransform.position;
        Vector2 spawnPosition = target;

        OnUse?.Invoke(null, spawnPosition, Quaternion.identity);

        PooledObjects.Instance.AcquireObject(_damageReference, new DamageContext(
            gameObject,
            spawnPosition,
            Quaternion.identity,
            null,
            _stats,
            _dynamicStatBuffs // Gain access to immediate stat changes from the weapon
        ), (manualInit) =>
        {
            callback?.Invoke(this, manualInit);
        });
    }

    protected Transform GetRandomTargetInRange()
    {
        if(_hasToBeSameEnemy && _shotEnemies.Count >= 1)
        {
            return _shotEnemies[0].transform;
        }

        // Candidates are collected with a circle overlap around this weapon, filtered by
        // _targetLayer.
        Collider2D[] _targets = Physics2D.OverlapCircleAll(transform.position, _range, (int)_targetLayer);
        if (_targets.Length == 0) { return null; }

        GameObject target = null;

        if (!_allowSameEnemy)
        {
            // Only enemies not yet in _shotEnemies are candidates: with 3 enemies in range and 5
            // shots, three mortars fire and the last two find no target.
            List<int> _validTargetsIndexes = new();

            // Prevent targeting the same enemies
            for (int i = 0; i < _targets.Length; i++)
            {
                if (!_shotEnemies.Contains(_targets[i].gameObject))
                {
                    _validTargetsIndexes.Add(i);
                }
            }

            if (_validTargetsIndexes.Count > 0)
            {
                int _indexRandomValidIndex = UnityEngine.Random.Range(0, _validTargetsIndexes.Count);
                int indexRandomTarget = _validTargetsIndexes[_indexRandomValidIndex];
                target = _targets[indexRandomTarget].gameObject;
            }
        }
        else
        {
            // Any enemy in range may be picked, and it is still appended to _shotEnemies, so the
            // list can hold repeats.
            int indexRandomTarget = UnityEngine.Random.Range(0, _targets.Length);
            target = _targets[indexRandomTarget].gameObject;
        }

        if(target != null)
        {
            _shotEnemies.Add(target);
            return target.transform;
        }
        else
        {
            return null;
        }
    }

    public override Damage Shoot(ManuallyInitialized damage, Vector2 target, Transform hero)
    {
        AOE aoe = null;
        // When _shouldDamage is off, TryGetComponent is never reached, so aoe stays null and Shoot
        // returns null even if the object has an AOE. OnPostShoot fires either way.
        if (_shouldDamage && damage.TryGetComponent(out aoe))
        {
            aoe.Explose();
        }

        OnPostShoot?.Invoke(this);
        return aoe;
    }
}
