/// <summary>
/// States numbered 1 to 4 above an Invalid zero: idle and three named moves.
/// </summary>
public enum EMeggyState
{
    Invalid = 0,
    Idle = 1,
    FlatPress = 2,
    HarpVolley = 3,
    RollingDeath = 4,
}
