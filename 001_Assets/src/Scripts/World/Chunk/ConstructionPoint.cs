/*
 * Serializable pairing of a construction category with the transform where ChunkController spawns
 * it.
 */
using System;
using UnityEngine;

[Serializable]
public class ConstructionPoint
{
    public EConstructionCategory Category;
    public Transform ConstructionPosition;
}
