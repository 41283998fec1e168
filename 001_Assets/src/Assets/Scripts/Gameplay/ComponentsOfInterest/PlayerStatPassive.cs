/*
 * A passive with no runtime behaviour of its own. Activation only reports full activity and sets
 * IsActive, and deactivation clears it. The description appends the independent modification text
 * of each PlayerStatUpgrades entry to the base text.
 */
using UnityEngine;

public class PlayerStatPassive : PlayerPassive
{
    public override int GetProgress()
	{
		return 1;
	}

	public override void ActivatePassive()
	{
        OnActivityChanged?.Invoke(1);
        IsActive = true;
    }

    public override void DeactivatePassive()
	{
        IsActive = false;
    }

    #region GetStatsDescription
    public override string GetStatsDescription(bool applyPlayerStats = true, ERarity rarity = ERarity.Common)
    {
        string resultString = base.GetStatsDescription(applyPlayerStats, rarity);
        // The separator is added only after nonempty base text, so the result never starts with a
        // blank line.
        if (!string.IsNullOrEmpty(resultString))
        {
            resultString += "\n";
        }

        string statDisplay;
        foreach (var item in _statUpgrades)
        {
            if(item is PlayerStatUpgrades playerUpgrade)
            {
                statDisplay = playerUpgrade.GetDisplayModificationIndependently(rarity);
                // Null results are skipped.
                if(statDisplay != null)
                {
                    resultString += statDisplay;
                }
            }
        }

        return resultString;
    }
    #endregion
}
