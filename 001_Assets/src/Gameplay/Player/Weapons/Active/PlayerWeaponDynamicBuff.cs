/*
 * Weapon that fires only on its own beat in the weapon rotation kept by PlayerSkills, and
 * describes itself through its buff appliers rather than raw stats. MatchesGivenBeat lazily caches
 * its beat index and subscribes to weapon-list changes to keep that index current; OnDestroy
 * removes the subscription.
 */
using Peldedex.Logs;
using UnityEngine;

public class PlayerWeaponDynamicBuff : PlayerActive
{
    [SerializeField]
    private int _beatOffset = 0;

    /// <summary>
    /// -1 until the first MatchesGivenBeat call, and negative whenever PlayerSkills reports this
    /// weapon missing.
    /// </summary>
    private int _indexInWeapons = -1;

    private bool _subbed = false;

    public bool MatchesGivenBeat()
    {
        // Skills must be assigned before the first call, since the lookup and subscription happen
        // here once.
        if(!_subbed)
        {
            _indexInWeapons = Skills.GetWeaponBeatIndex(this);
            Skills.OnPostWeaponsChanged += OnSubWeaponsChanged;
            _subbed = true;
        }
        if(_indexInWeapons < 0)
        {
            Log.PostError("Weapon is not part of the weapons this should never be the case");
            return false;
        }

        // With index 2 and _beatOffset 1, the weapon matches when Skills.WeaponIndex is 3.
        bool retVal = Skills.WeaponIndex == _indexInWeapons + _beatOffset;

        if (retVal) 
        {
            OnUse?.Invoke(null, Hero.Instance.transform.position, Quaternion.identity);
        }
        return retVal;
    }

    private void OnDestroy()
    {
        if (Skills != null && _subbed)
        {
            Skills.OnPostWeaponsChanged -= OnSubWeaponsChanged;
        }
    }

    private void OnSubWeaponsChanged()
    {
        _indexInWeapons = Skills.GetWeaponBeatIndex(this);
    }

    public override string GetStatsDescription(bool applyPlayerStats = true, ERarity rarity = ERarity.Common)
    {
        if (_buffAppliers.Count == 0) return string.Empty;

        string desc = string.Empty;

        foreach (IApplyBuffs buffApplier in _buffAppliers)
        {
            string result = buffApplier.GetDescriptionString(rarity, _statUpgrades);
            if (result == null) continue;

            desc += result + "\n";
        }

        // PlayerStatUpgrades lines are always added, AddBuffOnRarityChanged lines only when this
        // transform is a root object.
        foreach(IUpgradeStats upgrade in _statUpgrades)
        {
            string upgradeDesc = string.Empty;
            if(upgrade is PlayerStatUpgrades statUpgrade)
            {
                upgradeDesc = statUpgrade.GetDisplayModificationIndependently(rarity);
            }
            else if(upgrade is AddBuffOnRarityChanged buffOnRarityChange && transform != null && transform.parent == null)
            {
                upgradeDesc = buffOnRarityChange.GetDisplayString(null, ERarity.Invalid, rarity);
            }
            if(!string.IsNullOrEmpty(upgradeDesc)) desc += upgradeDesc + "\n";
        }
        return desc;
    }
}
