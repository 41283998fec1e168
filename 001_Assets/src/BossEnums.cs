/*
 * Enums naming the states of the boss state machines, with zero as Invalid in each.
 */
using UnityEngine;

public enum EConquestState
{
    Invalid = 0,
    MetalFingers = 1,
    Idle = 2,
    TheSnap = 3,
    TheWalk = 4,
    SeismicFist = 5,
    MoveNear = 6,
}

public enum EWarState
{
    Invalid = 0,
    MoveToPlayerClose = 1,
    DivideAndConquer = 2,
    TheComingStorm = 3,
    SunKiller = 4,
}

public enum EDeathState
{
    /// <summary>
    /// Close states take 1 to 6 and Far states take 7 to 12, so a number range alone separates the
    /// two groups.
    /// </summary>
    Invalid = 0,

    //Close
    MoveToPlayerClose = 1,
    VanishAndReapClose = 2,
    ScytheSwingClose = 3,
    GrandioseDashClose = 4,
    VanishAndDashClose = 5,
    ChainExplosionClose = 6,

    //Far
    MoveToPlayerFar = 7,
    VanishAndReapFar = 8,
    VanishAndSwingFar = 9,
    GrandioseDashFar = 10,
    ChainExplosionFar = 11,
    VanishAndExplosionFar = 12,
}
