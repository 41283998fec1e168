/*
 * Context with placement data for a map chunk: 2D position and scale, rotation, parent, and an
 * IsSpawn flag.
 */
using UnityEngine;
public class MapChunkContext : InitializationContext
{
    public Vector2 Position;
    public Quaternion Rotation;
    public Vector2 Scale;
    public Transform Parent;
    public bool IsSpawn;

    public MapChunkContext(GameObject sourceObject, Vector2 position, Quaternion rotation, Vector2 scale, Transform parent, bool isSpawn)
        : base(sourceObject)
    {
        Position = position;
        Rotation = rotation;
        Scale = scale;
        Parent = parent;
        IsSpawn = isSpawn;
    }
}
