/*
 * Groups several Breakable components under one manually initialized object. The context places
 * the group under its parent, Initialize initializes each linked breakable, and SoftDestroy
 * detaches the group and cleans each breakable up.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiBreakable : MonoBehaviour, IUseManualInitialization
{
    [SerializeField] private List<Breakable> _linkedBreakables;
    public void EarlyInitialize(InitializationContext context)
    {
        if (context is BreakableContext breakableContext)
        {
            transform.SetParent(breakableContext.Parent);
            // Copying the parent's world position places the group exactly on its parent.
            transform.position = breakableContext.Parent.position;
        }
    }

    public void Initialize(InitializationContext context)
    {
        foreach (Breakable breakable in _linkedBreakables)
        {
            breakable.Initialize();
        }
    }
    
    public void LateInitialize(InitializationContext context) { }
    public void PrepareForUsage() { }
    
    public void SoftDestroy()
    {
        transform.SetParent(null);
        
        foreach (Breakable breakable in _linkedBreakables)
        {
            breakable.Cleanup();
        }
    }
}
