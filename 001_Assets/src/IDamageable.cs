/// <summary>
/// Kinds of damageable target, and the contract to take damage from DamageData and return a float.
/// </summary>
public enum DamageableType
{
    none = 0,
    hero = 1,
    enemy = 2
}

public interface IDamageable
{
    DamageableType Type { get; }

    float TakeDamage(DamageData damage);
}
