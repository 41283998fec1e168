/*
 * Merchant categories with zero as None, and tiers with zero as Invalid.
 */
using UnityEngine;

public enum EMerchantCategory
{
    None = 0,

    Environment = 1,

    Character = 2,

    Sin = 3,
}

public enum EMerchantTier
{
    Invalid = 0,
    Tier1 = 1,
    Tier2 = 2,
    Tier3 = 3,
}
