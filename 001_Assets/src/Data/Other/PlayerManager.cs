/*
 * Enums for control scheme, gamepad family and direction; EDirection has no invalid entry, so its
 * default value is Up.
 */
using UnityEngine;
using Peldedex.UserSettings;

public enum EControlScheme
{
    None = 0,
    Gamepad = 1,
    KeyboardAndMouse = 2,
}

public enum EGamepadScheme
{
    None = 0,
    XBox = 1,
    Playstation = 2,
    Switch = 3,
    SteamDeck = 4,
}

public enum EDirection
{
    Up = 0,
    Down = 1,
    Left = 2,
    Right = 3,
}
