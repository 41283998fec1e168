/*
 * Plays the FX at the position given by the required Damage component's OnPreHit event. It
 * subscribes in PrepareForUsage, unsubscribes in OnDestroy, and stops the VFX on SoftDestroy.
 */
using UnityEngine;

[RequireComponent(typeof(Damage))]
public class PlayFXOnHit : PlayFXBase, IUseManualInitialization
{
    #region Class methods
    private Damage _damage;
    #endregion

    #region Unity methods
    private void OnDestroy()
    {
        _damage.OnPreHit -= PlayFX;
    }

    #endregion
    /// <summary>
    /// Passes no parent, so an assigned linked transform replaces the hit position in the base.
    /// </summary>
    private void PlayFX(Vector2 position)
    {
        PlayFX(position, _spawnScale, Quaternion.identity);
    }

    #region Interface methods
    public void EarlyInitialize(InitializationContext context) { }

    public void Initialize(InitializationContext context) { }

    public void LateInitialize(InitializationContext context) { }

    public void PrepareForUsage()
    {
        _damage = GetComponent<Damage>();
        _damage.OnPreHit += PlayFX;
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
