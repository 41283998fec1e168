/*
 * Inspector settings for one treasure sequence: progress velocity and deceleration, a beat-based
 * currency duration, an animation name, a localized mash term, an FMOD crack event and a start
 * UnityEvent.
 */
using System;
using FMODUnity;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public struct TreasureSequence
{
    [SerializeField] public float ProgressVelocity;
    [SerializeField] public float ProgressDecceleration;

    [SerializeField] public BeatSecondVariable CurrencyDuration;

    [SerializeField] public string AnimationName;
    [SerializeField] public LocalizedString MashTerm;
    [SerializeField] public EventReference CrackEvent;

    [SerializeField] public UnityEvent OnSequenceStart;
}
