/*
 * A weapon that spawns one pooled damage object at the hero's position on each activation,
 * ignoring the aim target. Shoot fires OnPostShoot and returns the object's DamagingArea, or null
 * when it has none.
 */
using UnityEngine;
using UnityEngine.Events;

public class PlayerWeaponUnhallowedGround : PlayerActive
{
    public override void AquireDamage(Vector2 target, Transform hero, UnityAction<PlayerActive, ManuallyInitialized> callback)
    {
        base.AquireDamage(target, hero, callback);

        OnUse?.Invoke(null, hero.position, Quaternion.identity);

        // The hero position is cast to Vector2, dropping its z.
        PooledObjects.Instance.AcquireObject(_damageReference, new DamageContext(gameObject,
                (Vector2)hero.position,
                Quaternion.identity,
                null,
                _stats,
                _dynamicStatBuffs), (manualInit) =>
                {
                    callback?.Invoke(this, manualInit);
                });

    }

    public override Damage Shoot(ManuallyInitialized damage, Vector2 target, Transform hero)
    {
        OnPostShoot?.Invoke(this);

        return damage.TryGetComponent<DamagingArea>(out DamagingArea area) ? area : null;
    }
}
