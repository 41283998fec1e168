/*
 * Context for an enemy: 2D position, rotation, parent Transform and a target Transform; the boss
 * and group contexts extend it.
 */
using UnityEngine;

public class EnemyContext : InitializationContext
{
    public Vector2 Position;
    public Quaternion Rotation;
    public Transform Parent;
    public Transform Target;

    public EnemyContext(GameObject sourceObject, Vector2 position, Quaternion rotation, Transform parent, Transform target)
        : base(sourceObject)
    {
        Position = position;
        Rotation = rotation;
        Parent = parent;
        Target = target;
    }
}
