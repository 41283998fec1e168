/*
 * Context for VFX placement with 3D position, rotation and scale, and a parent that defaults to
 * null.
 */
using UnityEngine;

public class VFXContext : InitializationContext
{
    public Vector3 Position;
    public Quaternion Rotation;
    public Vector3 Scale;
    public Transform Parent;

    public VFXContext(GameObject sourceObject, Vector3 position, Quaternion rotation, Vector3 scale, Transform parent = null)
        : base(sourceObject)
    {
        Position = position;
        Rotation = rotation;
        Scale = scale;
        Parent = parent;
    }
}
