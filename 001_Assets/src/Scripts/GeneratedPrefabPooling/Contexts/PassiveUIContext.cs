/*
 * Context giving a passive UI element its PlayerPassive and parent Transform.
 */
using UnityEngine;

public class PassiveUIContext : InitializationContext
{
    public PlayerPassive Passive;
    public Transform Parent;
    
    public PassiveUIContext(GameObject sourceObject, PlayerPassive passive, Transform parent) : base(sourceObject)
    {
        Passive = passive;
        Parent = parent;
    }
}
