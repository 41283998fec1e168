/*
 * Spawns a pooled laser parented to the hero and, when shot, rotates it so its up axis points from
 * the hero toward the target.
 */
using UnityEngine;
using UnityEngine.Events;

public class PlayerWeaponLaser : PlayerActive
{
    public override void AquireDamage(Vector2 target, Transform hero, UnityAction<PlayerActive, ManuallyInitialized> callback)
    {
        base.AquireDamage(target, hero, callback);
        OnUse?.Invoke(null, hero.position, Quaternion.identity);

        DamageContext Context = new DamageContext(gameObject, (Vector2)hero.position, Quaternion.identity, hero, _stats, _dynamicStatBuffs);
        PooledObjects.Instance.AcquireObject(_damageReference, Context, (manualInit) =>
        {
            callback?.Invoke(this, manualInit);
        });
    }

    public override Damage Shoot(ManuallyInitialized damage, Vector2 target, Transform hero)
    {
        if (damage.TryGetComponent(out Laser laser))
        {
            Vector3 delta = target - (Vector2)hero.position;
            // A target directly above gives 0, and one to the left gives -90 from Atan2, which the
            // negation turns into +90.
            float angle = Mathf.Atan2(delta.x, delta.y) * Mathf.Rad2Deg;
            laser.transform.rotation = Quaternion.Euler(0, 0, -angle);
            OnPostShoot?.Invoke(this);
            return laser;
        }
        OnPostShoot?.Invoke(this);
        return null;
    }
}
