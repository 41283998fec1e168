/*
 * Context carrying a parent Transform and a HasInteracted flag.
 */
using UnityEngine;

public class ConstructionContext : InitializationContext
{
    public Transform Parent;
    public bool HasInteracted;
    
    public ConstructionContext(GameObject sourceObject, bool hasInteracted, Transform parent) : base(sourceObject)
    {
        Parent = parent;
        HasInteracted = hasInteracted;
    }
}
