/*
 * Keeps one InitialStats in step with a passive's rarity. On each rarity change it takes back the
 * modifications at the old rarity and applies those at the new one; e.g. a multiplier upgrade of
 * 1.2 at the old rarity and 1.5 at the new divides by 1.2 and then multiplies by 1.5.
 */
using UnityEngine;

public class PassiveStatUpgrades : WeaponStatUpgrade
{
    [Header("Linked objects")]
    [SerializeField]
    private PlayerPassive _linkedPassive;
    [SerializeField]
    private InitialStats _target;

    public override bool AppliesTo (object possibleTarget)
    {
        var stat = possibleTarget as InitialStats;
        return stat != null && stat == _target;
    }

    private void Awake()
    {
        _linkedPassive.OnRarityChanged += OnRarityChanged;
    }

    private void OnDestroy()
    {
        _linkedPassive.OnRarityChanged -= OnRarityChanged;
    }

    private void OnRarityChanged (ERarity oldRarity, ERarity newRarity)
    {
        _target.UpdateCurrentStats(this, oldRarity, false);
        _target.UpdateCurrentStats(this, newRarity, true);
    }
}
