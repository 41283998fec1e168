/*
 * Hands pool lifecycle calls to every IUseManualInitialization component on the same GameObject.
 * The listeners are sorted by ascending priority. PrepareForUsage records the owning pool and
 * SoftDestroy hands the object back to it, so the object cycles between the pool and active use.
 * The three initialize phases are separate passes: when a caller invokes them in turn, each
 * listener finishes one phase before any listener starts the next.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Level 1 portion of the manual initialization process. Any class that requires an intermediary check to prepare
/// their values before usage should inherit from an <see cref="IUseManualInitialization"/> subclass and convert this object
/// into a <see cref="ManuallyInitialized"/> instance.
/// </summary>
public class ManuallyInitialized : MonoBehaviour
{
    private readonly List<IUseManualInitialization> _manualInitializers = new();
    private ActivePool _sourcePool;

    /// <summary>
    /// When set, listeners are gathered in Awake so the initialize phases can run on objects that
    /// never pass through PrepareForUsage.
    /// </summary>
    [SerializeField]
    private bool _collectManualInitializes;
    private void Awake()
    {
        if (_collectManualInitializes)
            CollectInitializers();
    }
    
    /// <summary>
    /// GetComponents refills the list from this GameObject. Ascending priority: priorities 1 and 3
    /// compare as -2, so 1 runs first. List.Sort is unstable, so listeners with equal priority have
    /// no fixed order.
    /// </summary>
    private void CollectInitializers()
    {
        GetComponents(_manualInitializers);
        _manualInitializers.Sort((left, right) => left.GetPriority() - right.GetPriority());
    }

    public void EarlyInitialize(InitializationContext context)
    {
        foreach (var manualInitializer in _manualInitializers)
        {
            manualInitializer.EarlyInitialize(context);
        }
    }
    
    public void Initialize(InitializationContext context)
    {
        foreach (var manualInitializer in _manualInitializers)
        {
            manualInitializer.Initialize(context);
        }
    }
    
    public void LateInitialize(InitializationContext context)
    {
        foreach (var manualInitializer in _manualInitializers)
        {
            manualInitializer.LateInitialize(context);
        }
    }

    public void PrepareForUsage(ActivePool sourcePool)
    {
        _sourcePool = sourcePool;
        // Re-collecting here drops any listener that was added through LateAddListener but is not
        // a component on this object.
        CollectInitializers();
        
        foreach (var manualInitializer in _manualInitializers)
        {
            manualInitializer.PrepareForUsage();
        }
    }

    public void SoftDestroy()
    {
        foreach (var manualInitializer in _manualInitializers)
        {
            manualInitializer.SoftDestroy();
        }
        // With no recorded pool, the hooks still run but nothing is released.
        _sourcePool?.ReleaseObject(this);
    }

    /// <summary>
    /// The origin argument is ignored.
    /// </summary>
    public void SoftDestroy(GameObject lastOrigin) => SoftDestroy();

    public void LateAddListener(IUseManualInitialization listener)
    {
        _manualInitializers.Add(listener);
    }
    
    public void RemoveListener(IUseManualInitialization listener)
    {
        _manualInitializers.Remove(listener);
    }
}
