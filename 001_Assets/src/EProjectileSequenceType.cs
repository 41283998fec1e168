/// <summary>
/// Projectile movement modes, with zero reserved as Invalid.
/// </summary>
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
