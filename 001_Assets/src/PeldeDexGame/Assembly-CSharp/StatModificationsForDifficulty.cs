/*
 * Applies cumulative character stat buffs for the current difficulty to the sibling
 * CharacterStats. Every entry keyed 0 up to that difficulty is applied, so difficulty 2 gets the
 * buffs of levels 0, 1 and 2. Awake caches the stats before Start applies the buffs.
 */
using System.Collections.Generic;
using Peldedex;
using Sirenix.OdinInspector;
using UnityEngine;

[RequireComponent(typeof(CharacterStats))]
public class StatModificationsForDifficulty : SerializedMonoBehaviour
{
    [SerializeField]
    private Dictionary<int, Dictionary<ECharacterStatType, BaseStatUpgrade>> _statModifications = new Dictionary<int, Dictionary<ECharacterStatType, BaseStatUpgrade>>();

    private CharacterStats _linkedStats;

    private void Awake()
    {
        this._linkedStats = base.GetComponent<CharacterStats>();
    }

    private void Start()
    {
        int difficulty;
        if (!StatisticsHelper.TryGetInt("CurrentDificulty", out difficulty, true))
        {
            difficulty = 0;
        }
        // Levels without an entry are skipped; a missing difficulty counts as 0.
        for (int i = 0; i <= difficulty; i++)
        {
            if (this._statModifications.ContainsKey(i))
            {
                foreach (KeyValuePair<ECharacterStatType, BaseStatUpgrade> keyValuePair in this._statModifications[i])
                {
                    this._linkedStats.UpdateStaticStatBuff(keyValuePair.Key, keyValuePair.Value);
                }
            }
        }
    }
}
