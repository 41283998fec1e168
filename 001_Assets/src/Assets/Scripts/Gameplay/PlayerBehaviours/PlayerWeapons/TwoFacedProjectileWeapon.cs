/*
 * Adds a second volley to the base projectile attack once the weapon's rarity reaches a set
 * threshold. The second volley works out its own projectile count, spread angle and targets, and
 * it flips the shared move-direction modifier, so the fan sequence shoots the other way.
 */
using UnityEngine;
using UnityEngine.Events;

public class TwoFacedProjectileWeapon : PlayerProjectileWeapon
{
    [Header("TwoFaced Parameters")]
    [SerializeField] private ERarity _backShotRarity = ERarity.Epic;

    public override void AquireDamage(Vector2 target, Transform hero, UnityAction<PlayerActive, ManuallyInitialized> callback)
    {
        base.AquireDamage(target, hero, callback);

        // Rarities below the threshold fire only the base volley; by default that means Epic and
        // above get the extra one.
        if (Rarity < _backShotRarity)
            return;

        // Inverse Move Direction
        if (_sequenceType == EProjectileSequenceType.ShotgunFanMoveDirection)
            _moveDirectionModifier *= -1;

        // Adds the buffed base stat to the dynamic buff, then floors the total; for example, 2.7
        // gives 2 projectiles.
        int projectileCount = Mathf.FloorToInt((_stats.GetBuffedStat(EWeaponStatType.ProjectileCount) + _dynamicStatBuffs.GetStat(EWeaponStatType.ProjectileCount))
            .GetAmount());

        if (projectileCount <= 0)
            return;

        // Spreads the total angle evenly; for example, 90 over 3 projectiles gives 30 between
        // shots.
        if (_sequenceType == EProjectileSequenceType.SpreadOverAngle && projectileCount > 0) // Avoid NaN
            _angleBetweenEuler = _totalAngle / projectileCount;

        _target = GetTarget();
        if (_target == null && RequiresTarget)
        {
            return;
        }

        for (int i = 0; i < projectileCount; ++i)
        {
            if (_sequenceType == EProjectileSequenceType.RandomInRange || _sequenceType == EProjectileSequenceType.RandomDirectionAtRange)
            {
                // Random sequences pick a new target for each projectile.
                _target = GetTarget();
                if (_target == null && RequiresTarget)
                {
                    _moveDirectionModifier *= -1;
                    return;
                }
            }

            Vector2 spawnPosition = GetSpawnPosition(target, hero, i);

            OnUse?.Invoke(null, spawnPosition, Quaternion.identity);

            PooledObjects.Instance.AcquireObject(_damageReference, new ProjectileContext(
                gameObject,
                spawnPosition,
                Quaternion.identity,
                null,
                _stats,
                _dynamicStatBuffs, // Gain access to immediate stat changes from the weapon
                _target,
                GetTargetPosition(target, i, projectileCount)
            ), (manualInit) =>
            {
                callback?.Invoke(this, manualInit);
            });
        }

        // Flips the modifier sign again after the volley is spawned.
        _moveDirectionModifier *= -1;
    }
}
