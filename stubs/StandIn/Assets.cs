// Stand-in host API: data assets as the editor makes them: fields are set first, then the asset is loaded (Awake, OnEnable).
using System;
using UnityEngine;

namespace StandIn
{
    public static class Assets
    {
        public static T Create<T>(string name, Action<T> fill = null) where T : ScriptableObject
        {
            var asset = (T)Cloner.CreateLike(typeof(T));
            asset.name = name;
            Cloner.FillSerializedDefaults(asset);
            fill?.Invoke(asset);
            Engine.AwakenAsset(asset);
            return asset;
        }
    }
}
