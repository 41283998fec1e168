/*
 * Context with a 2D position, the linked War and an ECardinalDirection for the object being
 * initialized.
 */
using UnityEngine;
public class DumpsterContext : InitializationContext
{
    public Vector2 Position;
    public War LinkedWar;
    public ECardinalDirection CardinalDirection;
    public DumpsterContext(GameObject sourceObject, Vector2 position, War linkedWar, ECardinalDirection cardinalDirection)
        : base(sourceObject)
    {
        Position = position;
        LinkedWar = linkedWar;
        CardinalDirection = cardinalDirection;
    }
}
