/*
 * Holds a character's base stats plus a layer of static buffs, and counts temporary buffs and
 * debuffs per stat. GetBuffedStat combines a base stat with its static layer, and a stat that is
 * not configured reads as a neutral value. Temporary effects are reference counted: the start
 * event fires on the first add, and the end event fires only when the last one is removed. Awake
 * adds max health, movement speed and damage with neutral values when they are not configured.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

public class CharacterStats : SerializedMonoBehaviour
{
    [SerializeField]
    protected Dictionary<ECharacterStatType, BaseStat> _baseStats = new Dictionary<ECharacterStatType, BaseStat>();

    protected List<ECharacterStatType> _statsToUse = new List<ECharacterStatType>
    {
        ECharacterStatType.MaxHealth,
        ECharacterStatType.MovementSpeed,
        ECharacterStatType.Damage
    };

    /// <summary>
    /// Static buff layer kept on top of the base stats. UpdateStaticStatBuff fills it and
    /// ClearStaticBuffs empties it.
    /// </summary>
    private StatModifications<ECharacterStatType> _staticStatBuffs = new StatModifications<ECharacterStatType>(new Dictionary<ECharacterStatType, BaseStat>());

    /// <summary>
    /// Called if the value of the stat is changed
    /// </summary>
    public delegate void OnStatChangedEvent(ECharacterStatType type);
    [HideInInspector]
    public OnStatChangedEvent OnStatChanged;

    [System.NonSerialized]
    public OnStatChangedEvent OnStatBuffed;
    [System.NonSerialized]
    public OnStatChangedEvent OnStatBuffEnded;
    [System.NonSerialized]
    public OnStatChangedEvent OnStatDebuffed;
    [System.NonSerialized]
    public OnStatChangedEvent OnStatDebuffEnded;

    /// <summary>
    /// Number of active temporary buffs per stat. A stat has an entry only while its count is above
    /// zero.
    /// </summary>
    private Dictionary<ECharacterStatType, int> _statBuffs = new Dictionary<ECharacterStatType, int>();

    private Dictionary<ECharacterStatType, int> _statDebuffs = new Dictionary<ECharacterStatType, int>();
    public void UpdateStaticStatBuff(ECharacterStatType type, BaseStatUpgrade baseStatUpgrade)
    {
        _staticStatBuffs.UpdateStat(type, baseStatUpgrade);
        OnStatChanged?.Invoke(type);
    }

    /// <summary>
    /// Two adds raise the count to 2 but fire OnStatBuffed only once.
    /// </summary>
    public void AddTemporaryStatBuff(ECharacterStatType type)
    {
        if (!_statBuffs.ContainsKey(type))
        {
            _statBuffs.Add(type, 0);
            OnStatBuffed?.Invoke(type);
        }
        _statBuffs[type]++;
    }

    public void RemoveTemporaryStatBuff(ECharacterStatType type)
    {
        // Removing a stat with no entry throws KeyNotFoundException, so each removal must match an
        // earlier add. The same holds for debuffs.
        var val = --_statBuffs[type];
        if (val <= 0)
        {
            _statBuffs.Remove(type);
            OnStatBuffEnded?.Invoke(type);
        }
    }

    public void AddTemporaryStatDebuff(ECharacterStatType type)
    {
        if (!_statDebuffs.ContainsKey(type))
        {
            _statDebuffs.Add(type, 0);
            OnStatDebuffed?.Invoke(type);
        }
        _statDebuffs[type]++;
    }

    public void RemoveTemporaryStatDebuff(ECharacterStatType type)
    {
        var val = --_statDebuffs[type];
        if (val <= 0)
        {
            _statDebuffs.Remove(type);
            OnStatDebuffEnded?.Invoke(type);
        }
    }

    /// <summary>
    /// Clear static buffs
    /// </summary>
    public void ClearStaticBuffs()
    {
        // OnStatChanged is not raised here, unlike in UpdateStaticStatBuff.
        _staticStatBuffs.Clear();
    }

    /// <summary>
    /// Get Base Stat.
    /// </summary>
    public virtual float GetStatValue(ECharacterStatType type)
    {
        if (!_baseStats.ContainsKey(type))
            return 0;

        var baseStat = _baseStats[type];
        return baseStat.GetAmount();
    }

    /// <summary>
    /// Get the stat for the given type, or a neutral stat if it is not set.
    /// </summary>
    public virtual BaseStat GetStat(ECharacterStatType type)
    {
        // The neutral stat is a new object on each call, so changes made to it are not kept.
        if (!_baseStats.ContainsKey(type))
            return new BaseStat(0, 1, 0);
        return _baseStats[type];
    }

    public BaseStat GetBuffedStat(ECharacterStatType type)
    {
        // The static layer is added on top of the base stat, so a stat missing from _baseStats
        // starts from the neutral value.
        return GetStat(type) + _staticStatBuffs.GetStat(type);
    }

    protected virtual void Awake()
    {
        foreach (var statType in _statsToUse)
        {
            if (!_baseStats.ContainsKey(statType))
            {
                // Missing default stats get the same neutral value that GetStat returns.
                _baseStats.Add(statType, new BaseStat(0, 1, 0));
            }

            // Raised for every default stat, configured or not, and reaches only listeners
            // attached before Awake runs.
            OnStatChanged?.Invoke(statType);
        }
    }
}
