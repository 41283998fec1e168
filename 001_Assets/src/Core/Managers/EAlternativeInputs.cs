/*
 * Enums for buffered settings changes, build types and build configuration flags.
 */
using FMOD;
using FMODUnity;
using FMOD.Studio;
using Peldedex.IO;
using QFSW.QC;
using QFSW.QC.Utilities;
using Peldedex.UserSettings;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.LowLevel;
using Object = UnityEngine.Object;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using AeLa.EasyFeedback.APIs;

public enum EBufferedAction
{
    Invalid = 0,
    VSync = 1,
    Resolution = 2,
    WindowMode = 3,
}

public enum EBuildType
{
    None = 0,
    Retail = 1,
    Logs = 2,
    Debug = 3,
}

/// <summary>
/// Complete is 1 and Demo is 2, so a value of 3 holds both flags and None holds neither.
/// </summary>
[System.Flags]
public enum EBuildConfig
{
    None = 0,
    Complete = 1 << 0,
    Demo = 1 << 1,
}
