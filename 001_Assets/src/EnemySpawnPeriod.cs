/*
 * Inspector data for a spawn wave, with its timing, minimum enemy count, spawn data and event
 * spawns, and for a pooled enemy with a spawn chance.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct EnemySpawnPeriod
{
    public float WaveDuration;
    public int MinimalEnemyCount;
    public float SpawnInterval;

    [Header("Spawn Data")]
    public SpawnData WaveSpawnData;

    [Space]
    [Header("Event Spawn Data")]
    public List<SpawnData> Events;
}

[System.Serializable]
public struct EnemySpawn
{
    /// <summary>
    /// The inspector clamps this to 0 through 1.
    /// </summary>
    [Range(0,1)]
    public float RelativeSpawnChance;

    public PoolableObjectReference PooledEnemy;
}
