/*
 * Context that adds only a parent Transform to the source object.
 */
using UnityEngine;

public class BreakableContext : InitializationContext
{
    public Transform Parent;
    
    public BreakableContext(GameObject sourceObject, Transform parent) : base(sourceObject)
    {
        Parent = parent;
    }
}
