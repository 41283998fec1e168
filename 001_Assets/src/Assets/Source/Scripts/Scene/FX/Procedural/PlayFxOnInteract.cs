/*
 * Plays the inherited effect each time the sibling InteractableConstruction raises OnInteract, and
 * stops it on SoftDestroy. The handler is attached only in PrepareForUsage, so nothing plays
 * before that call.
 */
using UnityEngine;

[RequireComponent(typeof(InteractableConstruction))]
public class PlayFxOnInteract : PlayFXBase, IUseManualInitialization
{
    #region Class methods
    private InteractableConstruction _interactableConstruction;
    #endregion

    #region private void PlayFX(Vector2Int Position)
    /// <summary>
    /// Matches the OnInteract handler signature; the position is ignored.
    /// </summary>
    private void PlayFX(Vector2Int Position)
    {
        PlayFX();
    }
    #endregion
    #region Unity methods
    private void OnDestroy()
    {
        // The field is still null if PrepareForUsage never ran.
        if (_interactableConstruction != null)
        {
            _interactableConstruction.OnInteract -= PlayFX;
        }
    }
    #endregion

    #region Interface methods
    public void EarlyInitialize(InitializationContext context)
    {
    }

    public void Initialize(InitializationContext context)
    {
    }

    public void LateInitialize(InitializationContext context)
    {
    }

    public void PrepareForUsage()
    {
        _interactableConstruction = GetComponent<InteractableConstruction>();
        _interactableConstruction.OnInteract += PlayFX;
    }

    public void SoftDestroy()
    {
        StopVFX();
    }

    public virtual int GetPriority()
    {
        return -1;
    }
    #endregion
}
