/*
 * Deactivates every listed object while the owner waits in the pool, both when it is prepared for
 * pooling and when it is soft-destroyed, and reactivates them in EarlyInitialize. It runs at
 * priority 1 in the ManuallyInitialized order.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Disables an object while waiting in the pool. On initialization collection, enables it back.
/// </summary>
public class DisableWhenWaitingInPool : MonoBehaviour, IUseManualInitialization
{
    /// <summary>
    /// The listed objects are toggled, not this GameObject, unless it is added to the list.
    /// </summary>
    [SerializeField]
    private List<GameObject> _objectsToToggle = new ();

    public void EarlyInitialize(InitializationContext context)
    {
        foreach (var o in _objectsToToggle)
        {
            o.SetActive(true);
        }
    }

    public void Initialize(InitializationContext context)
    {
    }

    public void LateInitialize(InitializationContext context)
    {
    }

    public void PrepareForUsage()
    {
        foreach (var o in _objectsToToggle)
        {
            o.SetActive(false);
        }
    }

    public void SoftDestroy()
    {
        foreach (var o in _objectsToToggle)
        {
            o.SetActive(false);
        }
    }

    public virtual int GetPriority() => 1;
}
