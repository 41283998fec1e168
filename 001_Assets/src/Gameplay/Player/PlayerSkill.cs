/*
 * Holds a player skill's display data, stat containers and rarity, and turns stat values into
 * localized description text. Base and static-buffed stats live in _stats, runtime modifiers in
 * _dynamicStatBuffs, and rarity upgrades in _statUpgrades; subclasses read these when they spawn
 * damage. Rarity changes go through ChangeRarity, which notifies OnRarityChanged and may record a
 * statistic. GetStatsDescription walks every weapon stat type, merges base, rarity-upgrade and
 * player character values, and writes each figure into the shared localization parameter manager
 * before reading the matching localized line. The static DisplayString helpers convert raw amounts
 * to text per stat type and scaling method.
 */
using Peldedex;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerSkill : SerializedMonoBehaviour
{
    /// <summary>
    /// Raised by ChangeRarity with the rarity held before and after the change.
    /// </summary>
    public delegate void OnRarityChangedEvent(ERarity oldRarity, ERarity newRarity);
    /// <summary>
    /// Subclasses raise this when the skill fires; the weapons in this document pass a null parent,
    /// the hero position and an identity rotation.
    /// </summary>
    public delegate void OnUseEvent(Transform parent, Vector2 position, Quaternion rotation);

    [HideInInspector]
    public OnUseEvent OnUse;
    [HideInInspector]
    public OnRarityChangedEvent OnRarityChanged;

    [SerializeField]
    protected Sprite _skillSprite = null;
    [SerializeField]
    protected Sprite _scaledSkillSprite = null;

    [SerializeField]
    protected I2.Loc.LocalizedString _skillName = null;
    [SerializeField]
    protected I2.Loc.LocalizedString _skillDescription = null;

    [SerializeField]
    protected List<IUpgradeStats> _statUpgrades = new List<IUpgradeStats>();

    [SerializeField]
    protected InitialStats _stats;

    [SerializeField]
    protected EPlayerWeaponTags _weaponTags;

    /// <summary>
    /// Runtime modifiers kept apart from _stats; the weapon subclasses pass both into each
    /// DamageContext, and the mortar sums both to get its projectile count.
    /// </summary>
    protected StatModifications<EWeaponStatType> _dynamicStatBuffs = new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>());

    public ERarity Rarity { get; protected set; } = ERarity.Common;
    public Sprite SkillSprite { get { return _skillSprite; } }
    public Sprite ScaledSkillSprite { get { return _scaledSkillSprite; } }
    public I2.Loc.LocalizedString SkillName { get { return _skillName; } }
    public I2.Loc.LocalizedString SkillDescription { get { return _skillDescription; } }
    public InitialStats PlayerSkillStats { get { return _stats; } }
    public EPlayerWeaponTags WeaponTags { get => _weaponTags; protected set => _weaponTags = value; }
    public int AmountOfBuffsReceived { get; set; }
    public bool IsActive { get; protected set; }
    public PlayerSkills Skills { get; set; }
    public ESin Sin { get; set; }

    /// <summary>
    /// Turns a 0-100 value into the 0-1 fraction that the P format specifier expects, e.g. 25
    /// becomes 0.25 and prints as 25.0 percent.
    /// </summary>
    private const float PERCENT_CONVERSION = 0.01f;
    /// <summary>
    /// Statistic key written when the skill changes to Demonic; while it stays empty nothing is
    /// recorded.
    /// </summary>
    protected string _highestRarityKey = "";

    //=============================================================================
    //								Public Methods
    //=============================================================================
    public virtual void UpdateStaticStatBuff(EWeaponStatType type, BaseStatUpgrade baseStatUpgrade)
    {
        if(_stats)
        {
            _stats.UpdateStaticStatBuff(type, baseStatUpgrade);
        }
    }

    /// <summary>
    /// Demonic is the cap: any rarity ordered before it in the enum can still be upgraded.
    /// </summary>
    public virtual bool CanBeUpgraded()
    {
        return Rarity < ERarity.Demonic;
    }

    public virtual void ClearStaticBuffs()
    {
        if(_stats)
        {
            _stats.ClearStaticBuffs();
        }
    }

    /// <summary>
    /// Returns the buffed value from _stats, or null when no stats asset is assigned, so callers
    /// must handle null.
    /// </summary>
    public virtual BaseStat GetStat(EWeaponStatType type)
    {
        if (_stats != null)
        {
            return _stats.GetBuffedStat(type);
        }
        return null;
    }

    public virtual void ChangeRarity(ERarity newRarity)
    {
        // Setting the same rarity is a no-op, so listeners never see a change whose old and new
        // values match.
        if (Rarity == newRarity) return;

        if(newRarity == ERarity.Demonic && !string.IsNullOrEmpty(_highestRarityKey))
        {
            StatisticsHelper.SetInt(_highestRarityKey, 1);
        }
        // Listeners run before Rarity is updated, so reading Rarity inside a handler still gives
        // the old value.
        OnRarityChanged?.Invoke(Rarity, newRarity);
        Rarity = newRarity;
    }

    /// <summary>
    /// Runs Initialize once per component; an override of Initialize that skips the base call
    /// leaves IsActive false.
    /// </summary>
    protected virtual void Awake()
    {
        Initialize();
    }

    public virtual void Initialize()
    {
        SetActive(true);
    }

    public virtual void SetActive(bool value)
    {
        IsActive = value;
    }

    /// <summary>
    /// Concatenates each upgrade's text for the transition from oldRarity to newRarity, one per
    /// line, dropping empty entries; the result keeps a trailing newline whenever any line was
    /// added.
    /// </summary>
    public virtual string GetUpgradeDescription(ERarity newRarity, ERarity oldRarity)
    {
        if (_statUpgrades.Count == 0) return string.Empty;

        string desc = string.Empty;
        if (_statUpgrades != null)
        {
            foreach (IUpgradeStats item in _statUpgrades)
            {
                string itemDesc = item.GetDisplayString(_stats, oldRarity, newRarity);
                if (string.IsNullOrEmpty(itemDesc)) continue;

                desc += itemDesc;
                desc += "\n";
            }
        }

        return desc;
    }

    public virtual string GetStatsDescription(bool applyPlayerStats = true, ERarity rarity = ERarity.Common)
    {
        if (_stats == null) return string.Empty;

        List<Dictionary<EWeaponStatType, BaseUpgrade>> upgrades = new List<Dictionary<EWeaponStatType, BaseUpgrade>>();
        // Rarity-upgrade modifications are only previewed for a non-Common rarity and when this
        // skill's transform is a root object.
        if(rarity != ERarity.Common && transform != null && transform.parent == null)
        {
            foreach (IUpgradeStats upgrade in _statUpgrades)
            {
                Dictionary<EWeaponStatType, BaseUpgrade> result = upgrade.GetModifications();
                if (result == null) continue;

                upgrades.Add(result);
            }
        }

        string desc = string.Empty;

        I2.Loc.LocalizationParamsManager paramManager = GameDataTouchpoint.Instance.LocalizationParameterManager;
        PlayerCharacterStats playerStats = Hero.Instance.PlayerStats;
        BaseStat playerStat = null;

        // Iterates every enum value; stats whose buffed and base amounts are both zero are skipped
        // below.
        foreach (EWeaponStatType type in Enum.GetValues(typeof(EWeaponStatType)))
        {
            BaseStat stat = _stats.GetBuffedStat(type);

            // A zero buffed amount falls back to the base stat, so a stat zeroed by buffs still
            // shows its base value; if both are zero the stat gets no line.
            if(stat.GetAmount() == 0)
            {
                stat = _stats.GetBaseStat(type);
                if(stat.GetAmount() == 0)
                {
                    continue;
                }
            }

            // Player character bonuses only apply to weapon stats that map to a valid character
            // stat; otherwise playerStat stays null.
            if (applyPlayerStats)
            {
                ECharacterStatType validCharacterStat = PlayerSkills.WeaponToCharacterStat(type);
                if (validCharacterStat != ECharacterStatType.Invalid) playerStat = playerStats.GetBuffedStat(validCharacterStat);
            }

            foreach (Dictionary<EWeaponStatType, BaseUpgrade> upgrade in upgrades)
            {
                if (!upgrade.ContainsKey(type)) continue;

                BaseUpgrade upgradeToUse = upgrade[type];
                // Each upgrade dictionary holding this stat applies its level amount for the
                // previewed rarity onto stat, using that upgrade's own scaling method.
                stat.UpdateAmount(upgradeToUse.ValueScalingMethod, upgradeToUse.GetLevelUpgrade(rarity).Amount, true);
            }

            // The combined value is stored under the enum name in the shared parameter manager
            // just before this stat's localized line is turned into text, so that line can show
            // the current figure.
            paramManager.SetParameterValue(type.ToString(), DisplayStringForWeaponType(type, (playerStat != null ? stat + playerStat : stat).GetAmount()));

            I2.Loc.LocalizedString statString = GameDataTouchpoint.Instance.GetStringForWeaponStat(type);
            desc += statString.ToString() + "\n";

            // playerStat lives outside the loop and is only assigned for mapped stats, so clearing
            // it stops one stat's player bonus from being added to the next stat.
            playerStat = null;
        }

        // Upgrades flagged to always display are appended as returned, with no newline added;
        // CharacterStatUpgrade entries describe their own modification for the rarity, the others
        // get Invalid as the old rarity.
        if (_statUpgrades != null)
        {
            foreach (IUpgradeStats item in _statUpgrades)
            {
                if (item == null || !item.ShouldAlwaysDisplay()) continue;

                string upgradeDescription;
                if (item is CharacterStatUpgrade characterUpgrade)
                {
                    upgradeDescription = characterUpgrade.GetDisplayModificationIndependently(rarity);
                }
                else
                {
                    upgradeDescription = item.GetDisplayString(_stats, ERarity.Invalid, rarity);
                }
                if (upgradeDescription == null) continue;
                desc += upgradeDescription;
            }
        }

        return desc;
    }

    /// <summary>
    /// Formats a weapon stat amount for display. Examples: Knockback 1.5 gives 15, Area 0.25 gives
    /// 25, CritChance 15 gives 15.0 percent after clamping to 0-100, and CritDamage 1.5 gives 150
    /// percent because P0 multiplies by 100 itself.
    /// </summary>
    public static string DisplayStringForWeaponType(EWeaponStatType weaponType, float amount)
    {
        switch (weaponType)
        {
            case EWeaponStatType.Damage:
            case EWeaponStatType.ProjectileCount:
            case EWeaponStatType.ProjectilePierce:
            case EWeaponStatType.StatusStacks:
                // Integer-valued stats are floored, so 3.9 projectiles shows as 3.
                return Mathf.FloorToInt(amount).ToString("F0", StringHelper.Culture);
            case EWeaponStatType.Knockback:
            case EWeaponStatType.Movement:
                return (amount * 10f).ToString("F0", StringHelper.Culture);
            case EWeaponStatType.Area:
            case EWeaponStatType.ProjectileSpeed:
                return (amount * 100f).ToString("F0", StringHelper.Culture);
            case EWeaponStatType.HitInterval:
            case EWeaponStatType.Healing:
            case EWeaponStatType.ProjectileInterval:
                return amount.ToString("F2", StringHelper.Culture);
            case EWeaponStatType.Lifetime:
                return amount.ToString("F1", StringHelper.Culture);
            case EWeaponStatType.CritChance:
            case EWeaponStatType.ActivationChance:
                return (Mathf.Clamp(amount, 0f, 100f) * PERCENT_CONVERSION).ToString("P1", StringHelper.Culture);
            case EWeaponStatType.CritDamage:
                return amount.ToString("P0", StringHelper.Culture);
            case EWeaponStatType.StatusTypes:
                string statusTypeString = string.Empty;
                // StatusTypes stores bit flags in the amount: i doubles each step starting from
                // Poison and stops before 256, and every set flag adds its localized status name,
                // comma-separated.
                for (EStatusType i = EStatusType.Poison; (int)i < 256; i = (EStatusType)((int)i * 2))
                {
                    if (((int)amount & (int)i) == 0) continue;

                    if (!string.IsNullOrEmpty(statusTypeString))
                    {
                        statusTypeString += ", ";
                    }
                    statusTypeString += (string)GameDataTouchpoint.Instance.GetStringForStatus(i);
                }
                return statusTypeString;
            case EWeaponStatType.Invalid:
            default:
                break;
        }
        return string.Empty;
    }

    /// <summary>
    /// Formats a character stat amount. With AddedMultiplicative, percentage-like stats are first
    /// scaled by 100 and the two bonus stats lowered by 100, so Damage 0.2 becomes 20 and prints
    /// +20.0 percent, and ExperienceBonus 120 becomes 20 and also prints +20.0 percent.
    /// </summary>
    public static string DisplayStringForCharacterType(ECharacterStatType characterType, float amount, EValueScalingMethod scalingMethod = EValueScalingMethod.Additive)
    {
        if(scalingMethod == EValueScalingMethod.AddedMultiplicative)
        {
            switch (characterType)
            {
                case ECharacterStatType.Damage:
                case ECharacterStatType.CritDamage:
                case ECharacterStatType.Area:
                case ECharacterStatType.LifeSteal:
                case ECharacterStatType.ProjectileSpeed:
                case ECharacterStatType.Knockback:
                    amount *= 100;
                    break;
                case ECharacterStatType.ExperienceBonus:
                case ECharacterStatType.CurrencyBonus:
                    amount -= 100;
                    break;
                default:
                    break;
            }
        }

        switch (characterType)
        {
            case ECharacterStatType.MaxHealth:
            case ECharacterStatType.Armor:
            case ECharacterStatType.DashCount:
            case ECharacterStatType.Luck:
            case ECharacterStatType.PickupRange:
            case ECharacterStatType.Revives:
            case ECharacterStatType.LevelUpRerolls:
            case ECharacterStatType.LevelUpSkips:
            case ECharacterStatType.LevelUpDestroys:
                // Count-like stats are truncated toward zero by the int cast.
                return ((int)amount).ToString("F0", StringHelper.Culture);
            case ECharacterStatType.HealthRegen:
                return amount.ToString("F2", StringHelper.Culture);
            case ECharacterStatType.MovementSpeed:
                return (amount * 10).ToString("F0", StringHelper.Culture);
            case ECharacterStatType.DamageReduction:
            case ECharacterStatType.Evasion:
            case ECharacterStatType.CritChance:
                return (Mathf.Clamp(amount, 0, 100) * PERCENT_CONVERSION).ToString("P1", StringHelper.Culture);

            case ECharacterStatType.Damage:
            case ECharacterStatType.CritDamage:
            case ECharacterStatType.Area:
            case ECharacterStatType.LifeSteal:
            case ECharacterStatType.ProjectileSpeed:
            case ECharacterStatType.Knockback:
            case ECharacterStatType.ExperienceBonus:
            case ECharacterStatType.CurrencyBonus:
            case ECharacterStatType.HealthPickupBonus:
                // Non-negative amounts get a leading plus; negative ones already carry a minus
                // from formatting.
                string retVal = amount >= 0 ? "+" : string.Empty;
                retVal += (amount * PERCENT_CONVERSION).ToString("P1", StringHelper.Culture);
                return retVal;

            case ECharacterStatType.ProjectileCount:
            case ECharacterStatType.ProjectilePierce:
                return "+" + Mathf.FloorToInt(amount).ToString("F0", StringHelper.Culture);
            case ECharacterStatType.DashCooldown:
                return amount.ToString("F1", StringHelper.Culture);
            case ECharacterStatType.Invalid:
            default:
                break;
        }

        return string.Empty;
    }

    /// <summary>
    /// True for exactly the types whose DisplayStringForCharacterType text already starts with a
    /// plus for non-negative amounts, letting callers avoid adding a second one.
    /// </summary>
    public static bool DoesCharacterDisplayStringIncludePrefix(ECharacterStatType characterType)
    {
        switch (characterType)
        {
            case ECharacterStatType.Damage:
            case ECharacterStatType.CritDamage:
            case ECharacterStatType.Area:
            case ECharacterStatType.LifeSteal:
            case ECharacterStatType.ProjectileCount:
            case ECharacterStatType.ProjectilePierce:
            case ECharacterStatType.ProjectileSpeed:
            case ECharacterStatType.Knockback:
            case ECharacterStatType.ExperienceBonus:
            case ECharacterStatType.CurrencyBonus:
            case ECharacterStatType.HealthPickupBonus:
                return true;
            case ECharacterStatType.CritChance:
            case ECharacterStatType.DashCount:
            case ECharacterStatType.DashCooldown:
            case ECharacterStatType.Luck:
            case ECharacterStatType.MaxHealth:
            case ECharacterStatType.Armor:
            case ECharacterStatType.HealthRegen:
            case ECharacterStatType.MovementSpeed:
            case ECharacterStatType.DamageReduction:
            case ECharacterStatType.Evasion:
            case ECharacterStatType.PickupRange:
            case ECharacterStatType.Revives:
            case ECharacterStatType.LevelUpRerolls:
            case ECharacterStatType.LevelUpSkips:
            case ECharacterStatType.LevelUpDestroys:
            case ECharacterStatType.Invalid:
            default:
                break;
        }
        return false;
    }

    /// <summary>
    /// Formats a character-stat upgrade amount by scaling method: Additive reuses the stat
    /// formatter (Invalid type falls back to two decimals), Multiplicative prints the factor as
    /// given, so 1.5 becomes x1.50, and AddedMultiplicative prints a percentage, so 0.2 becomes +20
    /// percent.
    /// </summary>
    public static string DisplayStringForCharacterUpgrade(ECharacterStatType characterType, float amount, EValueScalingMethod scalingMethod)
    {
        string retVal = string.Empty;
        switch (scalingMethod)
        {
            case EValueScalingMethod.Additive:
                // A plus is added only for positive amounts whose formatted text won't already
                // include one.
                if (amount > 0 && !DoesCharacterDisplayStringIncludePrefix(characterType))
                {
                    retVal = "+";
                }
                if (characterType == ECharacterStatType.Invalid)
                {
                    retVal += amount.ToString("F2", StringHelper.Culture);
                }
                else
                {
                    retVal += DisplayStringForCharacterType(characterType, amount);
                }
                break;
            case EValueScalingMethod.Multiplicative:
                retVal += "x" + amount.ToString("F2", StringHelper.Culture);
                break;
            case EValueScalingMethod.AddedMultiplicative:
                if (amount > 0)
                {
                    retVal = "+";
                }
                retVal += amount.ToString("P0", StringHelper.Culture);
                break;
            case EValueScalingMethod.Invalid:
            default:
                break;
        }
        return retVal;
    }

    /// <summary>
    /// Formats a weapon upgrade amount. Additive prefixes a plus for positive amounts and formats
    /// as status flags when isNumerical is false, as the given weapon stat when one is set, or with
    /// two decimals otherwise; Multiplicative shows 1 plus the amount, so 0.25 prints x1.25;
    /// AddedMultiplicative prints a percentage.
    /// </summary>
    public static string DisplayStringForUpgrade(EValueScalingMethod scalingMethod, float amount, bool isNumerical = true, EWeaponStatType weaponStat = EWeaponStatType.Invalid)
    {
        string retVal = string.Empty;
        switch (scalingMethod)
        {
            case EValueScalingMethod.Additive:
                if (amount > 0)
                {
                    retVal = "+";
                }
                if (!isNumerical)
                {
                    retVal += DisplayStringForWeaponType(EWeaponStatType.StatusTypes, amount);
                }
                else if (weaponStat != EWeaponStatType.Invalid)
                {
                    retVal += DisplayStringForWeaponType(weaponStat, amount);
                }
                else
                {
                    retVal += amount.ToString("F2", StringHelper.Culture);
                }
                break;
            case EValueScalingMethod.Multiplicative:
                retVal += "x" + (1 + amount).ToString("F2", StringHelper.Culture);
                break;
            case EValueScalingMethod.AddedMultiplicative:
                if (amount > 0)
                {
                    retVal = "+";
                }
                retVal += amount.ToString("P0", StringHelper.Culture);
                break;
            case EValueScalingMethod.Invalid:
            default:
                break;
        }
        return retVal;
    }
}
