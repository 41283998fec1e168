/*
 * Works out the experience and rarity upgrade multipliers for the current difficulty on Awake and
 * hands them to the HeroXPController on the same object.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

[RequireComponent(typeof(HeroXPController))]
public class PlayerDifficultyModifiers : SerializedMonoBehaviour
{
    [SerializeField]
    Dictionary<int, BaseStatUpgrade> _experienceModifiers = new Dictionary<int, BaseStatUpgrade>();
    
    [SerializeField]
    Dictionary<int, BaseStatUpgrade> _rarityUpgradeModifiers = new Dictionary<int, BaseStatUpgrade>();

    private HeroXPController _linkedController;

    private void Awake()
    {
        _linkedController = GetComponent<HeroXPController>();
        // A missing difficulty value counts as level 0.
        if (!StatisticsHelper.TryGetInt("CurrentDificulty", out int currentDifficulty, true))
            currentDifficulty = 0;

        // Both start at base 1 and multiplier 1, so with no modifiers the result is 1.
        BaseStat XPModifier = new BaseStat(1, 1, 0);
        BaseStat rarityUpgradeModifiers = new BaseStat(1, 1, 0);

        // Levels 0 up to the current one inclusive are combined, and levels with no entry are
        // skipped. E.g. level 1 with multiplier 0.9 and level 2 with added multiplier -0.1 give 1
        // * 0.9 * (1 - 0.1) = 0.81 at difficulty 2.
        for (int i = 0; i <= currentDifficulty; i++)
        {

            if (_experienceModifiers.ContainsKey(i))
            {
                XPModifier.UpdateAmount(_experienceModifiers[i]);
            }
            if (_rarityUpgradeModifiers.ContainsKey(i))
            {
                rarityUpgradeModifiers.UpdateAmount(_rarityUpgradeModifiers[i]);
            }
        }

        _linkedController.ExperienceDifficultyModifier = XPModifier.GetAmount();
        _linkedController.RarityUpgradeModifier = rarityUpgradeModifiers.GetAmount();

    }

}
