/*
 * Area that takes its radius, status flags and lifetime from the weapon's buffed stats and
 * explodes at that stored radius whatever range it is asked for.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class StatusSpreadArea : AOE
{
    public override void Initialize(InitializationContext context)
    {        
        if (context is DamageContext damageContext)
        {
            _area = damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Area).GetAmount();
            // The stat's float amount is cast to int and then read as a status flag set.
            _damageData.StatusTypes = (EStatusType)(int)damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.StatusTypes).GetAmount();
            _lifeTime = new BeatSecondVariable(damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Lifetime).GetAmount(), true);
            _lifeTime = _lifeTime.GetOtherUnit();
        }
        base.Initialize(context);

        enabled = true;
    }

    public override void ExploseGivenRange(float range)
    {
        // The range argument is ignored in favour of _area.
        base.ExploseGivenRange(_area);
    }
}
