public enum EProjectileSequenceType
{
    Invalid = 0,
    SingleTarget = 1,
    ShotgunFanTargeted = 2,
    RandomInRange = 3,
    RandomDirectionAtRange = 4,
    SpreadOverAngle = 5,
    ShotgunFanMoveDirection = 6,
    RandomTarget = 7,
    SingleTargetGiven = 8,
    ShotgunFanRandomDirection = 9,
    RandomTargetAtRange = 10,
    MouseFan = 11,
    Melee = 12,
    ClosestEnemyInRange = 13,
    ShotgunFanClosestEnemyInRange = 14,
    ChainClosestEnemyInRange = 15,    
}

public enum EProjectileSpawnType
{
    Invalid = 0,
    PlayerPos = 1,
    SpawnAtOffsetTargetingEnemy = 2,
    SpawnAtOffsetTargetingGiven = 3,
    CardinalDirectionWithOffset = 4,
    BackOfCharacter = 5,
    SpawnAtTargetWithOffset = 6,
    SpawnMinMaxRange = 7,
    SpawnAtOffsetTargetingAngle = 8,
    SpawnAtOffsetRandomDirection = 9,
}

public enum EProjectileTargeting
{
    Invalid = 0,
    MoveToTarget = 1,
    MoveInTargetDirection = 2,
    MoveInTargetDirectionSin = 3,
    MoveToTargetMaxRotation = 4,
    StayAtPosition = 5,
    RotateAroundPlayer = 6,
}
