/*
 * Plays the base FX in LateInitialize and stops it in SoftDestroy. All of these methods are
 * virtual so subclasses can change the trigger.
 */
using UnityEngine;

public class PlayFXOnSpawn : PlayFXBase, IUseManualInitialization
{
    #region Interface methods
    public virtual void EarlyInitialize(InitializationContext context)
    {

    }

    public virtual void Initialize(InitializationContext context)
    {

    }

    public virtual void LateInitialize(InitializationContext context)
    {
        PlayFX();
    }

    public virtual void PrepareForUsage()
    {

    }

    public virtual void SoftDestroy()
    {
        StopVFX();
    }

    public virtual int GetPriority()
    {
        return -1;
    }
    #endregion
}
