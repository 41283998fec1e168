/*
 * Buff kinds and the contract for objects that apply buffs: linking to a weapon by owner index,
 * reporting or simulating shape indices, counting applications, upgrading current buffs, looking
 * up upgrades by stat type and building rarity-based descriptions.
 */
using System.Collections.Generic;
using UnityEngine;

public enum EBuffType
{
    None = 0,
    Static = 1,
    Dynamic = 2,
}

public interface IApplyBuffs
{
    EBuffType BuffType { get; }
    public void LinkToWeapon(PlayerSkills attack, int ownerIndex);
    public List<int> GetShapeIndices();
    public List<int> SimulateShapeIndices(int index);
    public int GetAmountOfApplications();
    public void UpgradeCurrentBuffs(IUpgradeStats statModifier, ERarity rarity, bool increase);

    public BaseStatUpgrade GetUpgrade(ECharacterStatType characterStatType);
    public BaseStatUpgrade GetUpgrade(EWeaponStatType characterStatType);

    public string GetDescriptionString(ERarity rarity, List<IUpgradeStats> upgrades);
}
