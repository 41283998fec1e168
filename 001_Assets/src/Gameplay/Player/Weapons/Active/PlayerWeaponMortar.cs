/*
 * Scatters several unparented area strikes at random points around this weapon and detonates each
 * one when shot.
 */
using UnityEngine;
using UnityEngine.Events;

public class PlayerWeaponMortar : PlayerActive
{
    [SerializeField]
    private float _spawnRange = 10f;

    public override void AquireDamage(Vector2 target, Transform hero, UnityAction<PlayerActive, ManuallyInitialized> callback)
    {
        base.AquireDamage(target, hero, callback);
        // Static and dynamic projectile counts are summed and floored, so 2 plus 0.7 gives 2
        // strikes; zero or less returns before OnUse fires.
        int projCount = Mathf.FloorToInt((_stats.GetBuffedStat(EWeaponStatType.ProjectileCount) + _dynamicStatBuffs.GetStat(EWeaponStatType.ProjectileCount)).GetAmount());

        if (projCount <= 0)
        {
            return;
        }
        OnUse?.Invoke(null, hero.position, Quaternion.identity);

        for (int i = 0; i < projCount; i++)
        {
            // The incoming target is overwritten with a random point within _spawnRange of this
            // object's position, and each spawned strike invokes the callback separately.
            target = (Vector2)transform.position + Random.insideUnitCircle * _spawnRange;
            DamageContext Context = new DamageContext(gameObject, target, Quaternion.identity, null, _stats, _dynamicStatBuffs);
            PooledObjects.Instance.AcquireObject(_damageReference, Context, (manualInit) =>
            {
                callback?.Invoke(this, manualInit);
            });
        }
    }

    public override Damage Shoot(ManuallyInitialized damage, Vector2 target, Transform hero)
    {
        if (damage.TryGetComponent(out AOE explosion))
        {
            explosion.Explose();
            OnPostShoot?.Invoke(this);
            return explosion;
        }
        OnPostShoot?.Invoke(this);
        return null;
    }
}
