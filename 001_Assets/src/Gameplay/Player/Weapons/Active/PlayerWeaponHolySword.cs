/*
 * Spawns a pooled holy sword at the hero, optionally parented to the hero, and on shooting aims it
 * from the hero toward the target.
 */
using UnityEngine;
using UnityEngine.Events;

public class PlayerWeaponHolySword : PlayerActive
{
    [SerializeField]
    protected bool _parentToHero = true;

    public override void AquireDamage(Vector2 target, Transform hero, UnityAction<PlayerActive, ManuallyInitialized> callback)
    {
        base.AquireDamage(target, hero, callback);
        OnUse?.Invoke(null, hero.position, Quaternion.identity);
        Transform parentTransform = null;
        if(_parentToHero)
        {
            parentTransform = hero;
        }

        DamageContext Context = new DamageContext(gameObject, (Vector2)hero.position, Quaternion.identity, parentTransform, _stats, _dynamicStatBuffs);
        PooledObjects.Instance.AcquireObject(_damageReference, Context, (manualInit) =>
        {
            callback?.Invoke(this, manualInit);
        });
    }

    public override Damage Shoot(ManuallyInitialized damage, Vector2 target, Transform hero)
    {
        if (damage.TryGetComponent(out HolySword holySword))
        {
            // Only the z scale is reset to 1; x and y keep whatever scale the pooled object
            // already has.
            holySword.transform.localScale = new Vector3(holySword.transform.localScale.x, holySword.transform.localScale.y, 1);
            Vector3 delta = target - (Vector2)hero.position;
            // Atan2 takes x before y, giving the clockwise angle from up; the negation turns it
            // into a counterclockwise z rotation, so a target straight to the right gives -90 and
            // points the sword's up axis along +x.
            float angle = Mathf.Atan2(delta.x, delta.y) * Mathf.Rad2Deg;
            holySword.transform.rotation = Quaternion.Euler(0, 0, -angle);
            OnPostShoot?.Invoke(this);
            return holySword;
        }
        OnPostShoot?.Invoke(this);
        return null;
    }
}
