/*
 * Sins numbered 1 to 9 above Invalid; all but CrazyDave match the prefixes in EPlayerPassiveType's
 * inspector labels.
 */
using System;
using Peldedex.Achievements;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

public enum ESin
{
    Invalid = 0,
    Devil = 1,
    Envy = 2,
    Gluttony = 3,
    Lust = 4,
    Pride = 5,
    Greed = 6,
    Wrath = 7,
    Sloth = 8,

    CrazyDave = 9,
}
