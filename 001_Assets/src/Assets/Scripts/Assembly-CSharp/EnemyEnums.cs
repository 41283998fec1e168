/*
 * Enums for enemy kinds and for the attack states, movement patterns and vanish-position modes
 * that enemy code can switch on. Every value is numbered by hand, and Unity saves serialized enum
 * fields as these integers, so renumbering changes what stored assets mean.
 */
using UnityEngine;

public enum EEnemyType
{
    None = 0,
    FlappySpeaker = 1,
    GuitarCase = 2,
    Imp = 3,
    Spegg = 4,
    DrumSnail = 5,
    Maggy = 6,
    Death = 7,
    Fish = 8,
    BigDude = 9,
    Carlos = 10,
    Brutus = 11,
}

public enum EAttackState
{
    Invalid = 0,
    Targeting = 1,
    Aiming = 2,
    Attacking = 3,
    Fleeing = 4,
}

public enum EImpState
{
    Invalid = 0,
    Idle = 1,
    Moving = 2,
    ImpTackle = 3,
    ImpishTricks = 4,
    Returning = 5,
}

public enum EMovementPattern
{
    Invalid = 0,
    MoveToTarget = 1,
    MoveAwayFromTarget = 2,
    StandStill = 3,
    MoveInTargetDirection = 4,
    ZigZagToTarget = 5,
    MoveToPoint = 6,
    MoveToTargetMaxRotation = 7,
    MoveToTargetPositionMaxRotation = 8,
}

public enum EVanishPosition
{
    Invalid = 0,
    GivenTransform = 1,
    RandomAtRange = 2,
}
