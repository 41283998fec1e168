/*
 * When the linked weapon's rarity changes, this upgrade asks its target stat set to update twice:
 * first with the old rarity and false, then with the new rarity and true.
 */
using UnityEngine;

public class WeaponStatUpgrades : WeaponStatUpgrade
{
    [Header("Linked objects")]
    [SerializeField]
    private PlayerActive _linkedWeapon;

    [SerializeField]
    private InitialStats _target;

    public override bool AppliesTo(object possibleTarget)
    {
        InitialStats initialStats = possibleTarget as InitialStats;
        // Only the exact target instance matches; null or any other object returns false.
        return initialStats != null && initialStats == this._target;
    }

    private void Awake()
    {
        this._linkedWeapon.OnRarityChanged += this.OnRarityChanged;
    }

    private void OnDestroy()
    {
        this._linkedWeapon.OnRarityChanged -= this.OnRarityChanged;
    }

    private void OnRarityChanged(ERarity oldRarity, ERarity newRarity)
    {
        // The old-rarity call runs before the new-rarity call.
        this._target.UpdateCurrentStats(this, oldRarity, false);
        this._target.UpdateCurrentStats(this, newRarity, true);
    }
}
