/*
 * Exposes two scene actions for the boss arena: starting every tween in the serialized ITween
 * list, and deactivating each wall GameObject.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

public class BossArena : SerializedMonoBehaviour
{
    [SerializeField]
    private List<ITween> _tweens = new();

    [SerializeField]
    private List<GameObject> _walls = new();

    public void DisapearTween()
    {
        foreach(var tween in _tweens)
        {
            tween.StartTween();
        }
    }

    public void DisableWalls()
    {
        foreach(var wall in _walls)
        {
            wall.SetActive(false);
        }
    }
}
