/*
 * Describes the options offered to the player: an abstract base holding the upgrade category, and
 * five concrete choices for stat boosts, new weapons, new passives and upgrades to owned passives
 * or weapons. Each choice builds its label in two steps. It writes one or two named parameters
 * into the shared localization parameter manager on GameDataTouchpoint, then returns a localized
 * string from GameData. A label should therefore be read right after its GetDisplayString call,
 * before another choice overwrites those parameters. Equality is checked per subtype and also
 * compares UpgradeType, so collections using the default comparer treat matching offers as
 * duplicates.
 */
using System;

public abstract class LevelChoice : IEquatable<LevelChoice>
{
    public EUpgradeType UpgradeType;

    public abstract string GetDisplayString();

    /// <summary>
    /// The base check compares only the category; each subclass compares its own fields first and
    /// calls this last.
    /// </summary>
    public virtual bool Equals(LevelChoice other)
    {
        return UpgradeType == other.UpgradeType;
    }
}

public class CharacterStatUpgradeLevelChoice : LevelChoice
{
    public ELastUpgrades LastUpgrade;
    public float Amount;

    private const string LOCALIZATION_PARAMETER = "amount";

    public CharacterStatUpgradeLevelChoice(ELastUpgrades lastUpgrade, float amount)
    {
        LastUpgrade = lastUpgrade;
        Amount = amount;
        UpgradeType = EUpgradeType.CharacterStatUpgrade;
    }

    /// <summary>
    /// Different subclasses never match because the cast yields null. Amount is compared exactly,
    /// so 0.1f and a computed 0.1000001f count as different choices.
    /// </summary>
    public override bool Equals(LevelChoice other)
    {
        CharacterStatUpgradeLevelChoice compare = other as CharacterStatUpgradeLevelChoice;
        if (compare == null)
        {
            return false;
        }
        return LastUpgrade == compare.LastUpgrade && Amount == compare.Amount && base.Equals(other);
    }

    public virtual string GetTitleString()
    {
        switch (LastUpgrade)
        {
            case ELastUpgrades.Heal:
                return "";
            case ELastUpgrades.Currency:
                return "";
            default:
                return string.Empty;
        }
    }

    public override string GetDisplayString()
    {
        // The amount is written before the switch so the heal or currency text can insert it; for
        // example, Amount 25 sets the parameter to "25".
        GameDataTouchpoint.Instance.LocalizationParameterManager.SetParameterValue(LOCALIZATION_PARAMETER, Amount.ToString());
        switch (LastUpgrade)
        {
            case ELastUpgrades.Heal:
                return GameDataTouchpoint.Instance.GameData.HealLocalizedString;
            case ELastUpgrades.Currency:
                return GameDataTouchpoint.Instance.GameData.CurrencyLocalizedString;
            // Other stat kinds have no localized text and show the bare number, so 2.5 becomes
            // "2.5", formatted with the current culture.
            default:
                return Amount.ToString();
        }
    }
}

public class NewWeaponChoice : LevelChoice
{
    public WeaponSO Weapon;

    public int Index;

    public ERarity Rarity;

    private const string LOCALIZATION_PARAMETER = "NewWeapon";

    public NewWeaponChoice(WeaponSO weapon, ERarity rarity)
    {
        UpgradeType = EUpgradeType.NewActive;
        Weapon = weapon;
        Rarity = rarity;
        // Index starts at -1 and plays no part in equality, which looks only at the weapon asset
        // and the category.
        Index = -1;
    }

    public override bool Equals(LevelChoice other)
    {
        NewWeaponChoice compare = other as NewWeaponChoice;
        if (compare == null)
        {
            return false;
        }
        return Weapon == compare.Weapon && base.Equals(other);
    }

    public override string GetDisplayString()
    {
        // Both Weapon and its heroWeapon must be non-null here, since the skill name is read
        // through them.
        GameDataTouchpoint.Instance.LocalizationParameterManager.SetParameterValue(LOCALIZATION_PARAMETER, Weapon.heroWeapon.SkillName);
        return GameDataTouchpoint.Instance.GameData.NewSkillLocalizedString;
    }
}

public class NewPassiveChoice : LevelChoice
{
    public PassiveSco Passive;

    public ERarity Rarity;

    private const string LOCALIZATION_PARAMETER = "NewPassive";

    public NewPassiveChoice(PassiveSco passive, ERarity rarity)
    {
        UpgradeType = EUpgradeType.NewPassive;
        Passive = passive;
        Rarity = rarity;
    }

    public override bool Equals(LevelChoice other)
    {
        NewPassiveChoice compare = other as NewPassiveChoice;
        if (compare == null)
        {
            return false;
        }
        return Passive == compare.Passive && base.Equals(other);
    }

    public override string GetDisplayString()
    {
        GameDataTouchpoint.Instance.LocalizationParameterManager.SetParameterValue(LOCALIZATION_PARAMETER, Passive.Passive.SkillName);
        return GameDataTouchpoint.Instance.GameData.NewPassiveLocalizedString;
    }
}

public class PassiveUpgradeChoice : LevelChoice
{
    public PlayerPassive Passive;

    private const string NAME_LOCALIZATION_PARAMETER = "PassiveName";

    private const string RARITY_LOCALIZATION_PARAMETER = "NewRarity";

    public PassiveUpgradeChoice(PlayerPassive passive)
    {
        UpgradeType = EUpgradeType.PassiveUpgrade;
        Passive = passive;
    }

    public override bool Equals(LevelChoice other)
    {
        PassiveUpgradeChoice compare = other as PassiveUpgradeChoice;
        if (compare == null)
        {
            return false;
        }
        return Passive == compare.Passive && base.Equals(other);
    }

    public override string GetDisplayString()
    {
        I2.Loc.LocalizationParamsManager loc = GameDataTouchpoint.Instance.LocalizationParameterManager;
        loc.SetParameterValue(NAME_LOCALIZATION_PARAMETER, Passive.SkillName);
        // Passes the rarity one step above the passive's current one, so the label names the next
        // tier rather than the present one.
        loc.SetParameterValue(RARITY_LOCALIZATION_PARAMETER, GameDataTouchpoint.Instance.GetStringForRarity(Passive.Rarity + 1));
        return GameDataTouchpoint.Instance.GameData.PassiveUpgradeLocalizedString;
    }
}

public class WeaponUpgradeChoice : LevelChoice
{
    public PlayerActive Weapon;

    private const string NAME_LOCALIZATION_PARAMETER = "PassiveName";

    private const string RARITY_LOCALIZATION_PARAMETER = "NewRarity";

    public WeaponUpgradeChoice(PlayerActive weapon)
    {
        UpgradeType = EUpgradeType.ActiveUpgrade;
        Weapon = weapon;
    }

    public override bool Equals(LevelChoice other)
    {
        WeaponUpgradeChoice compare = other as WeaponUpgradeChoice;
        if (compare == null)
        {
            return false;
        }
        return Weapon == compare.Weapon && base.Equals(other);
    }

    public override string GetDisplayString()
    {
        I2.Loc.LocalizationParamsManager loc = GameDataTouchpoint.Instance.LocalizationParameterManager;
        loc.SetParameterValue(NAME_LOCALIZATION_PARAMETER, Weapon.SkillName);
        // As with passive upgrades, the weapon's rarity plus one is shown, under the same two
        // parameter keys.
        loc.SetParameterValue(RARITY_LOCALIZATION_PARAMETER, GameDataTouchpoint.Instance.GetStringForRarity(Weapon.Rarity + 1));
        return GameDataTouchpoint.Instance.GameData.SkillUpgradeLocalizedString;
    }
}
