// Stand-in for Addressables (UnityEngine.AddressableAssets): keys resolve through StandIn.AddressableCatalog, which the
// host fills; loads hand out the registered asset, instantiations clone it with Object.Instantiate, releases destroy
// what they made.
using System;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        /// <summary>
        /// The catalog lookup runs during this call, whereas Addressables loads asynchronously and
        /// the handle's result arrives later.
        /// </summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) =>
            new AsyncOperationHandle<TObject>(StandIn.AddressableCatalog.Load<TObject>(key));

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false) =>
            new AsyncOperationHandle<GameObject>(StandIn.AddressableCatalog.Instantiate(key, prefab =>
                Object.Instantiate(prefab, parent ? parent : null, instantiateInWorldSpace)));

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Vector3 position, Quaternion rotation, Transform parent = null) =>
            new AsyncOperationHandle<GameObject>(StandIn.AddressableCatalog.Instantiate(key, prefab =>
                parent ? Object.Instantiate(prefab, position, rotation, parent) : Object.Instantiate(prefab, position, rotation)));

        /// <summary>Releases a loaded asset (one load of it) or an instance made by InstantiateAsync.</summary>
        public static void Release<TObject>(TObject obj) => StandIn.AddressableCatalog.Release(obj);
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => handle.Release();
        public static void Release(AsyncOperationHandle handle) => handle.Release();

        /// <summary>Destroys an instance made by InstantiateAsync; false when Addressables did not make it.</summary>
        public static bool ReleaseInstance(GameObject instance) => StandIn.AddressableCatalog.ReleaseInstance(instance);
    }

    [Serializable]
    public class AssetReference
    {
        [SerializeField] string m_AssetGUID = "";
        [NonSerialized] AsyncOperationHandle _operation;

        public AssetReference() { }
        public AssetReference(string guid) { m_AssetGUID = guid ?? ""; }

        public virtual string AssetGUID => m_AssetGUID;
        public virtual object RuntimeKey => m_AssetGUID;
        /// <summary>
        /// Any non-empty string counts as valid here, whereas Addressables also requires the key to
        /// parse as a GUID.
        /// </summary>
        public virtual bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(m_AssetGUID);
        public AsyncOperationHandle OperationHandle => _operation;
        public bool IsValid() => _operation.IsValid();

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            var handle = Addressables.LoadAssetAsync<TObject>(RuntimeKey);
            if (_operation.IsValid()) Debug.LogWarning($"AssetReference {this} was already loaded; its first load stays in OperationHandle.");
            else _operation = handle;
            return handle;
        }

        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Vector3 position, Quaternion rotation, Transform parent = null) =>
            Addressables.InstantiateAsync(RuntimeKey, position, rotation, parent);

        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false) =>
            Addressables.InstantiateAsync(RuntimeKey, parent, instantiateInWorldSpace);

        /// <summary>Releases this reference's own load (LoadAssetAsync); nothing if it holds none.</summary>
        public virtual void ReleaseAsset()
        {
            _operation.Release();
            _operation = default;
        }

        public virtual void ReleaseInstance(GameObject obj) => Addressables.ReleaseInstance(obj);

        public override string ToString() => $"[{m_AssetGUID}]";
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid) { }
        public virtual AsyncOperationHandle<TObject> LoadAssetAsync() => LoadAssetAsync<TObject>();
    }

    [Serializable]
    public class AssetReferenceGameObject : AssetReferenceT<GameObject>
    {
        public AssetReferenceGameObject(string guid) : base(guid) { }
    }
}
