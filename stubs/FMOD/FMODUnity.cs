// Stand-in for FMOD for Unity (FMODUnity): RuntimeManager, EventReference, StudioListener, ParamRef, RuntimeUtils; no sound, state kept by StandIn.FmodEngine.
using System;
using FMOD;
using FMOD.Studio;
using StandIn;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace FMODUnity
{
    [Serializable]
    public struct EventReference
    {
        public GUID Guid;
        public string Path;
        public bool IsNull => Guid.IsNull && string.IsNullOrEmpty(Path);
        public override string ToString() => string.IsNullOrEmpty(Path) ? Guid.ToString() : Path;
    }

    /// <summary>Marks a string field that names an FMOD parameter.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ParamRefAttribute : PropertyAttribute { }

    /// <summary>The component that places the listener; nothing is heard.</summary>
    public class StudioListener : MonoBehaviour { }

    public static class RuntimeUtils
    {
        public static VECTOR ToFMODVector(this Vector3 v) => new VECTOR { x = v.x, y = v.y, z = v.z };
        public static ATTRIBUTES_3D To3DAttributes(this Vector3 position) => new ATTRIBUTES_3D
        {
            position = position.ToFMODVector(), forward = new VECTOR { z = 1 }, up = new VECTOR { y = 1 }
        };
    }

    public static class RuntimeManager
    {
        public static FMOD.Studio.System StudioSystem => default;
        /// <summary>Banks load at once, so none is ever pending.</summary>
        public static bool HaveAllBanksLoaded => true;
        public static bool AnySampleDataLoading() => false;
        public static void LoadBank(AssetReference assetReference, bool loadSamples = false, Action completionCallback = null)
            => FmodEngine.LoadBank(assetReference, completionCallback);
        public static void UnloadBank(AssetReference assetReference) => FmodEngine.UnloadBank(assetReference);
        public static EventInstance CreateInstance(EventReference eventReference) => FmodEngine.Create(eventReference);
        public static void PlayOneShot(EventReference eventReference, Vector3 position = new Vector3()) => FmodEngine.CountOneShot(eventReference);
        public static void PlayOneShotAttached(EventReference eventReference, GameObject gameObject) => FmodEngine.CountOneShot(eventReference);
    }
}
