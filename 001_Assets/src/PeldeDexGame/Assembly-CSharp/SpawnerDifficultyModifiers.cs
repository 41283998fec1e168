/*
 * Raises the sibling EnemySpawner's AdditionalMinimalEnemyModifier once, in Awake, from the stored
 * current difficulty, or 0 when none is stored. A BaseStat takes the upgrade of each level from 0
 * up to that difficulty that has an entry, and its final amount is added to the spawner's value.
 */
using System.Collections.Generic;
using Peldedex;
using Sirenix.OdinInspector;
using UnityEngine;

[RequireComponent(typeof(EnemySpawner))]
public class SpawnerDifficultyModifiers : SerializedMonoBehaviour
{

    [SerializeField]
    private Dictionary<int, BaseStatUpgrade> _enemySpawnModifiers = new Dictionary<int, BaseStatUpgrade>();

    private EnemySpawner _linkedSpawner;

    private void Awake()
    {
        this._linkedSpawner = base.GetComponent<EnemySpawner>();
        int difficulty;
        if (!StatisticsHelper.TryGetInt("CurrentDificulty", out difficulty, true))
        {
            difficulty = 0;
        }
        BaseStat baseStat = new BaseStat(1f, 1f, -1f);
        // Levels stack: at difficulty 2 with entries only for 0 and 2, both upgrades apply and
        // level 1 is skipped.
        for (int i = 0; i <= difficulty; i++)
        {
            if (this._enemySpawnModifiers.ContainsKey(i))
            {
                baseStat.UpdateAmount(this._enemySpawnModifiers[i]);
            }
        }
        this._linkedSpawner.AdditionalMinimalEnemyModifier += baseStat.GetAmount();
    }
}
