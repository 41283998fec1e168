/*
 * Holds one spawn's Inspector-editable settings (enemy list, timing, spawn counts, area radius,
 * directions, offsets, spawn type), plus four public fields hidden from the Inspector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct SpawnData
{
    public ESpawnRateType SpawnRateType;

    [Space]
    public bool _ignoresBias;

    [Space]
    public List<EnemySpawn> Enemies;

    [Space]
    public float SpawnTime;
    public float AmountOfSpawns;
    public float SpawnAreaRadius;
    public float WallBrickOffset;
    public Vector2 MoveDirection;
    public Vector2 WallDirection;
    public float LifeTime;
    public float WallPositionOffset;
    public float CooldownBetweenIntervals;
    public ESpawnType SpawnType;
    public float SpawnDistance;

    /// <summary>
    /// Because SpawnData is a struct, writing these hidden fields changes only that copy, not the
    /// one stored in a list or asset.
    /// </summary>
    [HideInInspector] public Vector2 WallVector;
    [HideInInspector] public Vector2 SpawnPoint;
    [HideInInspector] public int RemainingSpawns;
    [HideInInspector] public bool IntervalModified;
}
