/*
 * On Awake it marks every character stat type as in use and gives each type without a configured
 * base stat a neutral one, so every type has an entry.
 */
using UnityEngine;

public class PlayerCharacterStats : CharacterStats
{
    protected override void Awake()
    {
        _statsToUse.Clear();

        foreach (ECharacterStatType element in System.Enum.GetValues(typeof (ECharacterStatType)))
        {
            _statsToUse.Add(element);
            if(!_baseStats.ContainsKey(element))
                _baseStats.Add (element, new BaseStat());
        }
    }
}
