/*
 * Passive that grants one stack of stat buffs per living summon. It listens to the hero's summon
 * events, applying one stack on each spawn and reverting one on each death. On a rarity change it
 * reverts every stack and rebuilds the per-stack upgrades from the new stats. _upgrades holds the
 * single-stack upgrade for each stat, and _currentApplications counts the stacks that have been
 * applied.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using FMODUnity;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Passive para o skill VAN
/// </summary>
public class VANPassive : StackingPlayerPassive
{
    /// <summary>
    /// Defaults to Damage only.
    /// </summary>
    [SerializeField]
    private List<ECharacterStatType> _statsToTryBuff = new() { ECharacterStatType.Damage };
    
    [SerializeField]
    private LocalizedString _displayHeader;
    
    [Header("SFX parameters")]
    [SerializeField]
    private EventReference _onStackCountChanged;
    
    private int _currentApplications;
    private PlayerCharacterStats _playerStats;
    /// <summary>
    /// One stack's upgrade for each stat; RemoveBuffs derives its reverts from these.
    /// </summary>
    private readonly Dictionary<ECharacterStatType, BaseStatUpgrade> _upgrades = new();

    private void OnDestroy()
    {
        if (Hero.Instance != null)
        {
            Hero.Instance.PlayerSkills.OnSummonSpawned -= OnSummon;
            Hero.Instance.PlayerSkills.OnSummonDied -= OnSummonDied;
        }
        OnRarityChanged -= RarityChanged;
    }

    private void RarityChanged(ERarity oldRarity, ERarity newRarity)
    {
        // Reverting before CalculateBuffs matters: the reverts must come from the old upgrades
        // that were actually applied, not from the new rarity's values.
        RemoveBuffs(_currentApplications);
        CalculateBuffs();
        for (var i = 0; i < _currentApplications; i++)
        {
            ApplyAllBuffs();
        }
    }

    private void CalculateBuffs()
    {
        // Cleared first, so a stat listed twice ends up with its later upgrade.
        _upgrades.Clear();
        foreach (var stat in _statsToTryBuff)
        {
            // HealthRegen is mapped to Healing explicitly; every other stat goes through
            // CharacterToWeaponStat.
            var weapon = stat == ECharacterStatType.HealthRegen ? EWeaponStatType.Healing : PlayerSkills.CharacterToWeaponStat(stat);
            var upgrade = _stats.GetBuffedStat(weapon).GetStatUpgrade();
            // Stats with neither a positive base amount nor a positive additive multiplier get no
            // entry, so they are never applied or reverted.
            if (upgrade.BaseAmount <= 0 && upgrade.AdditiveMultiplyAmount <= 0) continue;

            if (_upgrades.ContainsKey(stat)) _upgrades[stat] = upgrade;
            else _upgrades.Add(stat, upgrade);
        }
    }
    
    /// <summary>
    /// Applies exactly one stack; callers loop it once per stack. Without player stats nothing is
    /// applied.
    /// </summary>
    private void ApplyAllBuffs()
    {
        foreach (var kvp in _upgrades)
        {
            if (_playerStats != null) _playerStats.UpdateStaticStatBuff(kvp.Key, kvp.Value);
        }
    }

    public override void ActivatePassive()
    {
        IsActive = true;

        if (Hero.Instance != null)
        {
            Hero.Instance.PlayerSkills.OnSummonSpawned += OnSummon;
            Hero.Instance.PlayerSkills.OnSummonDied += OnSummonDied;
            // Stacks start at the number of summons already alive. ActivatePassive then applies
            // one stack for each of them.
            _currentApplications = Hero.Instance.PlayerSkills.AmountOfSummons;
            _playerStats = Hero.Instance.PlayerStats;
        }

        OnRarityChanged += RarityChanged;
        
        CalculateBuffs();
        for (var i = 0; i < _currentApplications; i++)
        {
            ApplyAllBuffs();
        }
    }
    
    private void OnSummonDied()
    {
        // The buff is reverted before the count drops, because RemoveBuffs clamps its stack count
        // against _currentApplications.
        RemoveBuffs(1);
        _currentApplications--;
        OnActivityChanged?.Invoke(_currentApplications);
        OnStackCountChanged?.Invoke(_currentApplications);
    }

    private void OnSummon()
    {
        // The new stack is applied before the count rises.
        ApplyAllBuffs();
        _currentApplications++;
        StatisticsHelper.AddInt("StacksOfVAN");
        OnActivityChanged?.Invoke(_currentApplications);
        OnStackCountChanged?.Invoke(_currentApplications);
    }

    public override void DeactivatePassive()
    {
        IsActive = false;

        if (Hero.Instance != null)
        {
            Hero.Instance.PlayerSkills.OnSummonSpawned -= OnSummon;
            Hero.Instance.PlayerSkills.OnSummonDied -= OnSummonDied;
        }
        RemoveAllBuffs();
        
        OnRarityChanged -= RarityChanged;
    }

    private void RemoveAllBuffs()
    {
        // Listeners get 0 before the stacks are reverted; OnStackCountChanged fires afterwards.
        OnActivityChanged?.Invoke(0);
        RemoveBuffs(_currentApplications);
        _currentApplications = 0;
        OnStackCountChanged?.Invoke(_currentApplications);
    }

    private void RemoveBuffs(int stacks)
    {
        // Clamped to the applied count: asking for 5 with 3 applied reverts 3.
        if (_currentApplications < stacks)
            stacks = _currentApplications;

        foreach (var kvp in _upgrades)
        {
            // The revert starts as the inverse of one stack, and UpdateAmount is passed (stacks -
            // 1) times its amount. With 3 stacks and an inverted base of -5, the additive update
            // passes -10.
            var revert = kvp.Value.GetInverted();
            
            if (kvp.Value.BaseAmount > 0f)
                revert.UpdateAmount(EValueScalingMethod.Additive, (stacks - 1) * revert.BaseAmount);
            else if (kvp.Value.AdditiveMultiplyAmount > 0f)
                revert.UpdateAmount(EValueScalingMethod.AddedMultiplicative, (stacks - 1) * revert.AdditiveMultiplyAmount);
            else if (kvp.Value.MultiplyAmount != 1f)
                revert.UpdateAmount(EValueScalingMethod.Multiplicative, Mathf.Pow(revert.AdditiveMultiplyAmount, stacks - 1) * revert.AdditiveMultiplyAmount);

            if (_playerStats != null) _playerStats.UpdateStaticStatBuff(kvp.Key, revert);
        }
    }

    public override string GetStatsDescription(bool applyPlayerStats = true, ERarity rarity = ERarity.Common)
    {
        var description = base.GetStatsDescription(applyPlayerStats, rarity);
        var parameters = GameDataTouchpoint.Instance.LocalizationParameterManager;
        
        // An unset header term adds no header line; otherwise the colored header goes first.
        if (!String.IsNullOrEmpty(_displayHeader.mTerm))
            description = StringHelper.AddColor(_displayHeader.ToString(), "#43d18d") + "\n" + description;

        foreach (var echaracterstattype in _statsToTryBuff)
        {
            var weapon = PlayerSkills.CharacterToWeaponStat(echaracterstattype);
            if (weapon == EWeaponStatType.Invalid) continue;
            
            /* fetch upgrade */
            var upgrade = _stats.GetBuffedStat(weapon).GetStatUpgrade() ?? _stats.GetBaseStat(weapon).GetStatUpgrade();
            if (upgrade == null) continue;

            var upgradesForRarity = new List<Dictionary<EWeaponStatType, BaseUpgrade>>();
            
            // Rarity modifications are applied only when previewing a rarity other than Common and
            // other than the current one.
            if (rarity != ERarity.Common && rarity != Rarity)
            {
                foreach (var statUpgrade in _statUpgrades)
                {
                    var modifications = statUpgrade.GetModifications();
                    if (modifications == null) continue;

                    upgradesForRarity.Add(modifications);
                }
            }

            foreach (var dictionary in upgradesForRarity)
            {
                if (!dictionary.ContainsKey(weapon)) continue;
                var mod = dictionary[weapon];
                upgrade.UpdateAmount(mod.ValueScalingMethod, mod.GetLevelUpgrade(rarity).Amount);
            }

            var amount = upgrade.BaseAmount;
            var amountText = string.Empty;

            // Only stats with no base amount add a line. The line is added-multiplicative when
            // MultiplyAmount is 1, multiplicative otherwise.
            if (amount == 0f)
            {
                if (upgrade.MultiplyAmount == 1)
                {
                    amount = upgrade.AdditiveMultiplyAmount;
                    amountText = PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.AddedMultiplicative, amount, true, weapon);
                }
                else
                {
                    amount = upgrade.MultiplyAmount;
                    amountText = PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.Multiplicative, amount, true, weapon);
                }

                // The value is stored under the weapon stat's name before the localized string is
                // fetched.
                parameters.SetParameterValue(weapon.ToString(), amountText, false);
                var loc = GameDataTouchpoint.Instance.GetStringForWeaponStat(weapon, true);
                description = description + loc + "\n";
            }
        }

        return description;
    }

    public override int GetStackCount()
    {
        return _currentApplications;
    }
}
