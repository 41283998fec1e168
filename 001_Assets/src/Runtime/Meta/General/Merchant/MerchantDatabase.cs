/*
 * Scriptable asset holding the ordered list of merchant items that Merchant scans when it builds
 * its shop buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Sirenix.OdinInspector;

[CreateAssetMenu(menuName = "Scriptable Objects/Merchant/Database")]
public class MerchantDatabase : SerializedScriptableObject
{
    [SerializeField] private List<MerchantItem> _items = new();

    public List<MerchantItem> Items => _items;

}
