/*
 * Enum of currency kinds: one plain currency and four Meta ones.
 */
using UnityEngine;

public enum ECurrencyType
{
    Invalid = 0,

    Currency = 1,

    MetaBassExtract = 2,
    MetaRhythmPowder = 3,
    MetaScreamEssence = 4,
    MetaShreddingOil = 5,
}
