/*
 * Raises a target's stats on every hero level-up by applying this upgrade at Common rarity, so the
 * buff grows one step per level. AppliesTo matches only the configured target.
 */
using UnityEngine;

public class WeaponBuffByLevel : WeaponStatUpgrade
{
    [Header("Linked objects")]
    [SerializeField]
    private InitialStats _target;

    public override bool AppliesTo(object possibleTarget)
    {
        InitialStats initialStats = possibleTarget as InitialStats;
        return initialStats != null && initialStats == this._target;
    }

    private void Start()
    {
        // With no hero at Start nothing is subscribed, so no level-up buff is ever applied.
        if (Hero.Instance != null)
        {
            Hero.Instance.HeroXPController.OnLevelup += this.OnLevelUp;
        }
    }

    private void OnDestroy()
    {
        if (Hero.Instance != null)
        {
            Hero.Instance.HeroXPController.OnLevelup -= this.OnLevelUp;
        }
    }

    private void OnLevelUp()
    {
        this._target.UpdateCurrentStats(this, ERarity.Common, true);
    }
}
