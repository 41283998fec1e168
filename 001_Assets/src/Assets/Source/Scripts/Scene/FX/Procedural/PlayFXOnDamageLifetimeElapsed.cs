/*
 * Plays the base FX when the required Damage component reports that its lifetime has ended. The
 * subscription is made in PrepareForUsage and removed in OnDestroy. In Start the component
 * destroys itself if parenting to the linked transform is enabled. A looping VFX spawned here is
 * soft-destroyed at once.
 */
using Peldedex.Logs;
using UnityEngine;

[RequireComponent(typeof(Damage))]
public class PlayFXOnDamageLifetimeElapsed : PlayFXBase, IUseManualInitialization
{
    #region Class methods
    private Damage _linkedDamage;
    #endregion

    #region Unity methods

    private void Start()
    {
        if (_parentToLinkedTransform)
        {
            Log.PostWarning($"Parenting set to enabled on PlayOnDamageLifetimeElapsed ({gameObject.name}), destroying self!");
            Destroy(this);
        }
    }

    protected virtual void OnDestroy()
    {
        // The null check covers destruction before PrepareForUsage has subscribed.
        if (_linkedDamage != null)
        {
            _linkedDamage.OnLifetimeEnded -= PlayFX;
        }
    }
    #endregion

    protected override void VFXSpawned(ManuallyInitialized manuallyInitialized)
    {
        // Does not call the base; TryGetComponent still stores the VFX in _spawnedVFX.
        if (manuallyInitialized.TryGetComponent(out _spawnedVFX) && _spawnedVFX.Loops)
        {
            Log.PostWarning($"Looping VFX ({_spawnedVFX.name}) set on PlayOnDamageLifetimeElapsed ({gameObject.name}), instantly softdestroying VFXObject!");
            _spawnedVFX.SoftDestroy();
        }
    }

    #region Interface methods

    public virtual void EarlyInitialize(InitializationContext context)
    {
    }

    public virtual void Initialize(InitializationContext context)
    {
    }

    public virtual void LateInitialize(InitializationContext context)
    {
    }

    public virtual void PrepareForUsage()
    {
        _linkedDamage = GetComponent<Damage>();
        _linkedDamage.OnLifetimeEnded += PlayFX;
    }

    public virtual void SoftDestroy()
    {
    }

    public virtual int GetPriority()
    {
        return -1;
    }
}
#endregion
