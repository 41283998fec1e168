/*
 * Enum of loot drop kinds with None as zero; values 12 to 15 match the Meta currency names in
 * ECurrencyType without the Meta prefix.
 */
using UnityEngine;

public enum EDropType
{
    None = 0,
    EXP = 1,
    Health = 2,
    Magnet = 3,
    HealthPercentage = 4,
    Treasure = 5,
    SetSmallHealthDrop = 6,
    SetLargeHealthDrop = 7,
    HealthLifeTime = 8,
    CurrencySmall = 9,
    CurrencyMedium = 10,
    CurrencyLarge = 11,

    BassExtract = 12,
    RhythmPowder =13,
    ScreamEssence =14,
    ShreddingOil =15,
}
