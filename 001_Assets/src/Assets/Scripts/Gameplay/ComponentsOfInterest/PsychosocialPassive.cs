/*
 * A stacking passive that builds character stat buffs from status effects. Each time a status of
 * the configured type is created, one stack is added, up to a cap. When no matching status arrives
 * within a time window, all stacks are dropped. CalculateBuffs splits each configured stat's
 * buffed value into a per-stack share. OnStatusApplied applies one share to the player's stats for
 * each stack, and RemoveBuffs applies the inverse scaled by the stack count. Update runs the
 * window down, reports how much of it remains, and records time spent at full stacks. A rarity
 * change removes the stacks, recomputes the shares and reapplies the same count.
 */
using I2.Loc;
using Peldedex.Logs;
using Peldedex.UnityTools;
using System.Collections.Generic;
using UnityEngine;

public class PsychosocialPassive : StackingPlayerPassive
{
    [Header("Psychosocial parameters")]
    [SerializeField]
    private EStatusType _relatedStatusType;
    /// <summary>
    /// Both the stack cap and the divisor for per-stack shares. A value of zero or less makes
    /// CalculateBuffs log an error and leave no buffs.
    /// </summary>
    [SerializeField]
    private int _maxApplicationCount = 10;
    [SerializeField]
    private List<ECharacterStatType> _statsToTryBuff = new List<ECharacterStatType>() { ECharacterStatType.HealthRegen };

    [SerializeField]
    private LocalizedString _displayHeader = null;

    /// <summary>
    /// Window that every matching status resets. When it runs out, all stacks are removed.
    /// </summary>
    [SerializeField]
    private BeatSecondVariable _maxTimeBetweenSlows = new BeatSecondVariable(1, true);

    [Header("SFX parameters")]
    [SerializeField]
    private FMODUnity.EventReference _onReachMaxStackSFX = new FMODUnity.EventReference();

    /// <summary>
    /// Number of stacks currently applied to the player's stats. RemoveBuffs undoes exactly this
    /// many, so it must match what was applied.
    /// </summary>
    private int _currentApplications = 0;
    /// <summary>
    /// Copy of the cap set by CalculateBuffs. It is zero before activation, so no stack can be
    /// added until then.
    /// </summary>
    private int _maxAmountOfApplications = 0;
    private float _timeToNextApplication = 0;
    /// <summary>
    /// A positive value means the window is running. Activation sets -1 so that Update stays idle
    /// until the first matching status.
    /// </summary>
    private float _remainingUpTime = 0;

    private PlayerCharacterStats _playerStats;

    /// <summary>
    /// One stack's worth of each buffed stat, filled by CalculateBuffs.
    /// </summary>
    private Dictionary<ECharacterStatType, BaseStatUpgrade> _upgrades = new Dictionary<ECharacterStatType, BaseStatUpgrade>();
    private RunStatTracker _runStatTracker;

    protected override void Awake()
    {
        base.Awake();
        // Cached once here for the max-stack time tracking in Update.
        _runStatTracker = GameDataTouchpoint.Instance.RunStats;
    }

    private void OnDestroy()
    {
        if (StatusCollection.Instance != null)
        {
            StatusCollection.Instance.OnStatusEffectCreated -= OnStatusApplied;
        }
        OnRarityChanged -= RarityChanged;
    }

    private void Update()
    {
        if(_remainingUpTime > 0)
        {
            _remainingUpTime -= Time.deltaTime;

            // Reports the remaining fraction of the window, falling from 1 toward 0.
            OnActivityChanged?.Invoke(_remainingUpTime / _maxTimeBetweenSlows);
            if (_remainingUpTime <= 0)
            {
                // Expiry clears every stack. The return skips max-stack tracking for this frame.
                RemoveBuff(0, false, EStatusType.None, null);
                return;
            }
        }

        // Adds this frame's time to the run statistic "PsychosocialMaxTime" while stacks are at
        // the cap.
        if(_currentApplications >= _maxApplicationCount && _runStatTracker != null)
        {
            _runStatTracker.AddFloat("PsychosocialMaxTime", Time.deltaTime);
        }

    }

    private void RarityChanged(ERarity oldRarity, ERarity newRarity)
    {
        // Removal must use the old per-stack values before CalculateBuffs replaces them.
        // RemoveBuffs leaves _currentApplications unchanged, so the loop reapplies the same number
        // of stacks at the new values.
        RemoveBuffs();

        CalculateBuffs();
        for(int i = 0; i < _currentApplications; i++)
        {
            ApplyAllBuffs();
        }
    }

    private void CalculateBuffs()
    {
        _maxAmountOfApplications = _maxApplicationCount;
        // Clearing first means a stat that no longer qualifies is dropped rather than keeping a
        // stale share.
        _upgrades.Clear();

        if (_maxApplicationCount <= 0)
        {
            Log.PostError("KickstartMyHeart has no application count.");
            return;
        }

        foreach (var stat in _statsToTryBuff)
        {
            EWeaponStatType weponStat = stat == ECharacterStatType.HealthRegen ? EWeaponStatType.Healing : PlayerSkills.CharacterToWeaponStat(stat);
            BaseStatUpgrade upgrade = _stats.GetBuffedStat(weponStat).GetStatUpgrade();
            // Only stats with a positive base or a positive additive multiplier are split and
            // stored. A stat with only a multiplicative part, or no value at all, is never buffed.
            if (upgrade.BaseAmount > 0 || upgrade.AdditiveMultiplyAmount > 0)
            {
                if (upgrade.BaseAmount > 0)
                {
                    // Passes the delta x/n − x. With a base of 10 and a cap of 10 this is 1 − 10 =
                    // −9, which, once added, leaves 1 per stack.
                    upgrade.UpdateAmount(EValueScalingMethod.Additive, (upgrade.BaseAmount * (1f / _maxApplicationCount))
                        - upgrade.BaseAmount, true);
                }
                else if (upgrade.AdditiveMultiplyAmount > 0)
                {
                    upgrade.UpdateAmount(EValueScalingMethod.AddedMultiplicative, (upgrade.AdditiveMultiplyAmount * (1f / _maxApplicationCount))
                        - upgrade.AdditiveMultiplyAmount, true);
                }

                if (_upgrades.ContainsKey(stat))
                {
                    _upgrades[stat] = upgrade;
                }
                else
                {
                    _upgrades.Add(stat, upgrade);
                }
            }
        }
    }

    private void ApplyAllBuffs()
    {
        foreach (KeyValuePair<ECharacterStatType, BaseStatUpgrade> upgrade in _upgrades)
        {
            // Nothing is applied when activation found no StatusCollection, because _playerStats
            // was never set.
            if(_playerStats != null)
            {
                _playerStats.UpdateStaticStatBuff(upgrade.Key, upgrade.Value);
            }
        }
    }

    public override void ActivatePassive()
    {
        IsActive = true;
        if(StatusCollection.Instance != null)
        {
            StatusCollection.Instance.OnStatusEffectCreated += OnStatusApplied;
            // The player stats are fetched only when StatusCollection exists, alongside the
            // subscription.
            _playerStats = Hero.Instance.PlayerStats;
        }

        // Rarity changes are handled only while active; deactivation and destruction remove this
        // handler.
        OnRarityChanged += RarityChanged;

        CalculateBuffs();

        _remainingUpTime = -1;
    }

    private void OnStatusApplied(EStatusType status)
    {
        // A stack is added only below the cap and only when the status contains every bit of the
        // related type. A zero related type would match every status.
        if (_maxAmountOfApplications > _currentApplications && status.HasFlag(_relatedStatusType))
        {
            ApplyAllBuffs();

            OnUse?.Invoke(null, Hero.Instance.transform.position, Quaternion.identity);

            _currentApplications++;
            OnStackCountChanged?.Invoke(_currentApplications);
            // The sound plays once, on the stack that reaches the cap, provided an FMOD event is
            // assigned.
            if (_currentApplications >= _maxAmountOfApplications && !_onReachMaxStackSFX.IsNull)
            {
                FMODUnity.RuntimeManager.PlayOneShot(_onReachMaxStackSFX, transform.position);
            }

            // Each new stack restarts the full window.
            _remainingUpTime = _maxTimeBetweenSlows;
        }
        else if(_currentApplications >= _maxAmountOfApplications && status.HasFlag(_relatedStatusType))
        {
            // At the cap, matching statuses still keep the window alive without adding stacks.
            _remainingUpTime = _maxTimeBetweenSlows;
        }
    }

    public override void DeactivatePassive()
    {
        IsActive = false;
        if (StatusCollection.Instance != null)
        {
            StatusCollection.Instance.OnStatusEffectCreated -= OnStatusApplied;
        }
        // Uses the same clearing path as window expiry: removes stat buffs, zeroes the count and
        // notifies listeners.
        RemoveBuff(0, false, EStatusType.None, null);
        _timeToNextApplication = -1f;

        OnRarityChanged -= RarityChanged;
    }

    private void RemoveBuff(float amount, bool crit, EStatusType status, GameObject a)
    {
        // Its parameters are not used; it always clears every stack and reports zero activity.
        OnActivityChanged?.Invoke(0);

        RemoveBuffs();
        _currentApplications = 0;
        OnStackCountChanged?.Invoke(_currentApplications);
    }

    private void RemoveBuffs()
    {
        // With no stacks applied there is nothing to undo.
        if (_currentApplications == 0)
        {
            return;
        }
        foreach (KeyValuePair<ECharacterStatType, BaseStatUpgrade> upgrade in _upgrades)
        {
            // GetInverted gives the undo of one stack, and the update adds (count − 1) more of it.
            // With 4 stacks, an inverted base b becomes b + 3b = 4b.
            BaseStatUpgrade val = upgrade.Value.GetInverted();
            if (upgrade.Value.BaseAmount > 0)
            {
                val.UpdateAmount(EValueScalingMethod.Additive, (_currentApplications - 1) * val.BaseAmount, true);
            }
            else if (upgrade.Value.AdditiveMultiplyAmount > 0)
            {
                val.UpdateAmount(EValueScalingMethod.AddedMultiplicative, (_currentApplications - 1) * val.AdditiveMultiplyAmount, true);
            }
            else if (upgrade.Value.MultiplyAmount != 1)
            {
                val.UpdateAmount(EValueScalingMethod.Multiplicative, Mathf.Pow(val.AdditiveMultiplyAmount, (_currentApplications - 1)) * val.AdditiveMultiplyAmount, true);
            }
            if (_playerStats != null)
            {
                _playerStats.UpdateStaticStatBuff(upgrade.Key, val);
            }
        }
    }

    #region GetStatsDescription
    public override string GetStatsDescription(bool applyPlayerStats = true, ERarity rarity = ERarity.Common)
    {
        string resultString = base.GetStatsDescription(applyPlayerStats, rarity);
        EWeaponStatType type;
        var parameterManager = GameDataTouchpoint.Instance.LocalizationParameterManager;

        // The header is prepended in green only when its localization term is set.
        if (!string.IsNullOrEmpty(_displayHeader.mTerm))
        {
            resultString = StringHelper.AddColor(_displayHeader.ToString(), "#43d18d") + "\n" + resultString;
        }

        foreach (ECharacterStatType t in _statsToTryBuff)
        {
            type = t == ECharacterStatType.HealthRegen ? EWeaponStatType.Healing : PlayerSkills.CharacterToWeaponStat(t);
            // Stat types that map to the enum's default value are skipped.
            if (type == default(EWeaponStatType))
            {
                continue;
            }
            BaseStatUpgrade item = _stats.GetBuffedStat(type).GetStatUpgrade();
            // Falls back to the base stat when the buffed stat yields no upgrade, and skips the
            // type if both are null.
            if (item == null)
            {
                item = _stats.GetBaseStat(type).GetStatUpgrade();
                if (item == null)
                {
                    continue;
                }
            }

            List<Dictionary<EWeaponStatType, BaseUpgrade>> upgrades = new List<Dictionary<EWeaponStatType, BaseUpgrade>>();

            // Modifications are previewed only when a rarity other than Common and other than the
            // current one is requested.
            if (rarity != ERarity.Common && rarity != Rarity)
            {
                foreach (IUpgradeStats upgrade in _statUpgrades)
                {
                    var mods = upgrade.GetModifications();
                    if (mods != null)
                    {
                        upgrades.Add(mods);
                    }
                }
            }

            foreach (var dic in upgrades)
            {
                if (dic.ContainsKey(type))
                {
                    var mod = dic[type];
                    item.UpdateAmount(mod.ValueScalingMethod, mod.GetLevelUpgrade(rarity).Amount, true);
                }
            }
            float result = item.BaseAmount;
            string defenseStatReceived = string.Empty;
            // Only stats with a zero base amount add a line here. The additive multiplier is shown
            // when MultiplyAmount is 1; otherwise the multiplier is shown.
            if (result == 0)
            {
                if (item.MultiplyAmount == 1)
                {
                    result = item.AdditiveMultiplyAmount;
                    defenseStatReceived = PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.AddedMultiplicative, result, true, type);
                }
                else
                {
                    result = item.MultiplyAmount;
                    defenseStatReceived = PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.Multiplicative, result, true, type);
                }

                // Sets the parameter named after the stat before the stat's localized line is
                // fetched and turned into text.
                parameterManager.SetParameterValue(type.ToString(), defenseStatReceived, false);

                LocalizedString statName = GameDataTouchpoint.Instance.GetStringForWeaponStat(type, true);

                resultString += statName.ToString() + "\n";
            }
        }

        return resultString;
    }
    #endregion


    public override int GetStackCount()
    {
        // The stack count shown to listeners equals the number of applied stacks.
        return _currentApplications;
    }
}
