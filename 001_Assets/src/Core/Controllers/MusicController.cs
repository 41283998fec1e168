/*
 * Enum of music states, where None is an alias of Invalid and both are zero.
 */
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;

public enum MusicState
{
    Invalid = 0,
    None = Invalid,
    HUB = 1,
    Combat1 = 2,
    Combat2 = 3,
    Combat3 = 4,
    BossConquest = 5,
    BossDeath = 6,
    BossFamine = 7,
    BossWar = 8,
}
