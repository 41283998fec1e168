// What the Unity editor holds for the game: prefabs, data assets, addressable entries and blank art, made in code.
using System;
using StandIn;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Host
{
    public static class Make
    {
        static Sprite _blank;
        /// <summary>Missing art is a blank placeholder.</summary>
        public static Sprite Blank => _blank ??= Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));

        /// <summary>A prefab: a GameObject that lives outside every scene and never wakes.</summary>
        public static GameObject Prefab(string name, Action<GameObject> fill, params Type[] components)
        {
            using (Engine.BuildingAssets())
            {
                var go = new GameObject(name, components);
                fill?.Invoke(go);
                return go;
            }
        }

        /// <summary>A child object under the given parent (in a prefab or in the scene being built).</summary>
        public static GameObject Child(this GameObject parent, string name, params Type[] components)
        {
            var go = new GameObject(name, components);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>A prefab registered as an addressable asset under its key.</summary>
        public static AssetReferenceGameObject Addressable(string key, GameObject prefab)
        {
            AddressableCatalog.Register(key, prefab);
            return new AssetReferenceGameObject(key);
        }

        /// <summary>Any asset registered as an addressable under its key.</summary>
        public static AssetReference AddressableAsset(string key, UnityEngine.Object asset)
        {
            AddressableCatalog.Register(key, asset);
            return new AssetReference(key);
        }

        /// <summary>A pooled prefab: registered as addressable and wrapped in its PoolableObjectReference asset.</summary>
        public static PoolableObjectReference Poolable(string key, GameObject prefab, int poolSize = 10) =>
            Assets.Create<PoolableObjectReference>(key, r => r.Set("_assetReference", Addressable(key, prefab)).Set("_poolSize", poolSize));

        public static T Asset<T>(string name, Action<T> fill = null) where T : ScriptableObject => Assets.Create(name, fill);

        /// <summary>The object's component of that type (one that RequireComponent added), or a new one, with its fields set.</summary>
        public static T Ensure<T>(this GameObject go, params (string field, object value)[] fields) where T : Component
        {
            var c = go.GetComponent<T>() ?? go.AddComponent<T>();
            foreach (var (field, value) in fields) c.Set(field, value);
            return c;
        }

        /// <summary>Adds a component and sets its serialized fields, as the inspector holds them.</summary>
        public static T Add<T>(this GameObject go, params (string field, object value)[] fields) where T : Component
        {
            var c = go.AddComponent<T>();
            foreach (var (field, value) in fields) c.Set(field, value);
            return c;
        }
    }
}
