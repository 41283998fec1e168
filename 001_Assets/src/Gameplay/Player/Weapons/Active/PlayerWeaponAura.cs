/*
 * Spawns a pooled area effect at the hero with the hero as its parent transform, and detonates it
 * as soon as it is shot.
 */
using UnityEngine;
using UnityEngine.Events;

public class PlayerWeaponAura : PlayerActive
{
    public override void AquireDamage(Vector2 target, Transform hero, UnityAction<PlayerActive, ManuallyInitialized> callback)
    {
        base.AquireDamage(target, hero, callback);
        OnUse?.Invoke(null, hero.position, Quaternion.identity);

        // The pooled object is handed back through the callback once it has been acquired.
        DamageContext Context = new DamageContext(gameObject, (Vector2)hero.position, Quaternion.identity, hero, _stats, _dynamicStatBuffs);
        PooledObjects.Instance.AcquireObject(_damageReference, Context, (manualInit) =>
        {
            callback?.Invoke(this, manualInit);
        });
    }

    public override Damage Shoot(ManuallyInitialized damage, Vector2 target, Transform hero)
    {
        // Only objects carrying an AOE component explode; OnPostShoot fires either way.
        if(damage != null && damage.TryGetComponent(out AOE explosion))
        {
            explosion.Explose();
            OnPostShoot?.Invoke(this);
            return explosion;
        }
        OnPostShoot?.Invoke(this);
        return null;
    }
}
