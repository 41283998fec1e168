using System.Linq;
using I2.Loc;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Peldedex.Achievements;
using Peldedex.UI;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// AfterImage passive that will periodically apply a status on yourself when below max stacks.
/// Additionally grants a buff on evasion while active.
/// </summary>
public class AfterImagePassive : StackingPlayerPassive
{
    private BeatSecondVariable _applicationInterval = new BeatSecondVariable(0f, false);
    private int _maxAmountOfApplications = 0;
    private float _timeToNextApplication = 0f;

    private HeroHealth _playerHealth = null;
    private StackingStatusEffect _linkedEffect = null;

    [SerializeField]
    protected ApplyStatusEffect _statusApplier = null;
    [OdinSerialize]
    protected BuffOnEvade _evasionBuff = null;

    /// <summary>
    /// Remove listeners and resets values and references.
    /// </summary>
    private void OnDestroy()
    {
        OnRarityChanged -= RarityChanged;
        if (PaceController.Instance != null)
            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
    }

    /// <summary>
    /// The passive's data was updated.
    /// </summary>
    /// <param name="oldRarity"></param>
    /// <param name="newRarity"></param>
    private void RarityChanged(ERarity oldRarity, ERarity newRarity)
    {
        // The interval is rebuilt only while it is positive. Deactivation sets it to -1, so a
        // rarity change on an inactive passive cannot revive the countdown.
        if (_applicationInterval > 0f)
        {
            // One is added to the stat value. For a value of 4, progress after one beat is (4 - 3)
            // / 4 = 0.25, and the status is applied on the fourth beat.
            _applicationInterval = new BeatSecondVariable(_stats.GetBuffedStat(EWeaponStatType.HitInterval).GetAmount() + 1f, true);
        }
        // The cast truncates, so a stat of 2.7 allows 2 stacks.
        _maxAmountOfApplications = (int)_stats.GetBuffedStat(EWeaponStatType.StatusStacks).GetAmount();
        OnStacksChanged();
    }

    /// <summary>
    /// Counts down the timer if an application is pending. Applies a status if it is deemed applicable.
    /// </summary>
    private void OnBeat()
    {
        if (_timeToNextApplication > 0f)
        {
            _timeToNextApplication -= 1;
            //Set progress
            if (_applicationInterval != 0)
                OnActivityChanged?.Invoke((float)(_applicationInterval - _timeToNextApplication) / _applicationInterval);

            // Out of time?
            if (_timeToNextApplication <= 0)
            {
                // If nothing may be applied when the timer runs out, the timer stays at or below
                // zero. It restarts only when OnStacksChanged is next called.
                if (ShouldApplyStatus())
                {
                    //Apply
                    _statusApplier.ApplyStatus();
                    // Linking to the applied status lets its stack and deactivation events restart
                    // the countdown from now on.
                    SubToStatus();
                }
            }
        }
    }

    /// <summary>
    /// Check if a status should be applied. 
    /// 
    /// True if and only if the player already has the status applied and is below max stack. Applying will therefore simply add a stack.
    /// True if the player is not affected by any of the to-be-applied status, but can currently have any so applying will lead to the status getting the first stack.
    /// In other cases false;
    /// </summary>
    /// <returns></returns>
    private bool ShouldApplyStatus()
    {
        if (_playerHealth != null)
        {
            // Linked to an existing status
            if (_linkedEffect != null)
            {
                return _linkedEffect.GetStackAmount() < _maxAmountOfApplications;
            }
            // Affected by any of the statuses this passive can start applying
            else if (_playerHealth.AffectedByStatus(_statusApplier.StatusTypes))
            {
                // Only stacking statuses count. Non-stacking matches are skipped, and if no match
                // is below the max the result is false.
                EStatusType flags = _statusApplier.StatusTypes;
                foreach (EStatusType entryValue in System.Enum.GetValues(typeof(EStatusType)))
                {
                    if (flags.HasFlag(entryValue))
                    {
                        if (_playerHealth.GetStatus(entryValue) is StackingStatusEffect statusEffect && statusEffect.GetStackAmount() < _maxAmountOfApplications)
                            return true;
                    }
                }
            }
            // Not affected by, can thus apply the effect and therefore all default paramteres regarding application holds
            else
            {
                // With no matching status on the player, a max of zero stacks means nothing is
                // ever applied.
                return _maxAmountOfApplications > 0;
            }
        }
        // With no linked health, which is always the case while inactive, nothing is applied.
        return false;
    }

    /// <summary>
    /// Looks if the player has the applied effect on self.
    /// 
    /// If so subscribes to its changes.
    /// </summary>
    private void SubToStatus()
    {
        // At most one status is linked: the first stacking match in enum order.
        if (_linkedEffect == null && _playerHealth != null && _playerHealth.AffectedByStatus(_statusApplier.StatusTypes))
        {
            EStatusType flags = _statusApplier.StatusTypes;
            foreach (EStatusType entryValue in System.Enum.GetValues(typeof(EStatusType)))
            {
                if (flags.HasFlag(entryValue))
                {
                    if (_playerHealth.GetStatus(entryValue) is StackingStatusEffect statusEffect)
                    {
                        statusEffect.OnStacksChanged += OnStacksChanged;
                        statusEffect.OnDeactivated += OnStatusDeactivated;
                        _linkedEffect = statusEffect;
                        // Refreshes the stack display and may start the next countdown right away.
                        OnStacksChanged();
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The linked status no longer applies on the player.
    /// 
    /// Checks if there are any linked status and if so unsubs from its events.
    /// </summary>
    private void OnStatusDeactivated()
    {
        // Unsubscribing keeps a finished status from calling back into this passive.
        if (_linkedEffect != null)
        {
            _linkedEffect.OnStacksChanged -= OnStacksChanged;
            _linkedEffect.OnDeactivated -= OnStatusDeactivated;
            _linkedEffect = null;
        }
        OnStacksChanged();
    }

    /// <summary>
    /// Gets the current associated status's stack count.
    /// </summary>
    /// <returns>Current stack count.</returns>
    public override int GetStackCount()
    {
        // Reports the first stacking match, or 0 when inactive or unaffected.
        if (_playerHealth != null && _playerHealth.AffectedByStatus(_statusApplier.StatusTypes))
        {
            EStatusType flags = _statusApplier.StatusTypes;
            foreach (EStatusType entryValue in System.Enum.GetValues(typeof(EStatusType)))
            {
                if (flags.HasFlag(entryValue))
                {
                    if (_playerHealth.GetStatus(entryValue) is StackingStatusEffect statusEffect)
                        return statusEffect.GetStackAmount();
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Reset timer counter based on state. 
    /// 
    /// If below stack count start timer anew.
    /// </summary>
    private void OnStacksChanged()
    {
        if (IsActive && _linkedEffect != null && _playerHealth != null && _playerHealth.AffectedByStatus(_statusApplier.StatusTypes))
        {
            EStatusType flags = _statusApplier.StatusTypes;
            foreach (EStatusType entryValue in System.Enum.GetValues(typeof(EStatusType)))
            {
                if (flags.HasFlag(entryValue))
                {
                    if (_playerHealth.GetStatus(entryValue) is StackingStatusEffect statusEffect)
                    {
                        OnStackCountChanged?.Invoke(statusEffect.GetStackAmount());
                        break;
                    }
                }
            }
        }
        // The timer restarts only when no countdown is pending, so stack changes in the middle of
        // a countdown don't reset its progress.
        if (IsActive && ShouldApplyStatus() && _timeToNextApplication <= 0)
        {
            OnActivityChanged?.Invoke(0f);
            _timeToNextApplication = _applicationInterval;
        }
    }

    /// <summary>
    /// Activates the passive.
    /// </summary>
    public override void ActivatePassive()
    {
        OnRarityChanged += RarityChanged;
        // Removing the listener first stops repeated activation from adding OnBeat to the beat
        // event twice.
        PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        PaceController.Instance.BeatEvent.AddListener(OnBeat);
        _applicationInterval = new BeatSecondVariable(_stats.GetBuffedStat(EWeaponStatType.HitInterval).GetAmount() + 1f, true);
        _maxAmountOfApplications = (int)_stats.GetBuffedStat(EWeaponStatType.StatusStacks).GetAmount();
        IsActive = true;
        // This must be set before ShouldApplyStatus, which returns false while it is null.
        _playerHealth = Hero.Instance.HeroHealth;
        _evasionBuff.SetBuffActive(true);
        if (ShouldApplyStatus())
        {
            _timeToNextApplication = _applicationInterval;
        }
    }

    /// <summary>
    /// Deactivated the passive.
    /// </summary>
    public override void DeactivatePassive()
    {
        // Order matters here. Clearing _playerHealth and setting the timer and interval to -1
        // stops OnBeat counting and stops RarityChanged rebuilding the interval. With IsActive
        // already false, the OnStacksChanged call inside OnStatusDeactivated does nothing.
        IsActive = false;
        _evasionBuff.SetBuffActive(false);
        _playerHealth = null;
        _timeToNextApplication = -1f;
        _applicationInterval = new BeatSecondVariable(-1f, true);
        OnStatusDeactivated();
        PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        OnRarityChanged -= RarityChanged;
    }

    /// <summary>
    /// Gets the stat info text for the Afterimage passive.
    /// </summary>
    /// <param name="applyPlayerStats">Bool that says whether or not the players values should be considered in the displayed value.</param>
    /// <param name="rarity">The rarity that the passives uses to base some of its calculations on.</param>
    /// <returns>The stat sheet of the passive.</returns>
    public override string GetStatsDescription(bool applyPlayerStats = true, ERarity rarity = ERarity.Common)
    {
        if (_stats == null)
            return string.Empty;

        BaseStat valueToConsider;
        string returnDescription = string.Empty;

        LocalizationParamsManager localizationParams = GameDataTouchpoint.Instance.LocalizationParameterManager;
        PlayerCharacterStats playerWeaponStats = Hero.Instance.PlayerStats;
        BaseStat playerStat = null;

        System.Collections.Generic.List<System.Collections.Generic.Dictionary<EWeaponStatType, BaseUpgrade>> statClasses = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<EWeaponStatType, BaseUpgrade>>();
        // Upgrade values are folded in only for a non-Common rarity on an object without a parent.
        if (rarity != ERarity.Common && transform != null && transform.parent == null)
        {
            foreach (IUpgradeStats arrangingUpgrade in _statUpgrades)
            {
                System.Collections.Generic.Dictionary<EWeaponStatType, BaseUpgrade> upgradeClass = arrangingUpgrade.GetModifications();
                if (upgradeClass != null)
                {
                    statClasses.Add(upgradeClass);
                }
            }
        }
        returnDescription += _statusApplier.GetDescriptionString(rarity, _statUpgrades);
        foreach (EWeaponStatType stat in System.Enum.GetValues(typeof(EWeaponStatType)))
        {
            if (stat != EWeaponStatType.StatusStacks)
            {
                valueToConsider = _stats.GetBuffedStat(stat);
                foreach (System.Collections.Generic.Dictionary<EWeaponStatType, BaseUpgrade> damageClass in statClasses)
                {
                    if (damageClass.ContainsKey(stat))
                    {
                        BaseUpgrade buff = damageClass[stat];
                        valueToConsider.UpdateAmount(buff.ValueScalingMethod, buff.GetLevelUpgrade(rarity).Amount, true);
                    }
                }
                // If the buffed value is zero, the base value is used instead. The stat is left
                // out only when both are zero.
                if (valueToConsider.GetAmount() == 0)
                {
                    valueToConsider = _stats.GetBaseStat(stat);
                    if (valueToConsider.GetAmount() == 0)
                        continue;
                }

                if (applyPlayerStats)
                {
                    ECharacterStatType playerStatType = PlayerSkills.WeaponToCharacterStat(stat);
                    if (playerStatType != ECharacterStatType.Invalid)
                    {
                        playerStat = playerWeaponStats.GetBuffedStat(playerStatType);
                    }
                }

                // The parameter is named after the enum value, and it must be set before the
                // localized line that reads it is fetched.
                localizationParams.SetParameterValue(stat.ToString(), PlayerSkill.DisplayStringForWeaponType(stat, (playerStat != null ? valueToConsider + playerStat : valueToConsider).GetAmount()), false);

                LocalizedString localizedStat = GameDataTouchpoint.Instance.GetStringForWeaponStat(stat, false);
                returnDescription += localizedStat.ToString() + "\n";
                // Cleared so a player stat is not added to the next stat in the loop.
                playerStat = null;
            }
        }
        returnDescription += "\n";
        returnDescription += _evasionBuff.GetDescriptionString(rarity, _statUpgrades) + "\n";

        return returnDescription;
    }
}
