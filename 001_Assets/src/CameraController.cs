/*
 * Enum naming the scene kinds, with zero as Invalid.
 */
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Tilemaps;

public enum ESceneType
{
    Invalid = 0,
    MainMenu = 1,
    HUB = 2,
    Gamescene = 3,
    Tutorial = 4,
}
