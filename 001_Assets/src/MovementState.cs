/// <summary>
/// Movement states; None is zero, so an unset field reads as None.
/// </summary>
public enum MovementState
{
    None = 0,
    Moving = 1,
    Dash = 2,
    Idle = 3,
    Freeze = 4
}
