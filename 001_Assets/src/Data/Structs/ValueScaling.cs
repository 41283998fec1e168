/*
 * Scaling methods plus inspector-set tween settings for rotation, movement, scale and fade, each
 * with a duration and a DOTween Ease; rotation also carries a variance and a DOTween RotateMode,
 * and scale a variance vector.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using FMODUnity;
using FMOD.Studio;
using FMOD;
using GENERIC = FMOD.GUID;
using DG.Tweening;

public enum EValueScalingMethod
{
    Invalid = 0,
    Additive = 1,
    Multiplicative = 2,
    AddedMultiplicative = 3,
}

[System.Serializable]
public struct RotationData
{
    public float RotationAmount;
    public float RotationVariance;
    public float RotationDuration;
    public Ease Ease;
    public RotateMode RotateMode;
}

/// <summary>
/// Unlike RotationData, this and the next two structs are internal, so only code in the same
/// assembly can use them.
/// </summary>
[System.Serializable]
internal struct MoveData
{
    public Vector3 MoveDifferenceAmount;
    public float MoveDuration;
    public Ease Ease;
}

[System.Serializable]
internal struct ScaleData
{
    public Vector3 TargetScale;
    public Vector3 ScaleVariance;
    public float ScaleDuration;
    public Ease Ease;
}

[System.Serializable]
internal struct FadeData
{
    public float TargetAlpha;
    public float FadeDuration;
    public Ease Ease;
}
