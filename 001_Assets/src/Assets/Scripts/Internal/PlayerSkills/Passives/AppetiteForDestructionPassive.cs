/*
 * Grants a stacking stat bonus each time the tracked count of broken breakables changes, and drops
 * every stack once no further break arrives within a short idle window. ActivatePassive subscribes
 * AddBuff to that stat and calls CalculateBuffs, which turns the passive's current buffed value
 * for each configured stat into a per-stack share based on the stack cap. AddBuff applies one
 * share per break up to the cap and refills the idle timer. Update drains the timer, reports the
 * remaining fraction and calls RemoveBuff at zero, which takes back all applied shares with one
 * inverted upgrade per stat. The description methods build tooltip text from the same stats, and a
 * rarity change recomputes the shares.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Peldedex.Achievements;
using Peldedex.UI;
using I2.Loc;
using DG.Tweening;
using Sirenix.OdinInspector;
using System.Text.RegularExpressions;
using Peldedex.IO;
using FMODUnity;

/// <summary>
/// Appetite for Destruction passive.
/// 
/// A passive that grants the user a stacking bonus to their stats (movement speed by default) for each breakable broken,
/// which is lost after a short time without breaking anything.
/// </summary>
public class AppetiteForDestructionPassive : StackingPlayerPassive
{
    [Header("Appetite for Destruction prarameters")]
    [SerializeField]
    private int _maxApplicationCount = 10;
    [SerializeField]
    private List<ECharacterStatType> _statsToTryBuff = new List<ECharacterStatType>() { ECharacterStatType.MovementSpeed };
    [SerializeField]
    private float _idleTimeAllowed = .2f;
    [SerializeField]
    private LocalizedString _displayHeader = null;

    [Header("SFX parameters")]
    [SerializeField]
    protected EventReference _onReachMaxStacksSFX = new EventReference();

    /// <summary>
    /// The BreakablesBroken stat, whose change event is what drives AddBuff.
    /// </summary>
    private TrackedStat _breakableStat;
    /// <summary>
    /// Counts down in Update. It only becomes positive when AddBuff runs, so the countdown is idle
    /// until the first break.
    /// </summary>
    private float _remainingIdleTime;
    /// <summary>
    /// Stacks currently applied, kept between zero and the cap. RemoveBuff needs it to know how
    /// many shares to take back.
    /// </summary>
    private int _currentApplications;
    /// <summary>
    /// Per-stack upgrade for each buffed stat, rebuilt by CalculateBuffs. Only stats with a
    /// positive base or added-multiplier amount get an entry.
    /// </summary>
    private Dictionary<ECharacterStatType, BaseStatUpgrade> _upgrades = new Dictionary<ECharacterStatType, BaseStatUpgrade>();
    /// <summary>
    /// Stays null when no Hero exists at activation. In that case stacks still count and fire
    /// events, but no stat buffs are applied or removed.
    /// </summary>
    private PlayerCharacterStats _playerStats;
    /// <summary>
    /// May be null, in which case the time spent at max stacks is simply not recorded.
    /// </summary>
    RunStatTracker _runStatTracker = null;

    /// <summary>
    /// Awake function.
    /// 
    /// Sets references.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        _runStatTracker = GameDataTouchpoint.Instance.RunStats;
    }

    /// <summary>
    /// Update.
    /// 
    /// Updates idle time. If the amount of application is maxed, adds to the time tracked at max stacks.
    /// </summary>
    private void Update()
    {
        if (_remainingIdleTime > 0f)
        {
            // Example: with an allowed idle time of 0.2 and a frame of 0.05 seconds after a break,
            // 0.15 remains and listeners receive 0.75.
            _remainingIdleTime -= Time.deltaTime;
            OnActivityChanged?.Invoke(_remainingIdleTime / _idleTimeAllowed);
            if (_remainingIdleTime <= 0f)
            {
                // Returning here skips the max-time tracking for the frame in which the stacks
                // expire, since the count has just been reset to zero.
                RemoveBuff();
                return;
            }
        }
        if (_currentApplications >= _maxApplicationCount && _runStatTracker != null)
        {
            // Adds this frame's duration to the run's AFDMaxTime total while the cap is held, so
            // the total is measured in seconds.
            _runStatTracker.AddFloat("AFDMaxTime", Time.deltaTime);
        }
    }

    /// <summary>
    /// On destroy.
    /// 
    /// Unsubs to events.
    /// </summary>
    private void OnDestroy()
    {
        if (_breakableStat != null)
        {
            // Only unsubscribes when a stat was found, since _breakableStat is null if the lookup
            // never succeeded.
            _breakableStat.OnStatChanged -= AddBuff;
        }
        OnRarityChanged -= RarityChanged;
    }

    /// <summary>
    /// Activate the passive.
    /// 
    /// Links to the trackable stat and starts tracking its change.
    /// </summary>
    public override void ActivatePassive()
    {
        IsActive = true;
        if (Hero.Instance != null)
        {
            // Cached once at activation; AddBuff and RemoveBuff skip stat updates if it is null.
            _playerStats = Hero.Instance.PlayerStats;
        }

        if (Stats.Instance.TryGetStat("BreakablesBroken", out _breakableStat))
        {
            // Each change of the breakables count calls AddBuff with the new count. The count
            // value itself is ignored, so every change means exactly one stack.
            _breakableStat.OnStatChanged += AddBuff;
        }

        // Must run before any break arrives so that _upgrades holds the per-stack shares AddBuff
        // applies.
        CalculateBuffs();

        OnRarityChanged += RarityChanged;
        IsActive = true;
    }

    /// <summary>
    /// Deactivate passive.
    /// 
    /// Unsubs from the trackable stat's events, the active boosts are removed and the tracker is deactivated.
    /// </summary>
    public override void DeactivatePassive()
    {
        // Looks the stat up again to get the instance whose event was subscribed in
        // ActivatePassive.
        if (Stats.Instance.TryGetStat("BreakablesBroken", out _breakableStat))
        {
            _breakableStat.OnStatChanged -= AddBuff;
        }
        // Strips every applied stack from the player and reports zero activity and zero stacks
        // before the passive goes inactive.
        RemoveBuff();
        OnRarityChanged -= RarityChanged;
        IsActive = false;
    }

    private void RarityChanged(ERarity oldRarity, ERarity newRarity)
    {
        // Rebuilds the per-stack shares from the stats at the new rarity.
        CalculateBuffs();
    }

    /// <summary>
    /// Add boost.
    /// 
    /// Adds a boost and resets the idle time. If the instance is already at max stacking limit, only the idle time is reset.
    /// </summary>
    /// <param name="newValue">The new amount of breakables broken.</param>
    private void AddBuff(int newValue)
    {
        // Reset idle time
        _remainingIdleTime = _idleTimeAllowed;
        // Prevents over stacking.
        if (_currentApplications >= _maxApplicationCount)
        {
            // At the cap a break only refreshes the timer, so the bonus is held for as long as
            // breaks keep arriving in time.
            return;
        }

        _currentApplications++;
        // Listeners see the new count before the stat change is applied.
        OnStackCountChanged.Invoke(_currentApplications);
        if (_currentApplications == _maxApplicationCount && !_onReachMaxStacksSFX.IsNull)
            RuntimeManager.PlayOneShot(_onReachMaxStacksSFX, transform.position);

        // Update stat values
        foreach (KeyValuePair<ECharacterStatType, BaseStatUpgrade> upgrade in _upgrades)
        {
            if (_playerStats != null)
            {
                // Applies one per-stack share. Repeated calls across breaks add up to the count of
                // stacks held.
                _playerStats.UpdateStaticStatBuff(upgrade.Key, upgrade.Value);
            }
        }

        // A full activity bar, matching the timer that was just refilled.
        OnActivityChanged?.Invoke(1f);
        OnUse?.Invoke(null, Hero.Instance.transform.position, Quaternion.identity);
    }

    /// <summary>
    /// Calculates new buffs.
    /// 
    /// Function is used when the scaling is updated.
    /// </summary>
    private void CalculateBuffs()
    {
        _upgrades.Clear();
        // With no valid cap the share cannot be computed, and the early return leaves _upgrades
        // empty.
        if (_maxApplicationCount <= 0)
        {
            Peldedex.Logs.Log.PostError("Appetite for destruction has no application count.");
            return;
        }

        foreach (ECharacterStatType upgradeTypes in _statsToTryBuff)
        {
            // Convert stat to weapon stat that can
            // read the buffed value for should it exist.
            EWeaponStatType weaponStatType = upgradeTypes == ECharacterStatType.MovementSpeed ? EWeaponStatType.Movement : PlayerSkills.CharacterToWeaponStat(upgradeTypes);

            // Calculate buff
            BaseStatUpgrade buff = _stats.GetBuffedStat(weaponStatType).GetStatUpgrade();
            // Stats whose buffed value has neither a positive base nor a positive added multiplier
            // get no entry, so breaks never change them.
            if (buff.BaseAmount > 0f || buff.AdditiveMultiplyAmount > 0f)
            {
                if (buff.BaseAmount > 0f)
                {
                    // Passes the difference between one cap-th of the full base amount and the
                    // full amount. Example: base 0.5 with a cap of 10 gives 0.05 - 0.5 = -0.45.
                    buff.UpdateAmount(EValueScalingMethod.Additive, (buff.BaseAmount * (1f / _maxApplicationCount)) - buff.BaseAmount, true);
                }
                else if (buff.AdditiveMultiplyAmount > 0f)
                {
                    // Same split for the added-multiplier amount when there is no positive base
                    // amount.
                    buff.UpdateAmount(EValueScalingMethod.AddedMultiplicative, (buff.AdditiveMultiplyAmount * (1f / _maxApplicationCount)) - buff.AdditiveMultiplyAmount, true);
                }

                if (_upgrades.ContainsKey(upgradeTypes))
                {
                    _upgrades[upgradeTypes] = buff;
                }
                else
                {
                    _upgrades.Add(upgradeTypes, buff);
                }
            }
        }
    }

    /// <summary>
    /// Removes the current buffs on the player.
    /// </summary>
    private void RemoveBuff()
    {
        OnActivityChanged?.Invoke(0f);
        // Only remove stat buffs if any buff has been applied.
        if (_currentApplications != 0)
        {
            foreach (KeyValuePair<ECharacterStatType, BaseStatUpgrade> upgrade in _upgrades)
            {
                BaseStatUpgrade buffToRemove = upgrade.Value.GetInverted();
                if (upgrade.Value.BaseAmount > 0f)
                {
                    // The inverted upgrade already removes one share, and this adds the remaining
                    // count minus one. Example: a share of 0.05 with 4 stacks is inverted to
                    // -0.05, plus 3 × -0.05, for -0.2 in total.
                    buffToRemove.UpdateAmount(EValueScalingMethod.Additive, (_currentApplications - 1) * buffToRemove.BaseAmount, true);
                }
                else if (upgrade.Value.AdditiveMultiplyAmount > 0f)
                {
                    buffToRemove.UpdateAmount(EValueScalingMethod.AddedMultiplicative, (_currentApplications - 1) * buffToRemove.AdditiveMultiplyAmount, true);
                }
                else if (upgrade.Value.MultiplyAmount != 1f)
                {
                    buffToRemove.UpdateAmount(EValueScalingMethod.Multiplicative, Mathf.Pow(buffToRemove.AdditiveMultiplyAmount, _currentApplications - 1) * buffToRemove.AdditiveMultiplyAmount, true);
                }

                if (_playerStats != null)
                {
                    // Reverses all applied stacks for this stat in a single update.
                    _playerStats.UpdateStaticStatBuff(upgrade.Key, buffToRemove);
                }
            }
        }

        // Reset even when nothing was applied, so listeners always get a zero count here.
        _currentApplications = 0;
        OnStackCountChanged?.Invoke(_currentApplications);
    }

    /// <summary>
    /// Returns the buff a player gets when all stacks are applied.
    /// </summary>
    /// <param name="applyPlayerStats"></param>
    /// <param name="rarity"></param>
    /// <returns></returns>
    public override string GetStatsDescription(bool applyPlayerStats = true, ERarity rarity = ERarity.Common)
    {
        string text = base.GetStatsDescription(applyPlayerStats, rarity);
        LocalizationParamsManager localizationParams = GameDataTouchpoint.Instance.LocalizationParameterManager;
        // The header is prepended only when a localization term is set.
        if (!string.IsNullOrEmpty(_displayHeader.mTerm))
        {
            text = StringHelper.AddColor(_displayHeader.ToString(), "#43d18d") + "\n" + text;
        }
        foreach (ECharacterStatType buffType in _statsToTryBuff)
        {
            EWeaponStatType weaponStatType = buffType == ECharacterStatType.MovementSpeed ? EWeaponStatType.Movement : PlayerSkills.CharacterToWeaponStat(buffType);
            // Stats with no weapon equivalent are left out of the text. MovementSpeed is exempt
            // because it was mapped to Movement explicitly.
            if (buffType != ECharacterStatType.MovementSpeed && weaponStatType == EWeaponStatType.Invalid)
            {
                continue;
            }

            BaseStatUpgrade buff = _stats.GetBuffedStat(weaponStatType).GetStatUpgrade();
            if (buff == null)
            {
                // Falls back to the unbuffed stat when the buffed one has no upgrade, and skips
                // the stat if neither does.
                buff = _stats.GetBaseStat(weaponStatType).GetStatUpgrade();
                if (buff == null)
                {
                    continue;
                }
            }
            List<Dictionary<EWeaponStatType, BaseUpgrade>> statClasses = new List<Dictionary<EWeaponStatType, BaseUpgrade>>();

            //Add upgrades of each type and scaling method
            if (rarity != ERarity.Common && rarity != Rarity)
            {
                foreach (IUpgradeStats arrangingUpgrade in _statUpgrades)
                {
                    Dictionary<EWeaponStatType, BaseUpgrade> upgradeClass = arrangingUpgrade.GetModifications();
                    if (upgradeClass != null)
                    {
                        statClasses.Add(upgradeClass);
                    }
                }
            }

            foreach (Dictionary<EWeaponStatType, BaseUpgrade> damageClass in statClasses)
            {
                if (damageClass.ContainsKey(weaponStatType))
                {
                    BaseUpgrade upgrade = damageClass[weaponStatType];
                    // Adds the amount each upgrade gives at the previewed rarity, using that
                    // upgrade's own scaling method.
                    buff.UpdateAmount(upgrade.ValueScalingMethod, upgrade.GetLevelUpgrade(rarity).Amount, true);
                }
            }

            float value = buff.BaseAmount;
            string displayString = string.Empty;
            // Display priority: the base amount if it is non-zero, then the added multiplier if
            // the multiplier is exactly 1, otherwise the multiplier.
            if (value == 0f)
            {
                if (buff.MultiplyAmount == 1f)
                {
                    value = buff.AdditiveMultiplyAmount;
                    displayString = PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.AddedMultiplicative, value, true, weaponStatType);
                }
                else
                {
                    value = buff.MultiplyAmount;
                    displayString = PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.Multiplicative, value, true, weaponStatType);
                }
            }
            else
            {
                displayString = PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.Additive, value, true, weaponStatType);
            }

            // The parameter is named after the weapon stat and is set before the localized line is
            // fetched, so that line can pick up the new value.
            localizationParams.SetParameterValue(weaponStatType.ToString(), displayString, false);

            LocalizedString localizedStat = GameDataTouchpoint.Instance.GetStringForWeaponStat(weaponStatType, true);
            text += localizedStat.ToString() + "\n";
        }

        return text;
    }

    public override string GetUpgradeDescription(ERarity newRarity, ERarity oldRarity)
    {
        string text = base.GetUpgradeDescription(newRarity, oldRarity);
        // Only the damage line is rewritten here, whichever stats the passive buffs.
        EWeaponStatType displayedStatType = EWeaponStatType.Damage;

        LocalizedString localizedStat = GameDataTouchpoint.Instance.GetStringForWeaponStat(displayedStatType, true);
        // Greedy match up to the last colon of the localized damage line. Example: "Damage: +5"
        // yields "Damage:", which later finds that line in the base text.
        Match statNameMatch = Regex.Match(localizedStat.ToString(), "(.*):");
        string damageText = string.Empty;
        if (_statUpgrades != null)
        {
            foreach (IUpgradeStats arrangingUpgrade in _statUpgrades)
            {
                Dictionary<EWeaponStatType, BaseUpgrade> upgradeClass = arrangingUpgrade.GetModifications();
                if (upgradeClass.ContainsKey(displayedStatType))
                {
                    BaseUpgrade upgrade = upgradeClass[displayedStatType];
                    // The change in damage between the old and the new rarity. If it is zero, this
                    // upgrade produces no text.
                    float damageMod = upgrade.GetLevelUpgrade(newRarity).Amount - upgrade.GetLevelUpgrade(oldRarity).Amount;
                    if (damageMod != 0f)
                    {
                        LocalizationParamsManager localizationParams = GameDataTouchpoint.Instance.LocalizationParameterManager;
                        BaseStat playerStats = _stats.GetBuffedStat(displayedStatType);
                        BaseStatUpgrade buff = playerStats.GetStatUpgrade();

                        if (buff == null)
                        {
                            playerStats = _stats.GetBaseStat(displayedStatType);
                            buff = playerStats.GetStatUpgrade();
                            if (buff == null)
                            {
                                // Returns the base text unchanged, without the damage-line
                                // replacement, when no stat upgrade exists.
                                return text;
                            }
                        }
                        float value = buff.BaseAmount;
                        string displayString = string.Empty;
                        if (value == 0f)
                        {
                            if (buff.MultiplyAmount == 1f)
                            {
                                value = buff.AdditiveMultiplyAmount;
                                displayString = PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.AddedMultiplicative, value, true, EWeaponStatType.Damage);
                            }
                            else
                            {
                                value = buff.MultiplyAmount;
                                displayString = PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.Multiplicative, value, true, EWeaponStatType.Damage);
                            }
                        }
                        else
                        {
                            displayString = PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.Additive, value, true, EWeaponStatType.Damage);
                        }

                        // Multiplicative upgrades are applied as a factor of 1 plus the change,
                        // and the others as the change itself.
                        playerStats.UpdateAmount(upgrade.ValueScalingMethod, upgrade.ValueScalingMethod == EValueScalingMethod.Multiplicative ? 1f + damageMod : damageMod, true);

                        // Re-read after the update so the second half of the string shows the
                        // value after the rarity change.
                        buff = playerStats.GetStatUpgrade();

                        if (upgrade.ValueScalingMethod == EValueScalingMethod.Additive)
                        {
                            value = buff.BaseAmount;
                        }
                        else if (upgrade.ValueScalingMethod == EValueScalingMethod.Multiplicative)
                        {
                            value = buff.MultiplyAmount;
                        }
                        else
                        {
                            value = buff.AdditiveMultiplyAmount;
                        }

                        // Builds "old value, arrow sprite, new value in green" for the damage
                        // parameter.
                        displayString += "<sprite index=0>" + StringHelper.AddColor(PlayerSkill.DisplayStringForUpgrade(upgrade.ValueScalingMethod, value, true, EWeaponStatType.Damage), "#43d18d");

                        localizationParams.SetParameterValue(displayedStatType.ToString(), displayString, false);

                        localizedStat = GameDataTouchpoint.Instance.GetStringForWeaponStat(displayedStatType, true);
                        damageText = localizedStat.ToString() + "\n";
                    }
                }
            }
        }
        // Replaces the base text's damage line, from its name through the newline, with the
        // rebuilt line. If no upgrade changed damage, damageText is empty and the line is removed.
        text = Regex.Replace(text, statNameMatch.Groups[0].Value + ".*\\n", damageText);
        return text;
    }

    /// <summary>
    /// Gets the buffs current stack count.
    /// </summary>
    /// <returns></returns>
    public override int GetStackCount()
    {
        // The same counter that AddBuff caps, Update compares against the cap, and RemoveBuff
        // resets to zero.
        return _currentApplications;
    }
}
