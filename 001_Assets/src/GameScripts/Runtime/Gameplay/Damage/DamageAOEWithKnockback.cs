/*
 * Knockback area effect that also deals the Damage stat as physical damage, set after the base
 * knockback setup and enabled straight away.
 */
using UnityEngine;

public class DamageAOEWithKnockback : KnockBackAOE
{
    public override void Initialize(InitializationContext context)
    {
        base.Initialize(context);
        
        var aoeDamageContext = context as DamageContext;

        if(aoeDamageContext != null)
        {
            _damageData.PhysicalDamage = (aoeDamageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Damage) +
                         aoeDamageContext.DynamicStats.GetStat(EWeaponStatType.Damage)).GetAmount();
        }

        enabled = true;
    }
}
