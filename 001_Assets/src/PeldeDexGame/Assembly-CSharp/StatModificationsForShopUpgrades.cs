/*
 * Applies character stat buffs bought from one merchant tier to the sibling CharacterStats in
 * Start. The saved value under the character-stat unlock prefix plus the tier number is a bitmask.
 * Each dictionary entry whose key names a set bit is applied, and nothing is applied when no value
 * is saved.
 */
using System.Collections.Generic;
using Peldedex;
using Sirenix.OdinInspector;
using UnityEngine;

[RequireComponent(typeof(CharacterStats))]
public class StatModificationsForShopUpgrades : SerializedMonoBehaviour
{
    [SerializeField]
    private Dictionary<int, Dictionary<ECharacterStatType, BaseStatUpgrade>> _statModifications = new Dictionary<int, Dictionary<ECharacterStatType, BaseStatUpgrade>>();

    [SerializeField]
    private EMerchantTier _merchantTier = EMerchantTier.Tier1;

    private CharacterStats _linkedStats;

    private void Awake()
    {
        this._linkedStats = base.GetComponent<CharacterStats>();
    }

    private void Start()
    {
        int unlockedUpgrades;
        if (SaveData.TryGetInt("UnlockCharacterStat" + ((int)this._merchantTier).ToString(), out unlockedUpgrades))
        {
            foreach (KeyValuePair<int, Dictionary<ECharacterStatType, BaseStatUpgrade>> keyValuePair in this._statModifications)
            {
                // Entry key k tests bit k, so a mask of 5 (binary 101) applies entries 0 and 2.
                // Keys should lie in 0 to 31, because C# masks the shift count of an int.
                if ((unlockedUpgrades & 1 << keyValuePair.Key) != 0)
                {
                    foreach (KeyValuePair<ECharacterStatType, BaseStatUpgrade> statModification in keyValuePair.Value)
                    {
                        this._linkedStats.UpdateStaticStatBuff(statModification.Key, statModification.Value);
                    }
                }
            }
        }
    }
}
