/*
 * Context holding a parent Transform, a MerchantItem, a selection callback taking a MerchantItem
 * and a parameterless deselection callback.
 */
using System;
using UnityEngine;

public class MerchantButtonContext : InitializationContext
{
    public Transform Parent;
    public MerchantItem MerchantItem;
    public Action<MerchantItem> SelectedCallback;
    public Action DeselectedCallback;

    public MerchantButtonContext(GameObject sourceObject, Transform parent, MerchantItem item, Action<MerchantItem> selectCallback, Action deselectCallback) : base(sourceObject)
    {
        Parent = parent;
        MerchantItem = item;
        SelectedCallback = selectCallback;
        DeselectedCallback = deselectCallback;
    }
}
