/*
 * Holds the settings a run reads: sin pools, tempo, localized label tables and rarity sprites.
 * CopyOtherData fills this instance from another one. It builds new SinSCO objects for the base
 * pool and for any unlockable sins whose bit is set in the saved "UnlockedSins" mask. It gives
 * each lookup table a new dictionary and assigns the single localized strings directly.
 */
using System.Collections.Generic;
using I2.Loc;
using Peldedex;
using UnityEngine;
using Sirenix.OdinInspector;

/// <summary>
/// Holds global game data settings including pools, localized strings, visuals, and initialization methods.
/// </summary>
[CreateAssetMenu]
public class GameData : SerializedScriptableObject
{
    [Header("Unlockable weapons")]
    public List<SinSCO> SinPool;
    public SinSCO DevilPool;
    /// <summary>
    /// The key is a bit index into the saved "UnlockedSins" mask. For example, a mask of 5 (binary
    /// 101) unlocks keys 0 and 2.
    /// </summary>
    public Dictionary<int, SinSCO> UnlockableSins = new();

    /// <summary>
    /// The inspector limits this to 1–360.
    /// </summary>
    [Range(1, 360)]
    public int BPM = 120;
    public Dictionary<ERarity, LocalizedString> RarityStrings = new();

    [Space]
    public Dictionary<EStatusType, LocalizedString> StatusStrings = new();

    [Space]
    public Dictionary<EWeaponStatType, LocalizedString> StatStrings = new();

    [Space]
    public Dictionary<EWeaponStatType, LocalizedString> VariantStatStrings = new();

    [Space]
    public Dictionary<ECharacterStatType, LocalizedString> CharacterStatStrings = new();

    [Space]
    public Dictionary<ELastUpgrades, LocalizedString> LastUpgradesStatStrings = new();

    [Space]
    public Dictionary<EPlayerWeaponTags, LocalizedString> TagStrings = new();

    [Space]
    public LocalizedString WeaponLocalizedString;
    public LocalizedString AbilityLocalizedString;
    public LocalizedString PassiveLocalizedString;
    public LocalizedString StatModificationLocalizedString;

    [Space]
    public LocalizedString NewSkillLocalizedString;
    public LocalizedString SkillUpgradeLocalizedString;

    [Space]
    public LocalizedString NewPassiveLocalizedString;
    public LocalizedString PassiveUpgradeLocalizedString;

    [Space]
    public LocalizedString HealLocalizedString;
    public LocalizedString CurrencyLocalizedString;

    [Space]
    [Header("Sprites")]
    public Dictionary<ERarity, Sprite> RarityPassiveVisuals = new();

    [Space]
    public Dictionary<ERarity, Sprite> RarityWeaponVisuals = new();

    /// <summary>
    /// Copies data from another GameData instance to this instance.
    /// </summary>
    /// <param name="other">Other GameData instance.</param>
    public void CopyOtherData(GameData other)
    {
        // Starts from a new list, so the adds below never touch the source's list.
        SinPool = new List<SinSCO>();

        foreach (SinSCO sin in other.SinPool)
        {
            // A separate SinSCO is created for each entry instead of sharing the source's
            // reference.
            SinSCO newSin = CreateInstance<SinSCO>();
            newSin.Initialize(sin);
            SinPool.Add(newSin);
        }

        // With no saved mask, only the base sins are copied. Unlocked sins are appended after the
        // base ones.
        if (SaveData.TryGetInt("UnlockedSins", out int sinKey))
        {
            foreach (KeyValuePair<int, SinSCO> item in other.UnlockableSins)
            {
                if ((sinKey & (1 << item.Key)) != 0)
                {
                    SinSCO newSin = CreateInstance<SinSCO>();
                    newSin.Initialize(item.Value);
                    SinPool.Add(newSin);
                }
            }
        }

        // If the source has no devil pool, this instance keeps whatever DevilPool it already held.
        if (other.DevilPool != null)
        {
            DevilPool = CreateInstance<SinSCO>();
            DevilPool.Initialize(other.DevilPool);
        }

        // Each table becomes a new dictionary holding the same entries, so adding or removing keys
        // here leaves the source's tables unchanged.
        RarityStrings = new Dictionary<ERarity, LocalizedString>(other.RarityStrings);

        StatusStrings = new Dictionary<EStatusType, LocalizedString>(other.StatusStrings);

        StatStrings = new Dictionary<EWeaponStatType, LocalizedString>(other.StatStrings);

        VariantStatStrings = new Dictionary<EWeaponStatType, LocalizedString>(other.VariantStatStrings);

        CharacterStatStrings = new Dictionary<ECharacterStatType, LocalizedString>(other.CharacterStatStrings);

        LastUpgradesStatStrings = new Dictionary<ELastUpgrades, LocalizedString>(other.LastUpgradesStatStrings);

        TagStrings = new Dictionary<EPlayerWeaponTags, LocalizedString>(other.TagStrings);

        // These are plain assignments, not per-entry rebuilds.
        WeaponLocalizedString = other.WeaponLocalizedString;
        AbilityLocalizedString = other.AbilityLocalizedString;
        PassiveLocalizedString = other.PassiveLocalizedString;
        StatModificationLocalizedString = other.StatModificationLocalizedString;

        NewSkillLocalizedString = other.NewSkillLocalizedString;
        SkillUpgradeLocalizedString = other.SkillUpgradeLocalizedString;

        NewPassiveLocalizedString = other.NewPassiveLocalizedString;
        PassiveUpgradeLocalizedString = other.PassiveUpgradeLocalizedString;

        HealLocalizedString = other.HealLocalizedString;
        CurrencyLocalizedString = other.CurrencyLocalizedString;

        // The sprite tables are copied into new dictionaries the same way as the string tables.
        RarityPassiveVisuals = new Dictionary<ERarity, Sprite>(other.RarityPassiveVisuals);
        RarityWeaponVisuals = new Dictionary<ERarity, Sprite>(other.RarityWeaponVisuals);

        BPM = other.BPM;
    }
}
