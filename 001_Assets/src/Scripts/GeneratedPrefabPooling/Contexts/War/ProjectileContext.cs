/*
 * Context family for pooled objects that deal damage. DamageContext adds placement, parent and
 * stat data to the base context, and each subclass adds the extra inputs one kind of object reads.
 * Every constructor here passes through DamageContext, so DynamicStats is non-null once
 * construction finishes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class DamageContext : InitializationContext
{
    public Vector2 Position;
    public Quaternion Rotation;
    public Transform Parent;
	
    public InitialStats LinkedStats;
    public StatModifications<EWeaponStatType> DynamicStats;

    public DamageContext(GameObject sourceObject, Vector2 position, Quaternion rotation, Transform parent, InitialStats linkedStats, StatModifications<EWeaponStatType> dynamicStats = null) 
        : base(sourceObject)
    {
        Position = position;
        Rotation = rotation;
        Parent = parent;
        LinkedStats = linkedStats;

        // A null dynamicStats becomes an empty modification set built on a new dictionary, so each
        // such context gets its own instance and readers need no null check.
        if (dynamicStats == null)
        {
            DynamicStats = new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>());
        }
        else
        {
            DynamicStats = dynamicStats;
        }
    }
}

/// <summary>
/// Adds a target Transform to the damage data.
/// </summary>
public class ChainExplosionContext : DamageContext
{
    public Transform Target;

    public ChainExplosionContext(GameObject sourceObject, Vector2 position, Quaternion rotation, Transform parent, InitialStats linkedStats, StatModifications<EWeaponStatType> dynamicStats, Transform target)
        : base(sourceObject, position, rotation, parent, linkedStats, dynamicStats)
    {
        Target = target;
    }
}

/// <summary>
/// Adds a BeatSecondVariable preview time; GrandioseDashDamageContext builds on it.
/// </summary>
public class DeathScytheDamageContext : DamageContext
{
	public BeatSecondVariable PreviewTime;

	public DeathScytheDamageContext(GameObject sourceObject, Vector2 position, Quaternion rotation, Transform parent, InitialStats linkedStats, StatModifications<EWeaponStatType> dynamicStats, BeatSecondVariable previewTime) : base(sourceObject, position, rotation, parent,linkedStats, dynamicStats)
	{
		PreviewTime = previewTime;
	}
}

/// <summary>
/// Inherits the preview time and adds a dash distance.
/// </summary>
public class GrandioseDashDamageContext : DeathScytheDamageContext
{
    public float DashDistance;
    
	public GrandioseDashDamageContext(GameObject sourceObject, Vector2 position, Quaternion rotation, Transform parent, InitialStats linkedStats, StatModifications<EWeaponStatType> dynamicStats, BeatSecondVariable previewTime, float dashDistance) : base(sourceObject, position, rotation, parent,linkedStats, dynamicStats, previewTime)
	{
        DashDistance = dashDistance;
	}
}

/// <summary>
/// Carries an OnDrop callback taking a Vector2; FlatPressProjectileContext declares its own
/// separate OnDrop field rather than inheriting this one.
/// </summary>
public class FlatPressDamageContext : DamageContext
{
    public UnityAction<Vector2> OnDrop;

    public FlatPressDamageContext(GameObject sourceObject, Vector2 position, Quaternion rotation, Transform parent, InitialStats linkedStats, StatModifications<EWeaponStatType> dynamicStats, UnityAction<Vector2> onDrop) : base(sourceObject, position, rotation, parent,linkedStats, dynamicStats)
    {
        OnDrop = onDrop;
    }
}

/// <summary>
/// Adds both a target Transform and a separate target position; DumpsterProjectileContext and
/// FlatPressProjectileContext extend it.
/// </summary>
public class ProjectileContext : DamageContext
{
	public Transform Target;
	public Vector2 TargetPosition;

	public ProjectileContext(GameObject sourceObject, Vector2 position, Quaternion rotation, Transform parent, InitialStats linkedStats, StatModifications<EWeaponStatType> dynamicStats, Transform target, Vector2 targetPosition) : base(sourceObject, position, rotation, parent,linkedStats, dynamicStats)
	{
		Target = target;
		TargetPosition = targetPosition;
	}
}

/// <summary>
/// Adds two durations and an OnDrop callback on top of the projectile targeting data; it does not
/// derive from FlatPressDamageContext.
/// </summary>
public class FlatPressProjectileContext : ProjectileContext
{
    public float WindupDuration;
    public float LockOnDuration;
    public UnityAction<Vector2> OnDrop;
    
    public FlatPressProjectileContext(GameObject sourceObject, Vector2 position, Quaternion rotation, Transform parent, InitialStats linkedStats, StatModifications<EWeaponStatType> dynamicStats, Transform target, Vector2 targetPosition, float windupDuration, float lockOnDuration, UnityAction<Vector2> onDrop)
        : base(sourceObject, position, rotation, parent, linkedStats, dynamicStats, target, targetPosition)
    {
        WindupDuration = windupDuration;
        LockOnDuration = lockOnDuration;
        OnDrop = onDrop;
    }
}
