/*
 * Inspector data for a boss encounter: its start time, arena asset reference, bosses with
 * difficulty, spawn distance and music state, the music after defeat, and pooled objects to
 * repool.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

[System.Serializable]
public struct BossSpawn
{
    public float StartTime;

    [Space]
    public AssetReferenceGameObject Arena;
    
    [Space]
    public List<BossData> BossToSpawn;
    
    [Space]
    public MusicState PostDefeatMusic;
    
    [Space, Tooltip("Enemies are handled separately")]
    public List<PoolableObjectReference> ObjectsToRepool;
}

[System.Serializable]
public struct BossData
{
    public PoolableObjectReference Boss;
    /// <summary>
    /// The field is an int, so this Range makes the inspector slider allow only 0 or 1.
    /// </summary>
    [Range(0, 1)]
    public int Difficulty;
    
    public float SpawnDistance;

    public MusicState MusicState;
}
