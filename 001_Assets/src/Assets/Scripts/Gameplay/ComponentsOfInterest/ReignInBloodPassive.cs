/*
 * A passive that raises the enemy spawner's minimal enemy modifier by a per-rarity amount while it
 * is active. Activation adds the current rarity's value to
 * EnemySpawner.AdditionalMinimalEnemyModifier, and deactivation subtracts it. ChangeRarity
 * subtracts the old rarity's value, lets the base change Rarity, then adds the new value, so the
 * spawner's total carries only this passive's current contribution. The description shows the
 * value for the requested rarity as a whole percentage, followed by the upgrade strings.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;

public class ReignInBloodPassive : PlayerPassive
{
    /// <summary>
    /// Must hold an entry for every rarity used: activation, rarity changes and the description all
    /// index it directly, and a missing key throws.
    /// </summary>
    [SerializeField]
    private Dictionary<ERarity, float> _additionalMinimalEnemyModifier = new Dictionary<ERarity, float>();
    [SerializeField]
    private LocalizedString _displayString = null;

    /// <summary>
    /// Name of the localization parameter the display string reads.
    /// </summary>
    private const string MIN_ENEMY_COUNT = "MinimalEnemyCount";

    public override int GetProgress()
    {
        return 1;
    }

    public override void ActivatePassive()
    {
        OnActivityChanged?.Invoke(1);
        if (EnemySpawner.Instance != null)
        {
            EnemySpawner.Instance.AdditionalMinimalEnemyModifier += _additionalMinimalEnemyModifier[Rarity];
        }
        IsActive = true;
    }

    public override void ChangeRarity(ERarity newRarity)
    {
        // Changing to the same rarity is a no-op, so the modifier is neither removed nor added.
        if(newRarity == Rarity)
        {
            return;
        }
        if (EnemySpawner.Instance != null)
        {
            // Must run before the base call changes Rarity, since the value to remove is keyed by
            // the old rarity.
            EnemySpawner.Instance.AdditionalMinimalEnemyModifier -= _additionalMinimalEnemyModifier[Rarity];
        }
        base.ChangeRarity(newRarity);

        if (EnemySpawner.Instance != null)
        {
            EnemySpawner.Instance.AdditionalMinimalEnemyModifier += _additionalMinimalEnemyModifier[Rarity];
        }
    }

    public override void DeactivatePassive()
    {
        if (EnemySpawner.Instance != null)
        {
            EnemySpawner.Instance.AdditionalMinimalEnemyModifier -= _additionalMinimalEnemyModifier[Rarity];
        }
        IsActive = false;
    }

    #region GetStatsDescription
    public override string GetStatsDescription(bool applyPlayerStats = true, ERarity rarity = ERarity.Common)
    {
        string resultString = string.Empty;

        GameDataTouchpoint.Instance.LocalizationParameterManager.SetParameterValue(MIN_ENEMY_COUNT,
            _additionalMinimalEnemyModifier[rarity].ToString("P0",StringHelper.Culture), true);

        resultString += _displayString.ToString() + "\n";

        resultString += "\n";

        string statDisplay;
        foreach (var item in _statUpgrades)
        {
            // CharacterStatUpgrade entries give their text independently; every other entry is
            // rendered against this passive's stats. Null texts are skipped.
            if(item is CharacterStatUpgrade characterUpgrade)
            {
                statDisplay = characterUpgrade.GetDisplayModificationIndependently(rarity);
            }
            else
            {
                statDisplay = item.GetDisplayString(_stats, ERarity.Invalid, rarity);
            }
            if (statDisplay != null)
            {
                resultString += statDisplay;
            }
        }

        return resultString;
    }
    #endregion
}
