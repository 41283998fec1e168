/*
 * A dynamic sub-weapon buff whose stat changes grow with the hero's amount of one currency,
 * recomputed at every shot. The multiplier follows a tanh curve that starts at 1 and approaches
 * _maxMultiplier as the currency rises. The description appends the current multiplier.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CurrencyBasedSubWeaponBuff : SubWeaponBuff
{
    [SerializeField]
    private I2.Loc.LocalizedString _multiplierHeader = null;
    [SerializeField, Range(1, 5000)]
    private int _functionModifier = 2;
    [SerializeField, Range(1, 30)]
    private int _maxMultiplier = 2;
    [SerializeField]
    private ECurrencyType _currencyType;
    [SerializeField]
    private float _questCurrenyNeeded = 100;
    private HeroXPController _linkedController;

    protected override void Start()
    {
        _linkedController = Hero.Instance.HeroXPController;
        base.Start();
    }

    protected override void OnPreShoot(PlayerActive active, StatModifications<EWeaponStatType> statChanges)
    {
        int currentCurrency = _linkedController.GetNewCurrency(_currencyType);
        if (currentCurrency >= _questCurrenyNeeded)
        {
            // Records a statistic once the currency reaches the threshold.
            StatisticsHelper.SetInt("GreenVisionCurrenyHit", 1, true);
        }

        // Example: currency 2, _functionModifier 2 and _maxMultiplier 2 give tanh(1) ≈ 0.76, so
        // the modifier is ≈ 1.76. Zero currency gives exactly 1.
        float modifier = ((float)Math.Tanh(currentCurrency / (float)_functionModifier) * (_maxMultiplier - 1)) + 1;

        foreach (var changes in _buffChanges)
        {
            var newUpgrade = new BaseStatUpgrade(changes.Value);
            newUpgrade.SetAmount(EValueScalingMethod.Additive, changes.Value.BaseAmount * modifier);

            // Only the excess over 1 is scaled: a multiplier of 1.2 with modifier 1.5 becomes 1.3.
            if (changes.Value.MultiplyAmount != 1)
            {
                var additveValue = changes.Value.MultiplyAmount - 1;
                additveValue *= modifier;
                newUpgrade.SetAmount(EValueScalingMethod.Multiplicative, 1 + additveValue);
            }

            newUpgrade.SetAmount(EValueScalingMethod.AddedMultiplicative, changes.Value.AdditiveMultiplyAmount * modifier);

            statChanges.UpdateStat(changes.Key, newUpgrade);
        }
    }

    public override string GetDescriptionString(ERarity rarity, List<IUpgradeStats> upgrades)
    {
        string result = base.GetDescriptionString(rarity, upgrades);
        string metaResults = string.Empty;


        if (_multiplierHeader != null)
        {
            metaResults += "\n" + (string)_multiplierHeader;
        }

        // If the description is asked for before Start has run, Start is called here to fetch the
        // controller; that also runs base.Start.
        if (_linkedController == null)
        {
            Start();
        }

        int currentCurrency = _linkedController.GetNewCurrency(_currencyType);
        float modifier = ((float)Math.Tanh(currentCurrency / (float)_functionModifier) * (_maxMultiplier - 1)) + 1;

        metaResults += " x" + modifier.ToString("F2", StringHelper.Culture);

        return result + metaResults;
    }
}
