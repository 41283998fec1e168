/*
 * For each shot it is called for, shifts every configured stat change by one random ratio drawn
 * between the min and max percentages (±0.15 by default).
 */
using UnityEngine;

public class SubRandomWeaponBuff : SubWeaponBuff
{
    [SerializeField] private float _minRandomPercentage = -0.15f;
    [SerializeField] private float _maxRandomPercentage = 0.15f;

    protected override void OnPreShoot(PlayerActive active, StatModifications<EWeaponStatType> statChanges)
    {
        float randomRatio = Random.Range(_minRandomPercentage, _maxRandomPercentage);
        BaseStatUpgrade upgrade;

        foreach (var buffChange in _buffChanges)
        {
            upgrade = new BaseStatUpgrade(buffChange.Value);
            
            upgrade.UpdateAmount(EValueScalingMethod.Additive, buffChange.Value.BaseAmount * randomRatio, false);

            // The multiplier's excess moves opposite to the ratio: with ratio 0.1, a multiplier of
            // 1.2 becomes 1 + 0.2 × 0.9 = 1.18. The base amount is adjusted by 0.1 of itself.
            if (buffChange.Value.MultiplyAmount != 1f)
            {
                float excessStat = buffChange.Value.MultiplyAmount - 1f;
                excessStat *= 1f - randomRatio;
                upgrade.SetAmount(EValueScalingMethod.Multiplicative, 1f + excessStat);
            }

            upgrade.UpdateAmount(EValueScalingMethod.AddedMultiplicative, buffChange.Value.AdditiveMultiplyAmount * randomRatio, false);
            
            statChanges.UpdateStat(buffChange.Key, upgrade);
        }
    }
}
