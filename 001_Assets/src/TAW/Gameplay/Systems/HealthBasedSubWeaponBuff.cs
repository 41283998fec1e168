/*
 * A dynamic sub-weapon buff scaled by the hero's health fraction at each shot. Additive parts
 * shrink as health drops. The multiplicative part grows instead.
 */
using UnityEngine;

public class HealthBasedSubWeaponBuff : SubWeaponBuff
{
    private Health _linkedHealth;
    protected override void Start()
    {
        _linkedHealth = Hero.Instance.HeroHealth;
        base.Start();
    }

    protected override void OnPreShoot(PlayerActive active, StatModifications<EWeaponStatType> statChanges)
    {
        // Defaults to full health when there is no health or the maximum is zero.
        float percentage = 1;
        if (_linkedHealth != null && _linkedHealth.MaxHealth != 0)
        {
            percentage = _linkedHealth.CurrentHealth / _linkedHealth.MaxHealth;
        }

        foreach (var changes in _buffChanges)
        {
            var newUpgrade = new BaseStatUpgrade(changes.Value);
            newUpgrade.UpdateAmount(EValueScalingMethod.Additive, changes.Value.BaseAmount * percentage, false);
            if (changes.Value.MultiplyAmount != 1)
            {
                var additveValue = changes.Value.MultiplyAmount - 1;
                // Inverse scaling: at half health a multiplier of 1.4 becomes 1.2, and at full
                // health it becomes 1.
                additveValue *= 1 - percentage;
                newUpgrade.SetAmount(EValueScalingMethod.Multiplicative, 1 + additveValue);
            }
            
            newUpgrade.UpdateAmount(EValueScalingMethod.AddedMultiplicative, changes.Value.AdditiveMultiplyAmount * percentage, false);

            statChanges.UpdateStat(changes.Key, newUpgrade);
        }
    }
}
