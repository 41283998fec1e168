// Stand-in host API for Addressables: the catalogue of addressable assets that the host fills (key -> asset), and the
// bookkeeping of loads and instances; pending operations complete on the frame after they were asked for.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class AddressableCatalog
    {
        static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();
        static readonly Dictionary<object, List<AddressableOperation>> _loads = new Dictionary<object, List<AddressableOperation>>(ReferenceEqualityComparer.Instance);
        static readonly Dictionary<GameObject, AddressableOperation> _instances = new Dictionary<GameObject, AddressableOperation>(ReferenceEqualityComparer.Instance);
        static readonly List<Action> _deferred = new List<Action>();
        internal static readonly List<AddressableOperation> Pending = new List<AddressableOperation>();
        static int _purgeAt = 64;

        static AddressableCatalog()
        {
            Loop.Update += Tick;
            Engine.ResetHooks += Clear;
        }

        /// <summary>Makes an asset (prefab, ScriptableObject, ...) addressable under a key (an address or GUID).</summary>
        public static void Register(string key, Object asset) => _assets[key] = asset;
        public static bool Contains(string key) => key != null && _assets.ContainsKey(key);
        /// <summary>References to a key, as the serializer would set them on an [SerializeField] field.</summary>
        public static AssetReference Reference(string key) => new AssetReference(key);
        public static AssetReferenceT<T> Reference<T>(string key) where T : Object => new AssetReferenceT<T>(key);

        /// <summary>Forgets the catalogue and every operation (also on Engine.Reset).</summary>
        public static void Clear()
        {
            _assets.Clear(); _loads.Clear(); _instances.Clear(); _deferred.Clear(); Pending.Clear();
        }

        static void Tick()
        {
            var deferred = _deferred.ToArray();
            _deferred.Clear();
            foreach (var op in Pending.ToArray())
                if (op.Frame < Engine.Frame) op.Complete();
            foreach (var run in deferred) Run(run);
        }

        internal static void Defer(Action run) => _deferred.Add(run);
        internal static void Run(Action run)
        {
            try { run(); } catch (Exception e) { Debug.LogException(e); }
        }

        static Object Lookup(object key)
        {
            string k = key as string ?? key?.ToString();
            if (string.IsNullOrEmpty(k) || !_assets.TryGetValue(k, out var asset) || !asset)
                throw new Exception($"InvalidKeyException: no addressable asset is registered for key '{k}'");
            return asset;
        }

        internal static AddressableOperation Load<T>(object key) => new AddressableOperation($"LoadAsset<{typeof(T).Name}>", key, false, () =>
        {
            var asset = Lookup(key);
            if (asset is T) return asset;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(typeof(T)) && go.GetComponent(typeof(T)) is T c) return c;
            throw new Exception($"The addressable asset '{key}' is a {asset.GetType().Name}, not a {typeof(T).Name}");
        });

        internal static AddressableOperation Instantiate(object key, Func<GameObject, GameObject> clone) => new AddressableOperation("InstantiatePrefab", key, true, () =>
        {
            var asset = Lookup(key);
            var prefab = asset as GameObject ?? (asset as Component)?.gameObject;
            if (prefab == null) throw new Exception($"The addressable asset '{key}' is a {asset.GetType().Name}, not a GameObject to instantiate");
            return clone(prefab);
        });

        internal static void Track(AddressableOperation op)
        {
            if (op.IsInstance && op.Result is GameObject go)
            {
                if (_instances.Count >= _purgeAt)
                {
                    foreach (var dead in _instances.Keys.Where(k => !k).ToList()) _instances.Remove(dead);
                    _purgeAt = Math.Max(64, _instances.Count * 2);
                }
                _instances[go] = op;
            }
            else if (!op.IsInstance && op.Result != null)
            {
                if (!_loads.TryGetValue(op.Result, out var list)) _loads[op.Result] = list = new List<AddressableOperation>();
                list.Add(op);
            }
        }

        internal static void Untrack(AddressableOperation op)
        {
            if (op.IsInstance && op.Result is GameObject go && _instances.TryGetValue(go, out var tracked) && tracked == op)
            {
                _instances.Remove(go);
                if (go) Object.Destroy(go);
            }
            else if (!op.IsInstance && op.Result != null && _loads.TryGetValue(op.Result, out var list))
            {
                list.Remove(op);
                if (list.Count == 0) _loads.Remove(op.Result);
            }
        }

        internal static bool ReleaseInstance(GameObject instance)
        {
            if (instance is null || !_instances.TryGetValue(instance, out var op)) return false;
            op.Release();
            return true;
        }

        internal static void Release(object obj)
        {
            if (obj is GameObject go && ReleaseInstance(go)) return;
            if (obj != null && _loads.TryGetValue(obj, out var list) && list.Count > 0) { list[list.Count - 1].Release(); return; }
            Debug.LogError($"Addressables.Release was called on {obj}, which Addressables did not load.");
        }
    }
}
