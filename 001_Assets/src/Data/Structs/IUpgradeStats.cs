/*
 * Contract for a stat upgrade: whether it applies to a given target, its modifications keyed by
 * weapon stat type, and its display text between an old and a new rarity.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IUpgradeStats
{
    bool ShouldAlwaysDisplay();
    public bool AppliesTo(object possibleTarget);
    public Dictionary<EWeaponStatType, BaseUpgrade> GetModifications();
    public string GetDisplayString(InitialStats relatedStats, ERarity oldRarity, ERarity newRarity);
}
