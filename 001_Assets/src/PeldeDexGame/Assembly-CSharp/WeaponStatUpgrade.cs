/*
 * Per-rarity upgrade amounts plus the scaling method used to apply them; a rarity with no entry
 * yields an amount of 0.
 */
using System.Collections.Generic;
using UnityEngine;
using Peldedex;

public struct BaseUpgrade
{
    [SerializeField]
    private Dictionary<ERarity, UpgradeData> _upgradesByRarity;

    public EValueScalingMethod ValueScalingMethod;

    public UpgradeData GetLevelUpgrade(ERarity rarity)
    {
        if (this._upgradesByRarity.ContainsKey(rarity))
        {
            return this._upgradesByRarity[rarity];
        }
        return new UpgradeData(0f);
    }
}
