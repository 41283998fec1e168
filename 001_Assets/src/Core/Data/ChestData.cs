/*
 * Chest rarity tiers and, per rarity, the inspector-set free upgrade count and minimum and maximum
 * currency.
 */
using System;
using UnityEngine;

public enum EChestRarity
{
    Invalid = 0,
    Common = 1,
    Epic = 2,
    Legendary = 3,
}

[Serializable]
public struct ChestRarityData
{
    [Header("Rarity")]
    public EChestRarity Rarity;
    
    [Header("Upgrades")]
    public int FreeUpgrades;

    [Header("Currency")]
    public int MinCurrency;
    public int MaxCurrency;
}
