/*
 * Projectile context that also carries a linked War; all other arguments pass unchanged to
 * ProjectileContext.
 */
using UnityEngine;

public class DumpsterProjectileContext : ProjectileContext
{
    public War LinkedWar;

    public DumpsterProjectileContext(GameObject sourceObject, Vector2 position, Quaternion rotation, Transform parent,
        InitialStats linkedStats, StatModifications<EWeaponStatType> dynamicStats, Transform target, Vector2 targetPosition, War linkedWar) 
        : base(sourceObject, position, rotation, parent, linkedStats, dynamicStats, target, targetPosition)
    {
        LinkedWar = linkedWar;
    }
}
