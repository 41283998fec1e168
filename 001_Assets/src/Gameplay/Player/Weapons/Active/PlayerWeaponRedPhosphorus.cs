/*
 * Fires beams from the hero in two opposite directions, and in four directions once its rarity
 * reaches a set threshold, playing a sound that matches which pattern was fired.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;

public class PlayerWeaponRedPhosphorus : PlayerActive
{
    /// <summary>
    /// Rarity at or above which the extra 90 and 270 degree beams are spawned; Mythic by default.
    /// </summary>
    [SerializeField]
    private ERarity _rarityToAddBeams = ERarity.Mythic;
    [SerializeField]
    private EventReference _unupgradedSFX;
    [SerializeField]
    private EventReference _upgradedSFX;

    public override void AquireDamage(Vector2 target, Transform hero, UnityAction<PlayerActive, ManuallyInitialized> callback)
    {
        base.AquireDamage(target, hero, callback);
        OnUse?.Invoke(null, hero.position, Quaternion.identity);

        DamageContext Context = new DamageContext(gameObject, (Vector2)hero.position, Quaternion.identity, hero, _stats, _dynamicStatBuffs);
        PooledObjects.Instance.AcquireObject(_damageReference, Context, (manualInit) =>
        {
            callback?.Invoke(this, manualInit);
        });

        // The second beam is rotated 180 degrees from the first, so the base pattern covers both
        // directions along one axis.
        DamageContext ContextTwo = new DamageContext(gameObject, (Vector2)hero.position, Quaternion.Euler(0, 0, 180), hero, _stats, _dynamicStatBuffs);
        PooledObjects.Instance.AcquireObject(_damageReference, ContextTwo, (manualInit) =>
        {
            callback?.Invoke(this, manualInit);
        });

        // The comparison uses enum order, so every rarity at or above the threshold gets the
        // four-beam pattern and the upgraded sound.
        if (Rarity >= _rarityToAddBeams)
        {

            DamageContext ContextThree = new DamageContext(gameObject, (Vector2)hero.position, Quaternion.Euler(0, 0, 90), hero, _stats, _dynamicStatBuffs);
            PooledObjects.Instance.AcquireObject(_damageReference, ContextThree, (manualInit) =>
            {
                callback?.Invoke(this, manualInit);
            });

            DamageContext ContextFour = new DamageContext(gameObject, (Vector2)hero.position, Quaternion.Euler(0, 0, 270), hero, _stats, _dynamicStatBuffs);
            PooledObjects.Instance.AcquireObject(_damageReference, ContextFour, (manualInit) =>
            {
                callback?.Invoke(this, manualInit);
            });
            // A sound is only played when its event reference is set in the inspector.
            if(!_upgradedSFX.IsNull) RuntimeManager.PlayOneShot(_upgradedSFX, transform.position);
        }
        else
        {
            if (!_unupgradedSFX.IsNull) RuntimeManager.PlayOneShot(_unupgradedSFX, transform.position);
        }
    }

    public override Damage Shoot(ManuallyInitialized damage, Vector2 target, Transform hero)
    {
        // OnPostShoot fires before the Beam check, so it runs even when null is returned.
        OnPostShoot?.Invoke(this);
        if (!damage.TryGetComponent(out Beam beam))
        {
            return null;
        }

        return beam;
    }
}
