/*
 * Enums that choose how a spawn's rate is counted and where spawned enemies are placed; zero is
 * Invalid in both.
 */
using UnityEngine;

public enum ESpawnRateType
{
    Invalid  = 0,
    SpawnsPerSecond = 1,
    SpawnsPerBurst = 2,
    NoSpawn = 3,
    SpawnFlock = 4,
    SpawnWall = 5,
    SpawnsPerSecondWithInterval = 6
}

public enum ESpawnType
{
    Invalid = 0,
    DistanceFromTarget = 1,
    AreaAtDistance = 2,
    LineAtDistance = 3,
    DistanceFromPlayer = 4
}
