/*
 * Applies cumulative difficulty stat buffs like the automatic variant, but only when
 * PrepareForUsage is called through the manual initialization interface. The three initialize
 * hooks and SoftDestroy do nothing, so no buffs are applied or removed there.
 */
using System.Collections.Generic;
using Peldedex;
using Sirenix.OdinInspector;
using UnityEngine;

[RequireComponent(typeof(CharacterStats))]
public class StatModificationsForDifficultyManual : SerializedMonoBehaviour, IUseManualInitialization
{
    [SerializeField]
    private Dictionary<int, Dictionary<ECharacterStatType, BaseStatUpgrade>> _statModifications = new Dictionary<int, Dictionary<ECharacterStatType, BaseStatUpgrade>>();

    private CharacterStats _linkedStats;

    public void EarlyInitialize(InitializationContext context)
    {
    }

    public void Initialize(InitializationContext context)
    {
    }

    public void LateInitialize(InitializationContext context)
    {
    }

    /// <summary>
    /// Fetches CharacterStats here rather than in a callback, so it needs nothing to have run
    /// first. A missing difficulty counts as 0, and every entry keyed 0 through the difficulty is
    /// applied in ascending order.
    /// </summary>
    public void PrepareForUsage()
    {
        this._linkedStats = base.GetComponent<CharacterStats>();
        int difficulty;
        if (!StatisticsHelper.TryGetInt("CurrentDificulty", out difficulty, true))
        {
            difficulty = 0;
        }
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

    public void SoftDestroy()
    {
    }
}
