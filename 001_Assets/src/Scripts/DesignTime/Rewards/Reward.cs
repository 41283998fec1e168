/*
 * Abstract ScriptableObject base for rewards: it holds the shared amount, icon, localized name and
 * unlock flag, and each subclass decides what Unlock writes.
 */
using Sirenix.OdinInspector;
using UnityEngine;

[System.Serializable]
public abstract class Reward : SerializedScriptableObject
{
    /// <summary>
    /// Subclasses read this differently. MerchantTierReward uses it as a tier, and MetaReward uses
    /// it as a quantity.
    /// </summary>
    [SerializeField] protected int _amountToUnlock = 1;
    [SerializeField] private Sprite _icon;
    [SerializeField] private I2.Loc.LocalizedString _name;
    [SerializeField] protected bool _isUnlock = false;

    public int AmountToUnlock { get => _amountToUnlock; }
    public Sprite Icon { get => _icon; }
    public I2.Loc.LocalizedString Name { get => _name; }
    public bool IsUnlock { get => _isUnlock; }

    public abstract void Unlock();
}
