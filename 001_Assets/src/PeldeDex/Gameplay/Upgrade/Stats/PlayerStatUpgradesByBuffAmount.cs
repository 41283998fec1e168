/*
 * Scales the stat buffs of a linked active or passive upgrade by how many buffs it has received,
 * and reapplies them each time the hero's weapons are equipped. Each refresh inverts the earlier
 * modification and then applies the new one. _appliedModification holds the multiplier last
 * applied so the removal cancels exactly that amount.
 */
using UnityEngine;

public class PlayerStatUpgradesByBuffAmount : PlayerStatUpgrades
{
    private int _appliedModification = 0;

    private void Start()
    {
        if(Hero.Instance != null)
        {
            Hero.Instance.PlayerSkills.OnPostWeaponsEquiped += PostWeaponsChanged;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if(Hero.Instance != null)
        {
            Hero.Instance.PlayerSkills.OnPostWeaponsEquiped -= PostWeaponsChanged;
        }
    }

    protected virtual void PostWeaponsChanged()
    {
        var rarity = ERarity.Invalid;
        if(_linkedActive != null)
        {
            rarity = _linkedActive.Rarity;
        }
        else if(_linkedPassive != null)
        {
            rarity = _linkedPassive.Rarity;
        }
        // Removal runs first so the old multiplier is undone before the new count is applied.
        UpdateStats(rarity, true);
        UpdateStats(rarity, false);
    }

    protected override void UpdateStats(ERarity rarity, bool remove)
    {
        if (rarity == ERarity.Invalid || Hero.Instance == null) return;

        // The multiplier is one plus buffs received, so two buffs give 3 and each stat gains its
        // rarity amount times 3.
        var amount = 1;
        if (!remove)
        {
            if(_linkedActive != null)
            {
                amount += _linkedActive.AmountOfBuffsReceived;
            }
            else if(_linkedPassive != null)
            {
                amount += _linkedPassive.AmountOfBuffsReceived;
            }
        }

        StatisticsHelper.SetMaxInt("LinkedUpgrades", amount);

        PlayerCharacterStats characterStats = Hero.Instance.PlayerStats;
        foreach (var element in _statUpgrades)
        {
            // Removal uses the stored multiplier rather than the current count, so the inverse
            // matches what was added even if the count has since changed.
            var amountScaling = element.Value.GetLevelUpgrade(rarity).Amount * (remove ? _appliedModification : amount);
            var upgrade = new BaseStatUpgrade(element.Value.ValueScalingMethod, amountScaling);
            if (remove)
                upgrade.Invert();
            if(characterStats != null)
            {
                characterStats.UpdateStaticStatBuff(element.Key, upgrade);
            }
        }
        if (remove)
        {
            // Resetting to 0 makes a repeated removal change the stats by zero.
            _appliedModification = 0;
        }
        else _appliedModification = amount;
    }
}
