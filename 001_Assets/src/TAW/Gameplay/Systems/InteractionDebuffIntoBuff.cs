/*
 * An interaction buff with a debuff phase before it: debuff changes, their duration and an
 * inverted set that undoes them. The description joins debuff text and buff text through a
 * localized format string. Each stat's value is pushed into a localization parameter named after
 * the stat, just before that stat's localized string is read.
 */
using I2.Loc;
using Peldedex;
using System.Collections.Generic;
using UnityEngine;

public class InteractionDebuffIntoBuff : InteractionBuff
{
    [SerializeField]
    private BeatSecondVariable _debuffDuration = new BeatSecondVariable(15, true);

    [SerializeField]
    protected Dictionary<ECharacterStatType, BaseStatUpgrade> _debuffChanges = new Dictionary<ECharacterStatType, BaseStatUpgrade>();
    [Header("Debuff parameters"), SerializeField]
    private I2.Loc.LocalizedString _buffDebuffSeparationString;
    /// <summary>
    /// Built lazily on first read and cached, so later edits to _debuffChanges are not reflected.
    /// </summary>
    protected Dictionary<ECharacterStatType, BaseStatUpgrade> _invertedDebuffChanges = null;

    public BeatSecondVariable DebuffDuration => _debuffDuration;
    public Dictionary<ECharacterStatType, BaseStatUpgrade> DebuffChanges => _debuffChanges;
    public Dictionary<ECharacterStatType, BaseStatUpgrade> InvertedDebuffChanges
    {
        get
        {
            if (_invertedDebuffChanges == null)
            {
                CreateInvertedDebuffChanges();
            }

            return _invertedDebuffChanges;
        }
    }

    private void CreateInvertedDebuffChanges()
    {
        if (_invertedDebuffChanges == null)
        {
            _invertedDebuffChanges = new Dictionary<ECharacterStatType, BaseStatUpgrade>();
        }
        else
        {
            _invertedDebuffChanges.Clear();
        }

        // Creates opposite buffs
        // Multiplication is 1 / multiplyAmount because that's how it's multiplied
        foreach (var change in _debuffChanges)
        {
            // Example: base 5 becomes -5, multiplier 1.25 becomes 0.8 and added multiplier 0.1
            // becomes -0.1. A multiplier of 0 stays 0, which avoids dividing by zero.
            _invertedDebuffChanges.Add(change.Key, new BaseStatUpgrade(-change.Value.BaseAmount,
                change.Value.MultiplyAmount == 0 ? change.Value.MultiplyAmount : 1 / change.Value.MultiplyAmount,
                -change.Value.AdditiveMultiplyAmount));
        }
    }

    public override string GetDescriptionString(bool withHeader = true)
    {
        var manager = GameDataTouchpoint.Instance.LocalizationParameterManager;

        string result = DisplayHeader != null && withHeader ? DisplayHeader.ToString() + "\n" : string.Empty;
        result += GetModificationString();

        return result;
    }

    public override string GetModificationString()
    {
        var manager = GameDataTouchpoint.Instance.LocalizationParameterManager;

        string debuff = string.Empty;
        string buff = string.Empty;
        // For each stat only one part is described, in priority order: base amount, then
        // multiplier, then added multiplier. The parts are joined with ", ".
        foreach (var changes in _debuffChanges)
        {
            if (changes.Value.BaseAmount != 0)
            {
                manager.SetParameterValue(changes.Key.ToString(), PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.Additive, changes.Value.GetBaseStat().GetAmount()), false);
                LocalizedString locString = GameDataTouchpoint.Instance.GetStringForCharacterStat(changes.Key);
                debuff += string.IsNullOrEmpty(debuff) ? locString.ToString() : ", " + locString.ToString();
            }
            else if (changes.Value.MultiplyAmount != 1)
            {
                manager.SetParameterValue(changes.Key.ToString(), PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.Multiplicative, changes.Value.MultiplyAmount - 1), false);
                LocalizedString locString = GameDataTouchpoint.Instance.GetStringForCharacterStat(changes.Key);
                debuff += string.IsNullOrEmpty(debuff) ? locString.ToString() : ", " + locString.ToString();
            }
            else if (changes.Value.AdditiveMultiplyAmount != 0)
            {
                manager.SetParameterValue(changes.Key.ToString(), PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.AddedMultiplicative, changes.Value.AdditiveMultiplyAmount), true);
                LocalizedString locString = GameDataTouchpoint.Instance.GetStringForCharacterStat(changes.Key);
                debuff += string.IsNullOrEmpty(debuff) ? locString.ToString() : ", " + locString.ToString();
            }
        }

        if (DebuffDuration.Duration > 0)
        {
            // BuffDuration is set just before DurationString is read, because the same parameter
            // is overwritten below for the buff duration.
            manager.SetParameterValue("BuffDuration", DebuffDuration.GetSeconds().Duration.ToString("F0", StringHelper.Culture));
            debuff += string.IsNullOrEmpty(debuff) ? DurationString.ToString() : " " + DurationString.ToString();
        }

        // Text for the buff that follows, from the base class.
        buff = base.GetModificationString();

        // Add duration to buff
        if (Duration.Duration > 0)
        {
            manager.SetParameterValue("BuffDuration", Duration.GetSeconds().Duration.ToString("F0", StringHelper.Culture));
            buff += string.IsNullOrEmpty(buff) ? DurationString.ToString() : " " + DurationString.ToString();
        }

        // The debuff text fills {0} and the buff text fills {1} of the localized format.
        return string.Format(_buffDebuffSeparationString.ToString(), debuff, buff);
    }
}
