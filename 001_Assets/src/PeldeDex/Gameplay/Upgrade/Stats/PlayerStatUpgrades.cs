/*
 * Applies a character stat upgrade to the hero as static buffs that follow the rarity of a linked
 * passive, a linked active, or both. Awake applies the current rarity and subscribes to changes.
 * Each change removes the old rarity's amounts and adds the new ones. OnDestroy unsubscribes and
 * removes what is applied.
 */
using UnityEngine;

public class PlayerStatUpgrades : CharacterStatUpgrade
{
    [Header("Linked objects")]
    [SerializeField]
    protected PlayerPassive _linkedPassive;
    [SerializeField]
    protected PlayerActive _linkedActive;


    /// <summary>
    /// Only matches the hero's own character stats.
    /// </summary>
    public override bool AppliesTo(object objectToCheckFor)
    {
        var stat = objectToCheckFor as PlayerCharacterStats;
        return stat != null && stat == Hero.Instance.PlayerStats;
    }

    protected virtual void Awake()
    {
        if(_linkedPassive != null)
        {
            _linkedPassive.OnRarityChanged += OnRarityChanged;
            OnRarityChanged(ERarity.Invalid, _linkedPassive.Rarity);
        }

        if(_linkedActive != null)
        {
            _linkedActive.OnRarityChanged += OnRarityChanged;
            OnRarityChanged(ERarity.Invalid, _linkedActive.Rarity);
        }
    }

    protected virtual void OnDestroy()
    {
        if (_linkedPassive != null)
        {
            _linkedPassive.OnRarityChanged -= OnRarityChanged;
            OnRarityChanged(_linkedPassive.Rarity, ERarity.Invalid);
        }

        if (_linkedActive != null)
        {
            _linkedActive.OnRarityChanged -= OnRarityChanged;
            OnRarityChanged(_linkedActive.Rarity, ERarity.Invalid);
        }
    }

    /// <summary>
    /// Removal comes first; e.g. Additive 5 at the old rarity and 8 at the new pushes -5 and then
    /// +8, a net +3.
    /// </summary>
    protected virtual void OnRarityChanged(ERarity oldRarity, ERarity newRarity)
    {
        UpdateStats(oldRarity, true);
        UpdateStats(newRarity, false);
    }

    protected virtual void UpdateStats(ERarity rarity, bool remove)
    {
        // Invalid stands for nothing owned, so the first apply and the final removal each touch
        // only one side.
        if(rarity == ERarity.Invalid || Hero.Instance == null) return;

        PlayerCharacterStats characterStats = Hero.Instance.PlayerStats;
        foreach(var element in _statUpgrades)
        {
            var upgrade = new BaseStatUpgrade(element.Value.ValueScalingMethod, element.Value.GetLevelUpgrade(rarity).Amount);
            // Removal pushes the inverted upgrade, so it undoes exactly what the same rarity
            // added.
            if (remove)
                upgrade.Invert();

            characterStats.UpdateStaticStatBuff(element.Key, upgrade);
        }
    }
}
