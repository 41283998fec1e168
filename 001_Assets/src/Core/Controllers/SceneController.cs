/*
 * Enums naming the non-player characters and the steps of scene initialization.
 */
using Peldedex;
using Peldedex.UserSettings;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Rendering.Universal;
using DG.Tweening;
using UnityEngine.Audio;
using FMODUnity;
using FMOD.Studio;
using QFSW.QC;
using UnityEngine.SceneManagement;
using Unity.Cinemachine;

public enum ENPCS
{
    Invalid = 0,
    Devil = 1,
    Broker = 2,
    Merchant = 3
}

/// <summary>
/// Stored as a byte, so every value fits 0 to 255; Null is another name for Inactive at zero, and
/// the steps are numbered 1 to 6 in listed order with Complete last.
/// </summary>
public enum EInitializationStep : byte
{
    Inactive = 0,
    Null = Inactive,
    Started = 1,
    AntiSpill = 2,
    LoadingTargetScene = 3,
    ActivateDestinationScene = 4,
    UnloadLoadingScreen = 5,
    Complete = 6,
}
