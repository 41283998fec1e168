/*
 * Placement contexts: DropContext carries a 2D position, rotation and parent, and IntDropContext
 * adds one integer value passed in as intAmount.
 */
using UnityEngine;

public class DropContext : InitializationContext
{
    public Vector2 Position;
    public Quaternion Rotation;
    public Transform Parent;

    public DropContext(GameObject sourceObject, Vector2 position, Quaternion rotation, Transform parent) : base(sourceObject)
    {
        Position = position;
        Rotation = rotation;
        Parent = parent;
    }
}

public class IntDropContext : DropContext
{
    public int IntValue;

    public IntDropContext(GameObject sourceObject, Vector2 position, Quaternion rotation, Transform parent, int intAmount) : base(sourceObject, position, rotation, parent)
    {
        IntValue = intAmount;
    }
}
