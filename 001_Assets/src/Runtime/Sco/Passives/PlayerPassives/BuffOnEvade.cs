/*
 * Gives the hero a short-lived character-stat buff each time HeroHealth raises its evade event.
 * Start hooks the passive's rarity event, caches the hero's health and stats, subscribes to evades
 * only if the passive is already active, and builds the inverse of the buff. Each evade applies
 * _buffChanges through UpdateStaticStatBuff and schedules a coroutine that applies the inverse
 * after _duration seconds. A rarity change takes out the old rarity's level amounts, puts in the
 * new ones and rebuilds the inverse, so the two tables stay paired.
 */
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuffOnEvade : CharacterStatUpgrade, IApplyBuffs
{
    /// <summary>
    /// Seconds between applying the buff and applying its inverse.
    /// </summary>
    [SerializeField] private float _duration = 0.2f;
    [SerializeField] protected Dictionary<ECharacterStatType, BaseStatUpgrade> _buffChanges = new Dictionary<ECharacterStatType, BaseStatUpgrade>();

    [SerializeField] private PlayerPassive _linkedPassive;
    private HeroHealth _linkedHealth;
    private PlayerCharacterStats _playerStats;

    public EBuffType BuffType => EBuffType.Static;

    /// <summary>
    /// Mirror of _buffChanges that undoes it. It is rebuilt after every change to _buffChanges.
    /// </summary>
    protected Dictionary<ECharacterStatType, BaseStatUpgrade> _invertedBuffChanges = new Dictionary<ECharacterStatType, BaseStatUpgrade>();

    private void Start()
    {
        _linkedPassive.OnRarityChanged += OnRarityChanged;
        _linkedHealth = Hero.Instance.HeroHealth;
        _playerStats = Hero.Instance.PlayerStats;

        if (_linkedPassive.IsActive)
        {
            _linkedHealth.OnEvade += OnEvade;
        }

        CreateInvertedBuffChanges();
    }

    public void SetBuffActive(bool active)
    {
        // Unsubscribing first stops repeated calls with true from registering the handler twice.
        // Removing a handler that is not registered does nothing.
        _linkedHealth.OnEvade -= OnEvade;

        if (active)
        {
            _linkedHealth.OnEvade += OnEvade;
        }
    }

    private void CreateInvertedBuffChanges()
    {
        _invertedBuffChanges.Clear();

        foreach (var statChange in _buffChanges)
        {
            // Base and added-multiply amounts are negated and the multiplier is inverted, so base
            // 5, multiplier 1.25, added 0.1 becomes -5, 0.8, -0.1. A multiplier of 0 is kept as 0,
            // since 1/0 is not finite.
            _invertedBuffChanges.Add(statChange.Key, new BaseStatUpgrade(
                -statChange.Value.BaseAmount,
                statChange.Value.MultiplyAmount == 0f ? statChange.Value.MultiplyAmount : 1f / statChange.Value.MultiplyAmount,
                -statChange.Value.AdditiveMultiplyAmount
                ));
        }
    }

    private void OnRarityChanged(ERarity oldRarity, ERarity newRarity)
    {
        // The old rarity's contribution comes out before the new one goes in. The inverse must be
        // rebuilt afterwards, or RemoveBuff would undo stale values.
        UpgradeCurrentBuffs(oldRarity, false);
        UpgradeCurrentBuffs(newRarity, true);
        CreateInvertedBuffChanges();
    }

    private void OnDestroy()
    {
        _linkedPassive.OnRarityChanged -= OnRarityChanged;
        _linkedHealth.OnEvade -= OnEvade;
    }

    private IEnumerator RemoveBuff()
    {
        yield return new WaitForSeconds(_duration);

        // The inverse is read when the wait ends, so it reflects the tables at that moment rather
        // than when the buff was applied.
        foreach (var statChange in _invertedBuffChanges)
        {
            _playerStats.UpdateStaticStatBuff(statChange.Key, statChange.Value);
        }
    }

    private void OnEvade()
    {
        foreach (var statChange in _buffChanges)
        {
            _playerStats.UpdateStaticStatBuff(statChange.Key, statChange.Value);
        }

        CoroutinesForNonBehaviours.StartThisCoroutine(RemoveBuff());
    }

    public virtual void UpgradeCurrentBuffs(ERarity rarity, bool increase)
    {
        // _statUpgrades is inherited and holds the per-rarity level data. Stats with no entry in
        // _buffChanges start from a fresh BaseStatUpgrade.
        foreach (var upgrade in _statUpgrades)
        {
            float statGain = upgrade.Value.GetLevelUpgrade(rarity).Amount;

            if (_buffChanges.ContainsKey(upgrade.Key))
            {
                _buffChanges[upgrade.Key].UpdateAmount(upgrade.Value.ValueScalingMethod, statGain, increase);
            }
            else
            {
                BaseStatUpgrade newUpgrade = new BaseStatUpgrade();
                newUpgrade.UpdateAmount(upgrade.Value.ValueScalingMethod, statGain, increase);
                _buffChanges.Add(upgrade.Key, newUpgrade);
            }
        }
    }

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

    public string GetDescriptionString(ERarity rarity, List<IUpgradeStats> a)
    {
        LocalizationParamsManager manager = GameDataTouchpoint.Instance.LocalizationParameterManager;

        string text = string.Empty;

        foreach (var upgrade in _buffChanges)
        {
            BaseStatUpgrade displayChange = new BaseStatUpgrade(upgrade.Value);
            // For an object with no parent transform, the preview adds the given rarity's level
            // amount to a copy. The stored buff is left untouched.
            if (_statUpgrades.ContainsKey(upgrade.Key) && transform != null && transform.parent == null)
            {
                BaseUpgrade baseUpgrade = _statUpgrades[upgrade.Key];

                displayChange.UpdateAmount(baseUpgrade.ValueScalingMethod, baseUpgrade.GetLevelUpgrade(rarity).Amount, true);
            }

            // Only the first non-neutral part is shown: the base amount, then a multiplier other
            // than 1, then the added multiplier. A multiplier of 1.2 is shown as 0.2.
            if (displayChange.BaseAmount != 0f)
            {
                // The localized stat string reads its value from a parameter named after the stat
                // key, so the parameter must be set before the string is fetched.
                manager.SetParameterValue(upgrade.Key.ToString(), PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.Additive, displayChange.GetBaseStat().GetAmount()), false);
                LocalizedString finalText = GameDataTouchpoint.Instance.GetStringForCharacterStat(upgrade.Key);
                text += finalText.ToString() + "\n";
            }
            else if (displayChange.MultiplyAmount != 1f)
            {
                manager.SetParameterValue(upgrade.Key.ToString(), PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.Multiplicative, displayChange.MultiplyAmount - 1f), false);
                LocalizedString finalText = GameDataTouchpoint.Instance.GetStringForCharacterStat(upgrade.Key);
                text += finalText.ToString() + "\n";
            }
            else if (displayChange.AdditiveMultiplyAmount != 0f)
            {
                manager.SetParameterValue(upgrade.Key.ToString(), PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.AddedMultiplicative, displayChange.AdditiveMultiplyAmount), true);
                LocalizedString finalText = GameDataTouchpoint.Instance.GetStringForCharacterStat(upgrade.Key);
                text += finalText.ToString() + "\n";
            }
        }

        // The colored header is prefixed only when at least one line was produced and the header
        // has a term.
        if (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(_displayHeader.mTerm))
        {
            text = StringHelper.AddColor(_displayHeader.ToString(), "#43d18d") + "\n" + text;
        }

        return text;
    }

    public BaseStatUpgrade GetUpgrade(ECharacterStatType characterStatType)
    {
        // Returns null for stats this buff does not change.
        if (!_buffChanges.ContainsKey(characterStatType))
        {
            return null;
        }

        return _buffChanges[characterStatType];
    }

    public BaseStatUpgrade GetUpgrade(EWeaponStatType characterStatType)
    {
        return null;
    }

    public override bool AppliesTo(object possibleTarget)
    {
        // Matches only the stats instance cached in Start.
        return possibleTarget is PlayerCharacterStats stats && stats == _playerStats;
    }

    public int GetAmountOfApplications()
    {
        return 0;
    }
}
