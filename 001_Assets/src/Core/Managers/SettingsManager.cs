/*
 * Fire takes zero and there is no Invalid entry, so an unset field reads as Fire.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using FMODUnity;
using FMOD.Studio;
using DG.Tweening;
using Peldedex.UserSettings;

public enum EAlternativeInputs
{
    Fire = 0,
    SecondaryFire = 1,
}
