/*
 * Serializable pair of a sprite and a material, set together in the inspector.
 */
using UnityEngine;

[System.Serializable]
public struct ExpVisuals
{
    public Sprite Sprite;
    public Material Material;
}
