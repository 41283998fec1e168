/*
 * Holds numeric stats as a base amount, a multiplier and an added multiplier, and keeps per-weapon
 * stat tables that upgrades change at run time. BaseStat is the stored value, and BaseStatUpgrade
 * is a change to apply to it that can be inverted to undo it. StatModifications keeps one BaseStat
 * per enum key as an accumulating buff layer. InitialStats lays out a list of current stats
 * indexed by enum value, applies rarity-based upgrades to that list, adds the static buff layer on
 * top when a buffed value is read, and raises OnStatChanged for each stat it touches.
 */
using UnityEngine;
using System.Collections.Generic;
using Sirenix.OdinInspector;

/// <summary>
/// A stat value whose neutral state is base 0, multiplier 1 and added multiplier 0; GetAmount
/// combines the three.
/// </summary>
[System.Serializable]
public class BaseStat
{
    [SerializeField]
    protected float _baseAmount;
    [SerializeField]
    protected float _additiveMultiplyAmount;
    [SerializeField]
    protected float _multiplyAmount = 1f;

    public BaseStat()
    {
        _baseAmount = 0f;
        _multiplyAmount = 1f;
        _additiveMultiplyAmount = 0f;
    }

    public BaseStat(float baseAmount = 0f, float multiplyAmount = 1f, float additiveAmount = 0f)
    {
        _baseAmount = baseAmount;
        _multiplyAmount = multiplyAmount;
        _additiveMultiplyAmount = additiveAmount;
    }

    /// <summary>
    /// Copies the three components; a null source yields the neutral stat.
    /// </summary>
    public BaseStat(BaseStat other)
    {
        if (other != null)
        {
            _baseAmount = other._baseAmount;
            _multiplyAmount = other._multiplyAmount;
            _additiveMultiplyAmount = other._additiveMultiplyAmount;
        }
        else
        {
            _baseAmount = 0f;
            _multiplyAmount = 1f;
            _additiveMultiplyAmount = 0f;
        }
    }

    /// <summary>
    /// Returns a new stat, so neither operand changes. Right's components are applied as an
    /// upgrade: bases add, multipliers multiply, added multipliers add. E.g. (10, 1, 0.2) + (5, 2,
    /// 0.1) gives (15, 2, 0.3), whose amount is 15 * 2 * 1.3 = 39.
    /// </summary>
    public static BaseStat operator+(BaseStat left, BaseStat right)
    {
        var newStat = new BaseStat(left);
        newStat.UpdateAmount(right.GetStatUpgrade());
        return newStat;
    }

    public float GetAmount()
    {
        // E.g. base 10, multiplier 1.5 and added multiplier 0.2 give 10 * 1.5 * 1.2 = 18; a zero
        // base makes the whole amount 0.
        return _baseAmount * _multiplyAmount * (1 + _additiveMultiplyAmount);
    }

    /// <summary>
    /// Changes one component. With increase false, the step is taken back by subtraction or
    /// division, so a decrease of a multiplier uses the same factor that was applied. Scaling
    /// methods not listed, such as Invalid, change nothing.
    /// </summary>
    public void UpdateAmount(EValueScalingMethod scalingMethod, float amount, bool increase = true)
    {
        switch (scalingMethod)
        {
            default: return;
            case EValueScalingMethod.Additive:
                {
                    if (increase) _baseAmount += amount;
                    else _baseAmount -= amount;
                    return;
                }
            case EValueScalingMethod.Multiplicative:
                {
                    if (increase) _multiplyAmount *= amount;
                    else _multiplyAmount /= amount;
                    return;
                }
            case EValueScalingMethod.AddedMultiplicative:
                {
                    if (increase) _additiveMultiplyAmount += amount;
                    else _additiveMultiplyAmount -= amount;
                    return;
                }
        }
    }
    
    /// <summary>
    /// Applies every component of the upgrade at once, as operator+ does, but in place.
    /// </summary>
    public void UpdateAmount(BaseStatUpgrade other)
    {
        _baseAmount += other.BaseAmount;
        _multiplyAmount *= other.MultiplyAmount;
        _additiveMultiplyAmount += other.AdditiveMultiplyAmount;
    }

    public void SetBaseAmount(float amount)
    {
        _baseAmount = amount;
    }

    /// <summary>
    /// Returns the current components as a new upgrade, so reading MultiplyAmount or
    /// AdditiveMultiplyAmount from it cannot change this stat.
    /// </summary>
    public BaseStatUpgrade GetStatUpgrade()
    {
        return new BaseStatUpgrade(_baseAmount, _multiplyAmount, _additiveMultiplyAmount);
    }
}

/// <summary>
/// A change to a stat in the same three components; neutral is 0, 1, 0, so applying a default
/// instance changes nothing.
/// </summary>
[System.Serializable]
public class BaseStatUpgrade
{
    [SerializeField]
    protected float _baseAmount;
    [SerializeField] 
    protected float _multiplyAmount = 1f;
    [SerializeField] 
    protected float _additiveMultiplyAmount;

    public float BaseAmount => _baseAmount;
    public float MultiplyAmount => _multiplyAmount;
    public float AdditiveMultiplyAmount => _additiveMultiplyAmount;

    public BaseStatUpgrade()
    {
        _baseAmount = 0f;
        _multiplyAmount = 1f;
        _additiveMultiplyAmount = 0f;
    }

    public BaseStatUpgrade(BaseStatUpgrade other)
    {
        _baseAmount = other._baseAmount;
        _multiplyAmount = other._multiplyAmount;
        _additiveMultiplyAmount = other._additiveMultiplyAmount;
    }

    /// <summary>
    /// Builds an upgrade that moves only the component named by the scaling method; an unlisted
    /// method leaves the upgrade neutral.
    /// </summary>
    public BaseStatUpgrade(EValueScalingMethod scalingMethod, float amount)
    {
        _baseAmount = 0f;
        _multiplyAmount = 1f;
        _additiveMultiplyAmount = 0f;

        switch (scalingMethod)
        {
            default: return;
            case EValueScalingMethod.Additive: _baseAmount = amount; break;
            case EValueScalingMethod.Multiplicative: _multiplyAmount = amount; break;
            case EValueScalingMethod.AddedMultiplicative: _additiveMultiplyAmount = amount; break;
        }
    }


    public BaseStatUpgrade(float baseAmount, float multipyAmount, float additiveAmount = 0f)
    {
        _baseAmount = baseAmount;
        _multiplyAmount = multipyAmount;
        _additiveMultiplyAmount = additiveAmount;
    }

    /// <summary>
    /// Turns the upgrade into its own undo: applying x and then the inverted x restores the stat.
    /// E.g. multiplier 1.25 becomes 0.8 and base 5 becomes -5. A zero multiplier is left at 0.
    /// </summary>
    public void Invert()
    {
        _baseAmount = -_baseAmount;
        _additiveMultiplyAmount = -_additiveMultiplyAmount;
        if (_multiplyAmount != 0f)
            _multiplyAmount = 1 / _multiplyAmount;
    }

    public BaseStatUpgrade GetInverted()
    {
        var baseAmount = -_baseAmount;
        // Unlike Invert, a zero multiplier becomes 1 here.
        var multiply = _multiplyAmount == 0f ? 1f : 1 / _multiplyAmount;
        var multiplyAmount = new BaseStatUpgrade(baseAmount, multiply, -_additiveMultiplyAmount);
        return multiplyAmount;
    }

    public bool IsDebuff()
    {
        // True when any component is below its neutral value, even if the other components raise
        // the stat.
        return _multiplyAmount < 1f || _additiveMultiplyAmount < 0f || _baseAmount < 0f;
    }

    public void UpdateAmount(BaseStatUpgrade other)
    {
        _baseAmount += other.BaseAmount;
        _multiplyAmount *= other.MultiplyAmount;
        _additiveMultiplyAmount += other.AdditiveMultiplyAmount;
    }

    /// <summary>
    /// Overwrites one component instead of combining with it.
    /// </summary>
    public void SetAmount(EValueScalingMethod scalingMethod, float amount)
    {
        switch (scalingMethod)
        {
            default: return;
            case EValueScalingMethod.Additive: _baseAmount = amount; break;
            case EValueScalingMethod.Multiplicative: _multiplyAmount = amount; break;
            case EValueScalingMethod.AddedMultiplicative: _additiveMultiplyAmount = amount; break;
        }
    }

    public void UpdateAmount(EValueScalingMethod scalingMethod, float amount, bool increase = true)
    {
        switch (scalingMethod)
        {
            default: return;
            case EValueScalingMethod.Additive:
                {
                    if (increase) _baseAmount += amount;
                    else _baseAmount -= amount;
                    return;
                }
            case EValueScalingMethod.Multiplicative:
                {
                    if (increase) _multiplyAmount *= amount;
                    else _multiplyAmount /= amount;
                    return;
                }
            case EValueScalingMethod.AddedMultiplicative:
                {
                    if (increase) _additiveMultiplyAmount += amount;
                    else _additiveMultiplyAmount -= amount;
                    return;
                }
        }
    }

    public BaseStat GetBaseStat()
    {
        return new BaseStat(_baseAmount, _multiplyAmount, _additiveMultiplyAmount);
    }
}

/// <summary>
/// Keeps one accumulated BaseStat per key; keys that were never updated read as neutral.
/// </summary>
public class StatModifications<T> where T : System.Enum
{
    [SerializeField]
    private Dictionary<T, BaseStat> _stats = new Dictionary<T, BaseStat>();

    //Keeps track of how many stacks of a status effect have been changed
    private List<int> _statusEffectModifications = new();

    public StatModifications(Dictionary<T, BaseStat> initialStats)
    {
        // Keeps the given dictionary itself, so later changes the caller makes to it show here.
        _stats = initialStats;
    }

    public StatModifications(StatModifications<T> otherStats)
    {
        _stats = new Dictionary<T, BaseStat>(otherStats._stats);
    }

    public bool ContainsStat(T type)
    {
        return _stats.ContainsKey(type);
    }

    public BaseStat GetStat(T type)
    {
        // A missing key returns a fresh neutral stat that is not stored.
        return _stats.TryGetValue(type, out var stat) ? stat : new BaseStat();
    }

    /// <summary>
    /// Stores a new combined stat rather than changing the old one in place, so a BaseStat handed
    /// out earlier by GetStat keeps its old value.
    /// </summary>
    public void UpdateStat(T type, BaseStatUpgrade upgrade)
    {
        var stat = new BaseStat(GetStat(type));
        stat.UpdateAmount(upgrade);
        _stats[type] = stat;
    }

    public void Clear()
    {
        _stats.Clear();
        _statusEffectModifications.Clear();
    }

    private void StatusEffectModified(int amount)
    {
        _statusEffectModifications.Add(amount);
    }
}

public class InitialStats : SerializedMonoBehaviour
{
    public delegate void OnStatChangedEvent(EWeaponStatType type);
    [HideInInspector]
    public OnStatChangedEvent OnStatChanged;
    [SerializeField]
    private Dictionary<EWeaponStatType, BaseStat> _baseStats = new Dictionary<EWeaponStatType, BaseStat>();
    /// <summary>
    /// Indexed by the enum value of EWeaponStatType and filled by CreateBaseStats. For types with a
    /// configured base stat it holds the same object as _baseStats, so changes made through
    /// UpdateCurrentStats also show through GetBaseStat.
    /// </summary>
    private List<BaseStat> _currentStats = new List<BaseStat>();

    /// <summary>
    /// Static buffs are kept apart from the current stats and are only added when a buffed value is
    /// read.
    /// </summary>
    private StatModifications<EWeaponStatType> _staticStatBuffs = new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>());

    public void UpdateStaticStatBuff(EWeaponStatType type, BaseStatUpgrade baseStatUpgrade)
    {
        _staticStatBuffs.UpdateStat(type, baseStatUpgrade);
        OnStatChanged?.Invoke(type);
    }

    public void ClearStaticBuffs()
    {
        _staticStatBuffs.Clear();
    }

    /// <summary>
    /// Builds the list when it holds fewer entries than _baseStats, which covers calls made before
    /// Awake. A type whose index is past the end of the list gets a fresh neutral stat that is not
    /// stored.
    /// </summary>
    private BaseStat GetStat(EWeaponStatType type)
    {
        if (_currentStats.Count < _baseStats.Count)
            CreateBaseStats();

        if (_currentStats.Count <= (int)type)
            return new BaseStat();

        return _currentStats[(int)type];
    }

    public BaseStat GetBaseStat(EWeaponStatType type)
    {
        if(!_baseStats.ContainsKey(type)) return new BaseStat();

        return _baseStats[type];
    }

    /// <summary>
    /// Adds the static buff to the current stat through operator+, which returns a new object, so
    /// changing the result does not change the stored stats.
    /// </summary>
    public BaseStat GetBuffedStat(EWeaponStatType type)
    {
        if (type != EWeaponStatType.StatusTypes)//bitwise addition of status types is wrong with the code below
            return GetStat(type) + _staticStatBuffs.GetStat(type);

        // Status types are combined as bit flags: both amounts are truncated to int and ORed (5 |
        // 3 = 7), and the result becomes the base amount of a new stat.
        return new BaseStat((float)((int)GetStat(type).GetAmount() | (int)_staticStatBuffs.GetStat(type).GetAmount()));
    }

    /// <summary>
    /// Indexes _currentStats directly, so the list must already have been built by Awake or
    /// GetStat. Each entry is changed by its amount at the given rarity, added when increase is
    /// true and taken back when it is false, and OnStatChanged fires once per entry.
    /// </summary>
    public void UpdateCurrentStats(IUpgradeStats statModifier, ERarity rarity, bool increase)
    {
        var statModification = statModifier.GetModifications();
        foreach(KeyValuePair<EWeaponStatType, BaseUpgrade> item in statModification)
        {
            float amount = item.Value.GetLevelUpgrade(rarity).Amount;
            _currentStats[(int)item.Key].UpdateAmount(item.Value.ValueScalingMethod, amount, increase);
            OnStatChanged?.Invoke(item.Key);
        }
    }

    private void Awake()
    {
        // The list may already have been built by an earlier GetStat call, so it is only built
        // here when it is empty.
        if(_currentStats.Count == 0)
            CreateBaseStats();
    }

    private void CreateBaseStats()
    {
        // Adds one entry per enum value in the order Enum.GetValues returns; list positions match
        // (int)type while the enum values run 0, 1, 2 without gaps.
        foreach (EWeaponStatType element in System.Enum.GetValues(typeof(EWeaponStatType)))
        {
            if (_baseStats.ContainsKey(element))
                _currentStats.Add(_baseStats[element]);
            else _currentStats.Add(new BaseStat());

            OnStatChanged?.Invoke(element);
        }
    }
}
