/*
 * Hits each damageable enemy collider as it enters the trigger, once per entry, and pushes it away
 * from the parent transform given in the context. Initialize reads damage, knockback and area from
 * the combined stats, scales the object to twice the area, then runs the base initialization.
 */
using UnityEngine;

/// <summary>
/// Big hitbox that will knockback inside.
/// </summary>
public class HolySword : Damage
{
    /// <summary>
    /// Acts as a radius: the object's x and y scale become twice this value, so 1.5 gives 3.
    /// </summary>
    protected float _area = 1f;

    protected Transform _knockbackOrigin;

    public override void Initialize(InitializationContext context)
    {
        DamageContext damageContext = context as DamageContext;
        if (damageContext != null)
        {
            _damageData.PhysicalDamage = (damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Damage) + damageContext.DynamicStats.GetStat(EWeaponStatType.Damage)).GetAmount();
            _damageData.KnockbackForce = (damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Knockback) + damageContext.DynamicStats.GetStat(EWeaponStatType.Knockback)).GetAmount();
            _area = (damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Area) + damageContext.DynamicStats.GetStat(EWeaponStatType.Area)).GetAmount();

            // Pushes are measured from this transform, not from the hitbox itself.
            _knockbackOrigin = damageContext.Parent;
        }

        transform.localScale = new Vector3(_area * 2f, _area * 2f, 1);
        base.Initialize(context);
    }

    /// <summary>
    /// Callback for 2D triggers.
    /// </summary>
    /// <param name="collision">Collision enter the trigger.</param>
    protected virtual void OnTriggerEnter2D(Collider2D collision)
    {
        // Tests the bit of the collider's layer in the enemy mask, then requires an IDamageable on
        // it.
        if (((_enemyLayer & (1 << collision.gameObject.layer)) != 0) && collision.TryGetComponent(out IDamageable damageable))
        {
            if(_damageData.KnockbackForce != 0)
            {
                // Written into the shared damage data, so each hit overwrites the previous
                // target's direction.
                _damageData.KnockbackDirection = (Vector2)(collision.transform.position - _knockbackOrigin.position).normalized;
            }
            OnPreHit?.Invoke(collision.ClosestPoint(transform.position));
            float totalDamage = damageable.TakeDamage(_damageData);
            OnHit?.Invoke(totalDamage);
        }
    }
}
