/*
 * Plays the base FX when SoftDestroy is called, not stopping it as the sibling components do.
 * Start destroys the component if parenting to the linked transform is enabled. A looping VFX is
 * soft-destroyed as soon as it spawns.
 */
using Peldedex.Logs;
using UnityEngine;

public class PlayFXOnSoftDestroy : PlayFXBase, IUseManualInitialization
{
    #region Unity methods
    private void Start()
    {
        if (_parentToLinkedTransform)
        {
            Log.PostWarning($"Parenting set to enabled on PlayOnSoftDestroy ({gameObject.name}), destroying self!");
            Destroy(this);
        }
    }
    #endregion

    protected override void VFXSpawned(ManuallyInitialized manuallyInitialized)
    {
        if (manuallyInitialized.TryGetComponent(out _spawnedVFX) && _spawnedVFX.Loops)
        {
            Log.PostWarning($"Looping VFX ({_spawnedVFX.name}) set on PlayOnSoftDestroy ({gameObject.name}), instantly softdestroying VFXObject!");
            _spawnedVFX.SoftDestroy();
        }
    }

    #region Interface methods
    public void EarlyInitialize(InitializationContext context) {}

    public void Initialize(InitializationContext context) {}

    public void LateInitialize(InitializationContext context) {}

    public void PrepareForUsage() {}

    public void SoftDestroy()
    {
        PlayFX();
    }

    public virtual int GetPriority()
    {
        return -1;
    }
    #endregion
}
