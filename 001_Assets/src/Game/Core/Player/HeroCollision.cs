using UnityEngine;

/// <summary>
/// Marks the hero's trigger collider, so areas such as teleporters recognise the hero
/// </summary>
public class HeroCollision : MonoBehaviour
{
}
