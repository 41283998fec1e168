/*
 * Holds the data for one interaction buff: localized display texts, a duration in beat seconds and
 * a per-stat table of upgrades. It derives the inverse of that table for undoing the buff. Its
 * description strings are built by setting localization parameters (one per stat, plus
 * BuffDuration) just before reading the localized texts that refer to them.
 */
using System.Collections.Generic;
using I2.Loc;
using Peldedex;
using UnityEngine;

public class InteractionBuff
{
    [Header("Display"), Tooltip("This is the header used in the shrine window")]
    [SerializeField] protected LocalizedString _selectionDisplayHeader;
    [SerializeField] protected bool _displayStats = true;
    
    [SerializeField] protected LocalizedString _displayHeader;
    
    [Header("Buff parameters")]
    [SerializeField] private BeatSecondVariable _duration = new BeatSecondVariable(15f, true);
    [SerializeField] protected LocalizedString _durationString;
    [SerializeField] protected Dictionary<ECharacterStatType, BaseStatUpgrade> _buffChanges = new Dictionary<ECharacterStatType, BaseStatUpgrade>();

    /// <summary>
    /// Built lazily on first access to InvertedBuffChanges and cached from then on, so later edits
    /// to _buffChanges are not reflected in it.
    /// </summary>
    protected Dictionary<ECharacterStatType, BaseStatUpgrade> _invertedBuffChanges;

    public LocalizedString SelectionDisplayHeader => _selectionDisplayHeader;

    public bool DisplayStats => _displayStats;
    public LocalizedString DisplayHeader => _displayHeader;
    public LocalizedString DurationString => _durationString;
    public BeatSecondVariable Duration => _duration;
    public Dictionary<ECharacterStatType, BaseStatUpgrade> BuffChanges => _buffChanges;
    public Dictionary<ECharacterStatType, BaseStatUpgrade> InvertedBuffChanges
    {
        get
        {
            if(_invertedBuffChanges == null)
            {
                CreateInvertedBuffChanges();
            }

            return _invertedBuffChanges;
        }
    }

    private void CreateInvertedBuffChanges()
    {
        if(_invertedBuffChanges == null)
        {
            _invertedBuffChanges = new Dictionary<ECharacterStatType, BaseStatUpgrade>();
        }
        else
        {
            _invertedBuffChanges.Clear();
        }

        foreach (KeyValuePair<ECharacterStatType, BaseStatUpgrade> pair in _buffChanges)
        {
            if (pair.Value == null) continue;
            // Each component is inverted: the base amount is negated, the multiplier is replaced
            // by its reciprocal (1.25 becomes 0.8) and the added multiplier is negated. A
            // multiplier of 0 has no reciprocal and is kept at 0.
            _invertedBuffChanges.Add(pair.Key,
                new BaseStatUpgrade(-pair.Value.BaseAmount,
                    pair.Value.MultiplyAmount == 0f ? pair.Value.MultiplyAmount : 1f / pair.Value.MultiplyAmount,
                    -pair.Value.AdditiveMultiplyAmount));
        }
    }

    public virtual string GetDescriptionString(bool withHeader = true)
    {
        var masterLocManager = GameDataTouchpoint.Instance.LocalizationParameterManager;

        // The header is included only when withHeader is set and the localized header resolves to
        // a non-null string; a newline then separates it from the stat text.
        string desc = (string)DisplayHeader == null || !withHeader ? string.Empty : DisplayHeader.ToString() + "\n";

        desc += GetModificationString();

        if (Duration.Duration > 0f)
        {
            // The parameter must be set before DurationString is read so the localized text can
            // show it; the value is the duration in seconds with no decimals, so 14.6 is shown as
            // 15.
            masterLocManager.SetParameterValue("BuffDuration",
                Duration.GetSeconds().Duration.ToString("F0", StringHelper.Culture), true);
            desc += string.IsNullOrEmpty(desc) ? DurationString.ToString() : " " + DurationString.ToString();
        }

        return desc;
    }
    
    /// <summary>
    /// Same result as GetDescriptionString without the header.
    /// </summary>
    public string GetTimedModificationString()
    {
        string desc = GetModificationString();
        if (Duration.Duration > 0f)
        {
            GameDataTouchpoint.Instance.LocalizationParameterManager.SetParameterValue("BuffDuration",
                Duration.GetSeconds().Duration.ToString("F0", StringHelper.Culture), true);
            desc += string.IsNullOrEmpty(desc) ? DurationString.ToString() : " " + DurationString.ToString();
        }
        
        return desc;
    }

    public virtual string GetModificationString()
    {
        var masterLocManager = GameDataTouchpoint.Instance.LocalizationParameterManager;
        
        string desc = string.Empty;
        
        // Only the first non-neutral part of each upgrade is described, checked in the order base
        // amount, multiplier, added multiplier. For example, base 0 with multiplier 1.2 is
        // described as a multiplicative 0.2.
        foreach (var buffChange in BuffChanges)
        {
            if (buffChange.Value == null) continue;
            if(buffChange.Value.BaseAmount != 0f)
            {
                // Sets a parameter named after the stat and then reads that stat's localized text,
                // which can refer to it; entries are joined with a comma and a space.
                masterLocManager.SetParameterValue(buffChange.Key.ToString(),
                    PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.Additive,
                        buffChange.Value.GetBaseStat().GetAmount(), true,
                        EWeaponStatType.Invalid), false);
                
                LocalizedString displayString = GameDataTouchpoint.Instance.GetStringForCharacterStat(buffChange.Key);
                desc += string.IsNullOrEmpty(desc) ? displayString.ToString() : ", " + displayString.ToString();
            }
            else if(buffChange.Value.MultiplyAmount != 1f)
            {
                masterLocManager.SetParameterValue(buffChange.Key.ToString(),
                    PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.Multiplicative,
                        buffChange.Value.MultiplyAmount - 1f, true,
                        EWeaponStatType.Invalid), false);
                
                LocalizedString displayString = GameDataTouchpoint.Instance.GetStringForCharacterStat(buffChange.Key);
                desc += string.IsNullOrEmpty(desc) ? displayString.ToString() : ", " + displayString.ToString();
            }
            else if (buffChange.Value.AdditiveMultiplyAmount != 0f)
            {
                masterLocManager.SetParameterValue(buffChange.Key.ToString(),
                    PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.AddedMultiplicative,
                        buffChange.Value.AdditiveMultiplyAmount, true,
                        EWeaponStatType.Invalid), true);
                
                LocalizedString displayString = GameDataTouchpoint.Instance.GetStringForCharacterStat(buffChange.Key);
                desc += string.IsNullOrEmpty(desc) ? displayString.ToString() : ", " + displayString.ToString();
            }
        }

        return desc;
    }

    /// <summary>
    /// Always true here; PaymentInteractionBuff overrides it to check its costs.
    /// </summary>
    public virtual bool CanBeChosen()
    {
        return true;
    }
}
