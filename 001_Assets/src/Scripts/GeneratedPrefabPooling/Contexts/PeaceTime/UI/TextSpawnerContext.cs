/*
 * Contexts for spawned text: position, rotation, parent, a text string and a colour, with a
 * localized variant below.
 */
using I2.Loc;
using UnityEngine;

public class NonLocalizedTextSpawnContext : InitializationContext
{
    public Vector3 Position;
    public Quaternion Rotation;
    public Transform Parent;
    public string Text;
    public Color Colour;

    public NonLocalizedTextSpawnContext(GameObject sourceObject, Vector3 position, Quaternion rotation, Transform parent, string text, Color colour)
        : base(sourceObject)
    {
        Parent = parent;
        Position = position;
        Rotation = rotation;
        Text = text;
        Colour = colour;
    }
}

public class LocalizedTextSpawnContext : NonLocalizedTextSpawnContext
{
    public LocalizedString LocalizedString;

    public LocalizedTextSpawnContext(GameObject sourceObject, Vector3 position, Quaternion rotation, Transform parent,
        LocalizedString text, Color colour) : base(sourceObject, position, rotation, parent, text, colour)
    {
        LocalizedString = text;
    }
}
