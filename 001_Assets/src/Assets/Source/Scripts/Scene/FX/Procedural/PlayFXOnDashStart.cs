/*
 * Plays the FX each time the required HeroMovement starts a dash, parented to the linked transform
 * and turned toward the dash direction. It subscribes in Awake and unsubscribes in OnDestroy. If
 * no linked transform is set or parenting is off, it logs and destroys itself on the first dash.
 * SoftDestroy stops the tracked VFX.
 */
using Peldedex.Logs;
using UnityEngine;

[RequireComponent(typeof(HeroMovement))]
public class PlayFXOnDashStart : PlayFXBase, IUseManualInitialization
{
    #region Class methods
    private HeroMovement _movement;
    #endregion

    #region Unity methods
    private void Awake()
    {
        _movement = GetComponent<HeroMovement>();
        _movement.OnDashStarted += PlayDashFX;
    }
    private void OnDestroy()
    {
        _movement.OnDashStarted -= PlayDashFX;
    }
    #endregion

    private void PlayDashFX()
    {
        if (_linkedScaleAndPosition == null || !_parentToLinkedTransform)
        {
            Log.PostWarning($"Parenting set to disabled on PlayOnDashStart ({gameObject.name}), destroying self!");
            Destroy(this);
            return;
        }

        // Built here because passing a parent below skips the base's linked-transform branch. Z
        // scale is multiplied by the linked x scale when the flag is set.
        Vector3 newScale = new Vector3(_spawnScale.x, _spawnScale.y, _multiplyZScaleByLinked ? _spawnScale.z * _linkedScaleAndPosition.localScale.x : _spawnScale.z);
        // LookRotation keeps z forward and turns the local up axis toward DashDirection.
        PlayFX(_spawnOffset, newScale, Quaternion.LookRotation(Vector3.forward, _movement.DashDirection), _linkedScaleAndPosition);
    }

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
