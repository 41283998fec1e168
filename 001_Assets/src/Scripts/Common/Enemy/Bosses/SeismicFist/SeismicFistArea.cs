/*
 * Serializable set of inspector settings for one area: radius, full, preview and mask objects,
 * destroy effect, spawn offset and scale, and activation sound; IsValid requires all three
 * objects.
 */
using System;
using FMODUnity;
using UnityEngine;

[Serializable]
public struct SeismicFistArea
{
    public Vector2Int Radius;

    public GameObject FullArea;

    public GameObject PreviewArea;

    public GameObject Mask;

    public PoolableObjectReference OnDestroyVFX;

    public Vector2 SpawnOffset;

    public Vector3 SpawnScale;

    public bool MultiplyZScaleByLinked;

    public EventReference OnActivateSFX;

    public bool IsValid => FullArea != null && PreviewArea != null && Mask != null;
}
