/*
 * Turns per-rarity weapon stat upgrades into localized tooltip text and hands the same upgrades to
 * InitialStats as modifications to apply. GetDisplayString has two modes. With no old rarity it
 * lists the non-neutral amounts at the new rarity. Otherwise it lists each stat whose amount
 * changes, showing the value from the given InitialStats before and after the change, or just the
 * difference when none is given. Each line's localization parameter, named after the stat, is set
 * before that stat's line is fetched.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

public abstract class WeaponStatUpgrade : SerializedMonoBehaviour, IUpgradeStats
{
    [Header("Display header")]
    [SerializeField]
    protected I2.Loc.LocalizedString _displayHeader;

    [Header("Upgrades")]
    [SerializeField] protected Dictionary<EWeaponStatType, BaseUpgrade> _statUpgrades = new ();


    public abstract bool AppliesTo (object possibleTarget);

    public virtual Dictionary<EWeaponStatType, BaseUpgrade> GetModifications()
    {
        // Hands out the serialized dictionary itself, so InitialStats.UpdateCurrentStats reads the
        // same entries that the display uses.
        return _statUpgrades;
    }

    public virtual string GetDisplayString(InitialStats relatedStats, ERarity oldRarity, ERarity newRarity)
    {
        var localizationParameterManager = GameDataTouchpoint.Instance.LocalizationParameterManager;
        string text = string.Empty;
        BaseStat stat = null;
        string statName = string.Empty;

        // With no previous rarity the full amounts are listed, and unlike the change mode no
        // header is prepended.
        if (oldRarity == ERarity.Invalid)
        {
            foreach (KeyValuePair<EWeaponStatType, BaseUpgrade> item in _statUpgrades)
            {
                float amount = item.Value.GetLevelUpgrade(newRarity).Amount;
                if (item.Value.ValueScalingMethod != EValueScalingMethod.Multiplicative && amount != 0f ||
                    item.Value.ValueScalingMethod == EValueScalingMethod.Multiplicative && amount != 1f)
                {

                    localizationParameterManager.SetParameterValue(item.Key.ToString(), PlayerSkill.DisplayStringForUpgrade(item.Value.ValueScalingMethod, amount));
                    var stringForCharacterStat = GameDataTouchpoint.Instance.GetStringForWeaponStat(item.Key);
                    text = text + stringForCharacterStat.ToString() + "\n";
                }
            }

            return text;
        }

        foreach (KeyValuePair<EWeaponStatType, BaseUpgrade> item in _statUpgrades)
        {
            // E.g. AddedMultiplicative 0.1 at the old rarity and 0.25 at the new gives 0.15; stats
            // whose amount is equal at both rarities produce no line.
            float difference = item.Value.GetLevelUpgrade(newRarity).Amount - item.Value.GetLevelUpgrade(oldRarity).Amount;
            if (difference != 0f)
            {
                if (relatedStats != null)
                {
                    // GetBuffedStat returns a new BaseStat, so applying the difference to it below
                    // only builds the preview and leaves relatedStats unchanged.
                    stat = relatedStats.GetBuffedStat(item.Key);
                    var amount = stat.GetAmount();
                    if (stat != null)
                    {
                        // A zero product is shown through the component the upgrade scales;
                        // Additive and Invalid have no such component, so the 0 itself is shown.
                        if (amount == 0f)
                        {
                            switch (item.Value.ValueScalingMethod)
                            {
                                case EValueScalingMethod.Invalid:
                                case EValueScalingMethod.Additive:
                                    statName = PlayerSkill.DisplayStringForWeaponType(item.Key, amount);
                                    break;
                                case EValueScalingMethod.Multiplicative:
                                    amount = stat.GetStatUpgrade().MultiplyAmount;
                                    statName = PlayerSkill.DisplayStringForUpgrade(item.Value.ValueScalingMethod, amount, true, item.Key);
                                    break;
                                case EValueScalingMethod.AddedMultiplicative:
                                    amount = stat.GetStatUpgrade().AdditiveMultiplyAmount;
                                    statName = PlayerSkill.DisplayStringForUpgrade(item.Value.ValueScalingMethod, amount, true, item.Key);
                                    break;
                            }
                        }
                        else statName = PlayerSkill.DisplayStringForWeaponType(item.Key, amount);
                    }


                    // A multiplicative difference is applied as the factor 1 + difference (0.2
                    // becomes 1.2); the other methods add the difference to their component.
                    stat.UpdateAmount(item.Value.ValueScalingMethod, item.Value.ValueScalingMethod == EValueScalingMethod.Multiplicative ? (1f + difference) : difference);
                    amount = stat.GetAmount();
                    if (stat != null)
                    {
                        // Uses the same choice of formatter as before the change, and appends the
                        // result after sprite 0 in green.
                        if (amount == 0f)
                        {
                            switch (item.Value.ValueScalingMethod)
                            {
                                case EValueScalingMethod.Invalid:
                                case EValueScalingMethod.Additive: 
                                    statName += "<sprite index=0>" + StringHelper.AddColor(PlayerSkill.DisplayStringForWeaponType(item.Key, amount), "#43d18d");
                                    break;
                                case EValueScalingMethod.Multiplicative:
                                    amount = stat.GetStatUpgrade().MultiplyAmount;
                                    statName += "<sprite index=0>" + StringHelper.AddColor(PlayerSkill.DisplayStringForUpgrade(item.Value.ValueScalingMethod, amount, true, item.Key), "#43d18d");
                                    break;
                                case EValueScalingMethod.AddedMultiplicative:
                                    amount = stat.GetStatUpgrade().AdditiveMultiplyAmount;
                                    statName += "<sprite index=0>" + StringHelper.AddColor(PlayerSkill.DisplayStringForUpgrade(item.Value.ValueScalingMethod, amount, true, item.Key), "#43d18d");
                                    break;
                            }
                        }
                        else statName += "<sprite index=0>" + StringHelper.AddColor(PlayerSkill.DisplayStringForWeaponType(item.Key, amount), "#43d18d");
                    }
                }
                else
                {
                    // Without an InitialStats only the signed difference is shown.
                    statName = PlayerSkill.DisplayStringForUpgrade(item.Value.ValueScalingMethod, difference, true, item.Key);
                }

                localizationParameterManager.SetParameterValue(item.Key.ToString(), statName);

                var stringForCharacterStat = GameDataTouchpoint.Instance.GetStringForWeaponStat(item.Key, true);
                text = text + stringForCharacterStat.ToString() + "\n";
            }
        }

        // The green header comes first only when some line exists and a term is set.
        if (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(_displayHeader.mTerm))
            text = StringHelper.AddColor(_displayHeader.ToString(), "#43d18d") + "\n" + text;

        return text;
    }

    public bool ShouldAlwaysDisplay()
    {
        return false;
    }
}
