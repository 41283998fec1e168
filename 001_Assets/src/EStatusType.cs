/*
 * Flag enum of status effects, one bit each; MAX is 256, the bit above all the others.
 */
using System;

[Flags]
public enum EStatusType
{
    None = 0,
    Poison = 1 << 0,
    Infected = 1 << 1,
    Frozen = 1 << 2,
    Dodge = 1 << 3,
    Slow = 1 << 4,
    Vulnerable = 1 << 5,
    Devilrus = 1 << 6,
    MidasTouch = 1 << 7,
    MAX = 1 << 8,
}
