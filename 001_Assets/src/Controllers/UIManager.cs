/*
 * Flag enum of input groups, one bit each, so several combine with bitwise OR.
 */
using Peldedex.UserSettings;
using UnityEngine;

[System.Flags]
public enum EInputType
{
    None = 0,
    Player = 1 << 0,
    UI = 1 << 1,
    Global = 1 << 2,
    TutorialUI = 1 << 3,
}
