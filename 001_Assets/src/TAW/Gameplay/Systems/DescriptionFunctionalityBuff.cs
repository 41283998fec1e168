/*
 * A buff that changes no stats and only supplies text. Its interface members return null, zero or
 * false, or do nothing, with BuffType reported as None. The description lists the localized lines
 * for each rarity up to the given one, highlights the given rarity's line and puts the header
 * first.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

public class DescriptionFunctionalityBuff : SerializedMonoBehaviour, IApplyBuffs, IUpgradeStats
{
    [Header("Display header"), SerializeField]
    protected I2.Loc.LocalizedString _displayHeader;
    [SerializeField]
    private PlayerActive _linkedActive;

    public EBuffType BuffType => EBuffType.None;

    [SerializeField]
    protected Dictionary<ERarity, I2.Loc.LocalizedString> _descriptions = new Dictionary<ERarity, I2.Loc.LocalizedString>();

    public void LinkToWeapon(PlayerSkills attack, int ownerIndex)
    {

    }

    public List<int> GetShapeIndices()
    {
        return null;
    }

    public List<int> SimulateShapeIndices(int index)
    {
        return null;
    }

    public void UpgradeCurrentBuffs(IUpgradeStats statModifier, ERarity rarity, bool increase)
    {
        
    }

    public string GetDescriptionString(ERarity rarity, List<IUpgradeStats> upgrades)
    {
        string result = string.Empty;
        // Enum.GetValues goes in ascending order. Example: with entries for the two lowest
        // rarities and the second one given, the first line is plain and the second is coloured;
        // higher entries are skipped.
        foreach (ERarity r in System.Enum.GetValues(typeof(ERarity)))
        {
            if (rarity >= r && _descriptions.ContainsKey(r))
            {
                result += r == rarity ? StringHelper.AddColor(_descriptions[r].ToString(), "#43d18d") : _descriptions[r].ToString();
                result += "\n";
            }
        }

        // The header is only prefixed when at least one line was found.
        if (!string.IsNullOrEmpty(result) && _displayHeader != null)
        {
            result = _displayHeader.ToString() + "\n" + result;
        }

        return result;
    }

    // Not relevant for anything that isn't a pure upgrade for now
    public BaseStatUpgrade GetUpgrade(ECharacterStatType characterStatType)
    {
        return null;
    }

    public BaseStatUpgrade GetUpgrade(EWeaponStatType characterStatType)
    {
        return null;
    }

    public int GetAmountOfApplications()
    {
        return 0;
    }

    public virtual Dictionary<EWeaponStatType, BaseUpgrade> GetModifications()
    {
        return null;
    }

    /// <summary>
    /// Ignores initial stats and the old rarity; only the new rarity decides the text.
    /// </summary>
    public virtual string GetDisplayString(InitialStats initialStats, ERarity oldRarity, ERarity newRarity)
    {
        return GetDescriptionString(newRarity, null);
    }

    public bool ShouldAlwaysDisplay()
    {
        return false;
    }


    public bool AppliesTo(object possibleTarget)
    {
        return false;
    }
}
