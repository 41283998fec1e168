/*
 * Plays a looping FX on spawn and stops it on the first interaction with the required
 * InteractableConstruction. A non-looping VFX is soft-destroyed, and the component then destroys
 * itself.
 */
using Peldedex.Logs;
using UnityEngine;

[RequireComponent(typeof(InteractableConstruction))]
public class PlayFXOnSpawnInteractable : PlayFXOnSpawn
{
    #region Class methods
    private InteractableConstruction _interactableConstruction;
    #endregion

    #region Unity methods
    protected virtual void OnDestroy()
    {
        if (_interactableConstruction != null)
        {
            _interactableConstruction.OnInteract -= OnInteract;
        }
    }
    #endregion

    protected override void VFXSpawned(ManuallyInitialized manuallyInitialized)
    {
        if (manuallyInitialized.TryGetComponent(out _spawnedVFX) && !_spawnedVFX.Loops)
        {
            Log.PostWarning($"No looping VFX ({_spawnedVFX.name}) set on {nameof(PlayFXOnSpawnInteractable)} ({gameObject.name}), instantly destroying self!");
            _spawnedVFX.SoftDestroy();
            Destroy(this);
        }
    }

    #region Interface methods

    public override void LateInitialize(InitializationContext context)
    {
        // Depends on PrepareForUsage having run first to fetch _interactableConstruction; an
        // object that has already been interacted with spawns no effect.
        if (!_interactableConstruction.HasInteracted)
        {
            PlayFX();
        }
    }

    public override void PrepareForUsage()
    {
        base.PrepareForUsage();
        _interactableConstruction = GetComponent<InteractableConstruction>();
        _interactableConstruction.OnInteract += OnInteract;
    }
    #endregion

    /// <summary>
    /// Any interaction stops the loop; later interactions find nothing to stop.
    /// </summary>
    private void OnInteract(Vector2Int Position)
    {
        StopVFX();
    }
}
