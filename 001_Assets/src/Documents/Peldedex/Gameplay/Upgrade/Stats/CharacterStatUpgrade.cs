/*
 * Turns a set of per-rarity character stat upgrades into localized, colored tooltip text, and is
 * the base for components that push those upgrades onto the hero. GetDisplayString works in two
 * modes. With no old rarity it lists what the upgrade gives at the new rarity. Otherwise it lists
 * only the stats whose amount changes, showing the hero's value before and after the change. For
 * each listed stat, a localization parameter named after the stat is set before that stat's line
 * is fetched, and the lines are joined with newlines under an optional green header.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

public abstract class CharacterStatUpgrade : SerializedMonoBehaviour, IUpgradeStats
{
    [Header("Display header")]
    [SerializeField]
    protected I2.Loc.LocalizedString _displayHeader;

    [Header("Upgrades")]
    [SerializeField] protected Dictionary<ECharacterStatType, BaseUpgrade> _statUpgrades = new ();

    public abstract bool AppliesTo(object possibleTarget);

    public virtual Dictionary<EWeaponStatType, BaseUpgrade> GetModifications()
    {
        // Returns null rather than an empty dictionary of weapon stat modifications.
        return null;
    }

    public virtual string GetDisplayString(InitialStats relatedStats, ERarity oldRarity, ERarity newRarity)
    {
        var localizationParameterManager = GameDataTouchpoint.Instance.LocalizationParameterManager;
        string text = string.Empty;
        BaseStat stat = null;
        string statName = string.Empty;
        // Read once up front; when it is null, the change-mode lines show only the difference, not
        // before and after values.
        var heroStats = Hero.Instance.PlayerStats;

        // ERarity.Invalid as the old rarity means nothing was owned before, so the full amount at
        // newRarity is described instead of a change.
        if (oldRarity == ERarity.Invalid)
        {
            foreach (KeyValuePair<ECharacterStatType, BaseUpgrade> item in _statUpgrades)
            {
                float amount = item.Value.GetLevelUpgrade(newRarity).Amount;
                // A stat counts as non-neutral when an additive-style amount is not 0 or a
                // multiplicative factor is not 1; e.g. Multiplicative 1.25 takes this branch,
                // while Multiplicative 1.0 falls to the else branch.
                if (item.Value.ValueScalingMethod != EValueScalingMethod.Multiplicative && amount != 0f ||
                    item.Value.ValueScalingMethod == EValueScalingMethod.Multiplicative && amount != 1f)
                {
                    statName = PlayerSkill.DisplayStringForCharacterType(item.Key, amount, item.Value.ValueScalingMethod);
                }
                else
                {
                    // Neutral amounts are still listed, formatted as an upgrade for the matching
                    // weapon stat.
                    statName = PlayerSkill.DisplayStringForUpgrade(item.Value.ValueScalingMethod, amount, true, PlayerSkills.CharacterToWeaponStat(item.Key));
                }

                // The parameter is set before the stat's line is fetched and converted to text, so
                // each line is built with its own stat's value.
                localizationParameterManager.SetParameterValue(item.Key.ToString(), statName);
                var stringForCharacterStat = GameDataTouchpoint.Instance.GetStringForCharacterStat(item.Key);
                text = text + stringForCharacterStat.ToString() + "\n";
            }

            // The green header is added only when at least one line exists and a localization term
            // is assigned; an empty result stays empty.
            if (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(_displayHeader.mTerm))
                text = StringHelper.AddColor(_displayHeader.ToString(), "#43d18d") + "\n" + text;

            return text;
        }

        foreach (KeyValuePair<ECharacterStatType, BaseUpgrade> item in _statUpgrades)
        {
            // Compares the same upgrade at the two rarities; e.g. additive 5 at the old rarity and
            // 8 at the new gives 3, and stats with equal amounts at both rarities are left out of
            // the text.
            float difference = item.Value.GetLevelUpgrade(newRarity).Amount - item.Value.GetLevelUpgrade(oldRarity).Amount;
            if (difference != 0f)
            {
                if(heroStats != null)
                {
                    stat = heroStats.GetBuffedStat(item.Key);
                    var amount = stat.GetAmount();
                    if(stat != null)
                    {
                        // A stat whose product is zero (base 0 with multiplier 1.5 gives 0 * 1.5 *
                        // 1 = 0) is shown through the component the upgrade scales, so the player
                        // sees 1.5 rather than 0.
                        if (amount == 0f)
                        {
                            switch(item.Value.ValueScalingMethod)
                            {
                                case EValueScalingMethod.Additive: break;
                                case EValueScalingMethod.Multiplicative:
                                    amount = stat.GetStatUpgrade().MultiplyAmount;
                                    break;
                                case EValueScalingMethod.AddedMultiplicative:
                                    amount = stat.GetStatUpgrade().AdditiveMultiplyAmount;
                                    break;
                            }
                        }
                    }

                    // Text for the value before the change.
                    statName = PlayerSkill.DisplayStringForCharacterType(item.Key, amount, item.Value.ValueScalingMethod);
                    // A multiplicative difference is applied as the factor 1 + difference: old 1.1
                    // and new 1.3 give 0.2, so the stat's multiplier is multiplied by 1.2. The
                    // other methods add the difference to their own component.
                    stat.UpdateAmount(item.Value.ValueScalingMethod, item.Value.ValueScalingMethod == EValueScalingMethod.Multiplicative ? (1f + difference) : difference);
                    // Recomputed after the change, with the same zero fallback, to give the value
                    // after the change.
                    amount = stat.GetAmount();
                    if (stat != null)
                    {
                        if (amount == 0f)
                        {
                            switch (item.Value.ValueScalingMethod)
                            {
                                case EValueScalingMethod.Additive: break;
                                case EValueScalingMethod.Multiplicative:
                                    amount = stat.GetStatUpgrade().MultiplyAmount;
                                    break;
                                case EValueScalingMethod.AddedMultiplicative:
                                    amount = stat.GetStatUpgrade().AdditiveMultiplyAmount;
                                    break;
                            }
                        }
                    }
                    // Joins the before and after values with sprite 0 between them, the after
                    // value in green.
                    statName += "<sprite index=0>" + StringHelper.AddColor(PlayerSkill.DisplayStringForCharacterType(item.Key, amount, item.Value.ValueScalingMethod), "#43d18d");
                }
                else statName = PlayerSkill.DisplayStringForUpgrade(item.Value.ValueScalingMethod, difference, true, PlayerSkills.CharacterToWeaponStat(item.Key));

                localizationParameterManager.SetParameterValue(item.Key.ToString(), statName);
                
                var stringForCharacterStat = GameDataTouchpoint.Instance.GetStringForCharacterStat(item.Key);
                text = text + stringForCharacterStat.ToString() + "\n";
            }
        }

        if (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(_displayHeader.mTerm))
            text = StringHelper.AddColor(_displayHeader.ToString(), "#43d18d") + "\n" + text;

        return text;
    }

    /// <summary>
    /// Lists what the upgrade gives at a single rarity, skipping neutral amounts, with the same
    /// header rule; unlike GetDisplayString it formats each line with
    /// DisplayStringForCharacterUpgrade and reads no hero stats.
    /// </summary>
    public virtual string GetDisplayModificationIndependently(ERarity rarity)
    {
        var localizationParameterManager = GameDataTouchpoint.Instance.LocalizationParameterManager;
        string text = string.Empty;
        string statName = string.Empty;

        foreach (KeyValuePair<ECharacterStatType, BaseUpgrade> item in _statUpgrades)
        {
            float amount = item.Value.GetLevelUpgrade(rarity).Amount;
            if (item.Value.ValueScalingMethod != EValueScalingMethod.Multiplicative && amount != 0f ||
                item.Value.ValueScalingMethod == EValueScalingMethod.Multiplicative && amount != 1f)
            {
                statName = PlayerSkill.DisplayStringForCharacterUpgrade(item.Key, amount, item.Value.ValueScalingMethod);
                localizationParameterManager.SetParameterValue(item.Key.ToString(), statName);
                var stringForCharacterStat = GameDataTouchpoint.Instance.GetStringForCharacterStat(item.Key);
                text = text + stringForCharacterStat.ToString() + "\n";
            }
        }

        if (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(_displayHeader.mTerm))
            text = StringHelper.AddColor(_displayHeader.ToString(), "#43d18d") + "\n" + text;

        return text;
    }

    public bool ShouldAlwaysDisplay()
    {
        return false;
    }
}
