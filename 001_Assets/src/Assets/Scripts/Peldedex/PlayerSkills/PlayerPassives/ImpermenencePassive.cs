/*
 * Stacks stat buffs on the player each time a drop of a listed type is collected, up to a cap, and
 * removes every stack once a countdown, restarted by each such drop, runs out or the passive is
 * deactivated. ActivatePassive subscribes to drop collection, reads the damage reduction for the
 * current rarity and precomputes one stack's worth of upgrades in CalculateBuffs. OnDropCollected
 * applies those upgrades and restarts the countdown, while Update counts down, strips the stacks
 * at zero and records time spent at full stacks. ChangeRarity removes the applied stacks,
 * recomputes the per-stack upgrades and reapplies the same number of stacks.
 */
using DG.Tweening;
using FMODUnity;
using I2.Loc;
using QFSW.QC;
using Peldedex.Logs;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Windows;

public class ImpermenencePassive : StackingPlayerPassive
{
    /// <summary>
    /// Stack cap, and also the divisor that splits each total buff into per-stack pieces.
    /// </summary>
    [SerializeField]
    private int _maxApplicationCount = 5;

    [SerializeField]private LocalizedString _displayHeader;

    /// <summary>
    /// Seconds the stacks last after the last qualifying drop.
    /// </summary>
    [SerializeField]
    private float _maxTimeWithoutMoney = 8;

    [SerializeField]
    private List<EDropType> _activatorDrops = new List<EDropType>();

    /// <summary>
    /// Total damage reduction reached at full stacks, keyed by rarity.
    /// </summary>
    [SerializeField]
    protected Dictionary<ERarity, float> _maxReductionByRarity = new Dictionary<ERarity, float>();

    [SerializeField]    private List<ECharacterStatType> _statsToTryBuff     = new List<ECharacterStatType>() { ECharacterStatType.DamageReduction };

    [Header("SFX parameters")]
    [SerializeField]
    private EventReference _onReachMaxStackSFX;

    /// <summary>
    /// Total reduction for the current rarity; keeps its previous value when the rarity has no
    /// entry.
    /// </summary>
    private float _currentMaxReduction;

    private int _currentApplications;

    /// <summary>
    /// Copied from _maxApplicationCount in CalculateBuffs, so it stays 0 until activation.
    /// </summary>
    private int _maxAmountOfApplications;

    /// <summary>
    /// Positive while the countdown runs; set to -1 on activation so Update stays idle until the
    /// first qualifying drop.
    /// </summary>
    private float _remainingWealthyTime;

    private PlayerCharacterStats _playerStats;

    /// <summary>
    /// Upgrades for a single stack, rebuilt by CalculateBuffs and applied once per stack.
    /// </summary>
    private Dictionary<ECharacterStatType, BaseStatUpgrade> _upgrades = new Dictionary<ECharacterStatType, BaseStatUpgrade>();
    private RunStatTracker _runStatTracker;

    protected override void Awake()
    {
        base.Awake();
        _runStatTracker = GameDataTouchpoint.Instance.RunStats;
    }

    private void OnDestroy()
    {
        if (DropSpawner.Instance != null)
        {
            DropSpawner.Instance.OnDropCollected -= OnDropCollected;
        }
    }

    private void Update()
    {
        // The countdown is only checked while positive, so removal fires on the frame it crosses
        // zero and not on every later frame.
        if (_remainingWealthyTime > 0)
        {
            _remainingWealthyTime -= Time.deltaTime;

            // Guards the division, which reports the fraction left, e.g. 2 of 8 seconds gives
            // 0.25.
            if (_maxTimeWithoutMoney != 0)
            {
                OnActivityChanged?.Invoke(_remainingWealthyTime / _maxTimeWithoutMoney);
            }

            if (_remainingWealthyTime <= 0)
            {
                RemoveBuff(0, false, EStatusType.None, null);
                OnActivityChanged?.Invoke(0);
                // Returning skips the full-stack time tracking for the frame in which the stacks
                // were removed.
                return;
            }
        }

        // Adds this frame's time to a run statistic while at full stacks.
        if (_currentApplications >= _maxApplicationCount && _runStatTracker != null)
        {
            _runStatTracker.AddFloat("ImpermanenceMaxTime", Time.deltaTime);
        }
    }

    public override int GetProgress()
    {
        return 1;
    }

    private void OnDropCollected(EDropType dropType)
    {
        // The two checks are exclusive because the stack count does not change between them: at
        // the cap a drop only restarts the countdown, below it a drop adds a stack.
        if (_activatorDrops != null && _activatorDrops.Contains(dropType) && _currentApplications >= _maxAmountOfApplications)
        {
            // At max stacks, only the time without money is reset.
            _remainingWealthyTime = _maxTimeWithoutMoney;
        }

        if (_activatorDrops != null && _activatorDrops.Contains(dropType) && _currentApplications < _maxAmountOfApplications)
        {
            ApplyAllBuffs();
            OnUse?.Invoke(null, Hero.Instance.transform.position, Quaternion.identity);
            // Incremented after applying, so the check below is true only on the drop that first
            // reaches the cap, and the sound plays once per climb.
            ++_currentApplications;

            if (_currentApplications >= _maxAmountOfApplications && !_onReachMaxStackSFX.IsNull)
            {
                RuntimeManager.PlayOneShot(_onReachMaxStackSFX, transform.position);
            }

            OnStackCountChanged?.Invoke(_currentApplications);

            _remainingWealthyTime = _maxTimeWithoutMoney;
            OnActivityChanged?.Invoke(1f);
        }
    }

    public override void ChangeRarity(ERarity newRarity)
    {
        if (Rarity == newRarity)
        {
            return;
        }

        // Must run before CalculateBuffs, because it inverts the upgrades of the old rarity, which
        // CalculateBuffs then replaces.
        RemoveBuff_Internal();

        if(_maxReductionByRarity != null && _maxReductionByRarity.ContainsKey(newRarity))
        {
            _currentMaxReduction = _maxReductionByRarity[newRarity];
        }

        base.ChangeRarity(newRarity);

        CalculateBuffs();

        // _currentApplications is not reset here, so the player keeps the same stack count at the
        // new rarity's per-stack values.
        for (int a = 0; a < _currentApplications; a++)
        {
            ApplyAllBuffs();
        }
    }

    /// <summary>
    /// Builds the per-stack upgrades. Damage reduction is the rarity's total divided by the cap,
    /// e.g. 0.2 over 5 stacks gives 0.04 per stack. Other stats start from the current buffed
    /// weapon stat upgrade.
    /// </summary>
    private void CalculateBuffs()
    {
        _maxAmountOfApplications = _maxApplicationCount;

        _upgrades.Clear();

        // A cap of zero or less would divide by zero below, so it is logged and no upgrades are
        // built.
        if (_maxApplicationCount <= 0)
        {
            Log.PostError("Impermanence has no application count.");
        }
        else
        {
            foreach (ECharacterStatType stat in _statsToTryBuff)
            {
                if(stat == ECharacterStatType.DamageReduction)
                {
                    BaseStatUpgrade upgrade = new BaseStatUpgrade(EValueScalingMethod.Additive, _currentMaxReduction / _maxApplicationCount);

                    // The key check lets a stat listed twice in _statsToTryBuff overwrite its
                    // entry instead of throwing on Add.
                    if (_upgrades.ContainsKey(stat))
                    {
                        _upgrades[stat] = upgrade;
                    }
                    else
                    {
                        _upgrades.Add(stat, upgrade);
                    }
                }
                else
                {
                    EWeaponStatType wpnStat = PlayerSkills.CharacterToWeaponStat(stat);

                    BaseStatUpgrade upgrade = _stats.GetBuffedStat(wpnStat).GetStatUpgrade();

                    // Only weapon stats with a positive base or added-multiplier amount get a
                    // stack upgrade. Others are left out of _upgrades.
                    if (upgrade.BaseAmount > 0 || upgrade.AdditiveMultiplyAmount > 0)
                    {
                        float inverted = 1f / _maxApplicationCount;

                        if (upgrade.BaseAmount > 0)
                        {
                            // With a base of 10 and a cap of 5 the amount passed is 10 × 0.2 − 10
                            // = −8.
                            upgrade.UpdateAmount(EValueScalingMethod.Additive, upgrade.BaseAmount * inverted - upgrade.BaseAmount, true);
                        }
                        else if (upgrade.AdditiveMultiplyAmount > 0)
                        {
                            upgrade.UpdateAmount(EValueScalingMethod.AddedMultiplicative, upgrade.AdditiveMultiplyAmount * inverted - upgrade.AdditiveMultiplyAmount, true);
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
        }
        return;
    }

    private void ApplyAllBuffs()
    {
        // Each call adds one stack. Without player stats, which are read at activation, nothing is
        // applied, yet the stack count still rises.
        foreach (KeyValuePair<ECharacterStatType, BaseStatUpgrade> upgrade in _upgrades)
        {
            if (_playerStats != null)
            {
                _playerStats.UpdateStaticStatBuff(upgrade.Key, upgrade.Value);
            }
        }
    }

    public override void ActivatePassive()
    {
        IsActive = true;
        if (Hero.Instance != null)
        {
            _playerStats = Hero.Instance.PlayerStats;
        }

        if (DropSpawner.Instance != null)
        {
            DropSpawner.Instance.OnDropCollected += OnDropCollected;
        }

        if(_maxReductionByRarity != null && _maxReductionByRarity.ContainsKey(Rarity))
        {
            _currentMaxReduction = _maxReductionByRarity[Rarity];
        }

        CalculateBuffs();
        _remainingWealthyTime = -1;
    }

    public override void DeactivatePassive()
    {
        IsActive = false;
        if (Hero.Instance != null)
        {
            Hero.Instance.HeroHealth.OnDamaged -= RemoveBuff;
        }

        if (DropSpawner.Instance != null)
        {
            DropSpawner.Instance.OnDropCollected -= OnDropCollected;
        }

        RemoveBuff(0, false, EStatusType.None, null);
    }

    /// <summary>
    /// Its signature matches a damage callback, so it can also be subscribed to damage events. The
    /// stack count is cleared and both listeners get zero.
    /// </summary>
    private void RemoveBuff(float amount, bool crit, EStatusType status, GameObject a)
    {
        OnActivityChanged?.Invoke(0);

        RemoveBuff_Internal();

        _currentApplications = 0;
        OnStackCountChanged?.Invoke(_currentApplications);

        OnActivityChanged?.Invoke(0);
    }

    private void RemoveBuff_Internal()
    {
        // With no stacks there is nothing to invert, which also makes repeated removal calls
        // harmless.
        if (_currentApplications != 0)
        {
            foreach (KeyValuePair<ECharacterStatType, BaseStatUpgrade> upgrade in _upgrades)
            {
                BaseStatUpgrade inv = upgrade.Value.GetInverted();

                if (upgrade.Value.BaseAmount > 0)
                {
                    // Passes the inverted base times the remaining stacks, e.g. with 3 stacks and
                    // an inverted base of −0.04 the amount is −0.08.
                    inv.UpdateAmount(EValueScalingMethod.Additive, (_currentApplications - 1) * inv.BaseAmount, true);
                }
                else if (upgrade.Value.AdditiveMultiplyAmount > 0)
                {
                    inv.UpdateAmount(EValueScalingMethod.AddedMultiplicative, (_currentApplications - 1) * inv.AdditiveMultiplyAmount, true);
                }
                else if (upgrade.Value.MultiplyAmount != 1)
                {
                    inv.UpdateAmount(EValueScalingMethod.Multiplicative, Mathf.Pow(inv.AdditiveMultiplyAmount, _currentApplications - 1) * inv.AdditiveMultiplyAmount, true);
                }

                if (_playerStats != null)
                {
                    _playerStats.UpdateStaticStatBuff(upgrade.Key, inv);
                }
            }
        }
    }

    /// <summary>
    /// Builds the rarity-change text by writing "old → new" into the stat's localization parameter,
    /// with the new value in green, before fetching the localized line that reads it.
    /// </summary>
    public override string GetUpgradeDescription(ERarity newRarity, ERarity oldRarity)
    {
        string str = base.GetUpgradeDescription(newRarity, oldRarity);

        if (_statsToTryBuff.Contains(ECharacterStatType.DamageReduction))
        {
            LocalizationParamsManager paramManager = GameDataTouchpoint.Instance.LocalizationParameterManager;

            ECharacterStatType stat = ECharacterStatType.DamageReduction;
            // A rarity without an entry is logged and left out of the text, so only one side of
            // the arrow can appear.
            string add = string.Empty;
            if (_maxReductionByRarity.ContainsKey(oldRarity))
            {
                add += PlayerSkill.DisplayStringForCharacterUpgrade(stat, _maxReductionByRarity[oldRarity], EValueScalingMethod.Additive);
            }
            else
            {
                Log.PostWarning($"No reduction provided for {oldRarity}");
            }

            if (_maxReductionByRarity.ContainsKey(newRarity))
            {
                add += "<sprite index=0>" + StringHelper.AddColor(PlayerSkill.DisplayStringForCharacterUpgrade(stat, _maxReductionByRarity[newRarity], EValueScalingMethod.Additive), "#43d18d");
            }
            else
            {
                Log.PostWarning($"No reduction provided for {newRarity}");
            }

            paramManager.SetParameterValue(stat.ToString(), add, false);

            LocalizedString locStr = GameDataTouchpoint.Instance.GetStringForCharacterStat(stat);
            str += locStr.ToString() + "\n";
        }

        // The header is added only when there is text under it.
        if (!string.IsNullOrEmpty(_displayHeader.mTerm) && !string.IsNullOrEmpty(str))
        {
            str = StringHelper.AddColor(_displayHeader.ToString(), "#43d18d") + "\n" + str;
        }

        return str;
    }

    /// <summary>
    /// Lists each buffed stat's value for the given rarity. Each value is written into a
    /// localization parameter named after the stat, then the localized line for that stat is
    /// fetched and appended.
    /// </summary>
    public override string GetStatsDescription(bool applyPlayerStats = true, ERarity rarity = ERarity.Common)
    {
        string str = base.GetStatsDescription(applyPlayerStats, rarity);

        if (!string.IsNullOrEmpty(_displayHeader.mTerm))
        {
            str = StringHelper.AddColor(_displayHeader.ToString(), "#43d18d") + "\n" + str;
        }

        LocalizationParamsManager paramManager = GameDataTouchpoint.Instance.LocalizationParameterManager;

        foreach (ECharacterStatType stat in _statsToTryBuff)
        {
            if(stat == ECharacterStatType.DamageReduction)
            {
                if (_maxReductionByRarity.ContainsKey(rarity))
                {
                    string add = PlayerSkill.DisplayStringForCharacterUpgrade(stat, _maxReductionByRarity[rarity], EValueScalingMethod.Additive);
                    paramManager.SetParameterValue(stat.ToString(), add, false);

                    LocalizedString locStr = GameDataTouchpoint.Instance.GetStringForCharacterStat(stat);
                    str += locStr.ToString() + "\n";
                }
                else
                {
                    Log.PostWarning($"No reduction provided for {rarity}");
                }
            }
            else
            {
                EWeaponStatType wepStat = PlayerSkills.CharacterToWeaponStat(stat);
                // Character stats with no weapon counterpart are skipped.
                if (wepStat == EWeaponStatType.Invalid)
                {
                    continue;
                }

                BaseStatUpgrade upgrade = _stats.GetBuffedStat(wepStat).GetStatUpgrade();
                if(upgrade == null)
                {
                    //Not all weapon stats are in player stats! If theres a player stat but not a weapon stat its probably not numeric.
                    upgrade = _stats.GetBaseStat(wepStat).GetStatUpgrade();
                    if(upgrade == null)
                    {
                        continue;
                    }
                }

                List<Dictionary<EWeaponStatType, BaseUpgrade>> dupeUpgrades = new List<Dictionary<EWeaponStatType, BaseUpgrade>>();
                // Above Common, the level modifications that the other stat upgrades give at this
                // rarity are added to the shown value.
                if (rarity != ERarity.Common)
                {
                    foreach (IUpgradeStats skill in _statUpgrades)
                    {
                        Dictionary<EWeaponStatType, BaseUpgrade> mod = skill.GetModifications();
                        if (mod != null)
                        {
                            dupeUpgrades.Add(mod);
                        }
                    }
                }

                foreach (Dictionary<EWeaponStatType, BaseUpgrade> dict in dupeUpgrades)
                {
                    if (dict.ContainsKey(wepStat))
                    {
                        BaseUpgrade upg = dict[wepStat];
                        upgrade.UpdateAmount(upg.ValueScalingMethod, upg.GetLevelUpgrade(rarity).Amount, true);
                    }
                }

                // The value shown is the base amount if nonzero; otherwise the added multiplier
                // while the multiplier is 1, else the multiplier. For example, base 0, multiplier
                // 1 and added multiplier 0.15 are shown as an added multiplier of 0.15.
                float val = upgrade.BaseAmount;
                string valStr = string.Empty;
                if (val == 0)
                {
                    if (upgrade.MultiplyAmount == 1)
                    {
                        val = upgrade.AdditiveMultiplyAmount;
                        valStr = PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.AddedMultiplicative, val, true, wepStat);
                    }
                    else
                    {
                        val = upgrade.MultiplyAmount;
                        valStr = PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.Multiplicative, val, true, wepStat);
                    }
                }
                else
                {
                    valStr = PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.Additive, val, true, wepStat);
                }

                paramManager.SetParameterValue(wepStat.ToString(), valStr, false);

                LocalizedString locStr = GameDataTouchpoint.Instance.GetStringForWeaponStat(wepStat, true);
                str += locStr.ToString() + "\n";
            }
        }

        return str;
    }
    public override int GetStackCount()
    {
        return _currentApplications;
    }
}
