/// <summary>
/// Enums for compass directions, chunk spawnable groups and construction categories, each reserving
/// zero for Invalid.
/// </summary>
public enum ECardinalDirection
{
    Invalid = 0,
    North = 1,
    East = 2,
    South = 3,
    West = 4,
}

public enum EChunkSpawnables
{
    Invalid = 0,
    Constructions = 1,
    Altars = 2,
    Shrines = 3,
    Breakables = 4,
}

public enum EConstructionCategory
{
    Invalid = 0,
    SmallConstruction = 1,
    Altar = 2,
    Shrine = 3,
}
