using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

// Links an addressable prefab to the amount of instances its pool pregenerates. Used by PooledObjects
// as the key of the pool that holds the instances of the referenced prefab.
[CreateAssetMenu(menuName = "Scriptable Objects/Pooling/Poolable Object Reference")]
public class PoolableObjectReference : ScriptableObject
{
    [SerializeField, Header("Pooling")]
    protected AssetReferenceGameObject _assetReference;

    [SerializeField, Min(0)]
    protected int _poolSize = 10;

    public AssetReferenceGameObject GetAssetReference() => _assetReference;

    public int GetPoolSize() => _poolSize;

    /// <summary>Two references share a pool when they point at the same addressable prefab,
    /// even when they are different copies of the asset (e.g. loaded through separate addressable groups).</summary>
    public class PoolableReferenceComparer : IEqualityComparer<PoolableObjectReference>
    {
        public bool Equals(PoolableObjectReference left, PoolableObjectReference right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (left is null || right is null)
            {
                return false;
            }

            string leftKey = GetKey(left);
            return leftKey.Length > 0 && leftKey == GetKey(right);
        }

        public int GetHashCode(PoolableObjectReference reference)
        {
            return GetKey(reference).GetHashCode();
        }

        private static string GetKey(PoolableObjectReference reference)
        {
            return reference._assetReference != null ? reference._assetReference.AssetGUID : string.Empty;
        }
    }
}
