/*
 * Scales a sub weapon buff by the firing weapon's knockback. For each shot it is called for, from
 * a weapon sharing any of the configured tags, every configured stat change is rescaled by
 * knockback divided by _knockbackDivider. The result is written into that shot's stat changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class KnockbackBasedSubWeaponBuff : SubWeaponBuff
{
    [SerializeField] private EPlayerWeaponTags _weaponTags;
    [SerializeField] private float _knockbackDivider = 5f;

    protected override void OnPreShoot(PlayerActive active, StatModifications<EWeaponStatType> statChanges)
    {
        // Any one shared tag bit is enough; weapons that share none are left untouched.
        if ((active.WeaponTags & _weaponTags) == 0)
            return;

        var knockbackBaseStat = active.GetStat(EWeaponStatType.Knockback);

        if (knockbackBaseStat == null)
            return;

        float knockback = knockbackBaseStat.GetAmount();
        // Fallback scale used when the divider is zero, which avoids a division by zero.
        float knockbackScale = 0.5f;

        if (_knockbackDivider != 0)
        {
            knockbackScale = knockback / _knockbackDivider;
        }

        BaseStatUpgrade upgrade;

        foreach (var buffChange in _buffChanges)
        {
            upgrade = new BaseStatUpgrade(buffChange.Value);
            
            upgrade.UpdateAmount(EValueScalingMethod.Additive, buffChange.Value.BaseAmount * knockbackScale, false);

            if (buffChange.Value.MultiplyAmount != 1f)
            {
                // The multiplier's excess over 1 shrinks as the scale grows. With knockback 10 and
                // divider 5 the scale is 2, so a multiplier of 1.2 becomes 1 + 0.2 × (1 − 2) =
                // 0.8.
                float excessStat = buffChange.Value.MultiplyAmount - 1f;
                excessStat *= 1f - knockbackScale;
                upgrade.SetAmount(EValueScalingMethod.Multiplicative, 1f + excessStat);
            }

            upgrade.UpdateAmount(EValueScalingMethod.AddedMultiplicative, buffChange.Value.AdditiveMultiplyAmount * knockbackScale, false);
            
            statChanges.UpdateStat(buffChange.Key, upgrade);
        }
    }

    public override string GetDescriptionString(ERarity rarity, List<IUpgradeStats> upgrades)
    {
        return string.Empty;
    }
}
