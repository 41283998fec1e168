/*
 * Specialised enemy contexts: EnemyBossContext adds a difficulty, EnemyGroupContext adds a group
 * centre and lifetime, and EnemyMoveContext carries only targeting data.
 */
using UnityEngine;

public class EnemyBossContext : EnemyContext
{
    public int Difficulty;

    public EnemyBossContext(GameObject sourceObject, Vector2 position, Quaternion rotation, Transform parent, Transform target, int difficulty)
        : base(sourceObject, position, rotation, parent, target)
    {
        Difficulty = difficulty;
    }
}

/// <summary>
/// Derives from the base context, not EnemyContext, so it has no position, rotation or parent.
/// </summary>
public class EnemyMoveContext : InitializationContext
{
    public Transform Target;
    public Vector2 TargetPosition;

    public EnemyMoveContext(GameObject sourceObject, Vector2 targetPosition, Transform target) 
        : base(sourceObject)
    {
        Target = target;
        TargetPosition = targetPosition;
    }
}

public class EnemyGroupContext : EnemyContext
{
    public Vector2 GroupCenter;
    /// <summary>
    /// SoftDestroyAfterTime.Initialize replaces its own lifetime with this value.
    /// </summary>
    public float LifeTime;

    public EnemyGroupContext(GameObject sourceObject, Vector2 position, Quaternion rotation, Transform parent, Transform target, Vector2 groupCenter, float lifeTime)
        : base(sourceObject, position, rotation, parent, target)
    {
        GroupCenter = groupCenter;
        LifeTime = lifeTime;
    }
}
