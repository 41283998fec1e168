/*
 * Heals a linked War by a fraction of its max health when the projectile reaches its target, and
 * lets the projectile be shot down through its own Health. Initialize resets that Health,
 * subscribes to its death and takes the War from a DumpsterProjectileContext; SoftDestroy
 * unsubscribes and clears the War.
 */
using UnityEngine;

public class DumpsterProjectile : Projectile
{
    [SpaceAttribute]
    [Header("Dumpster ")]
    [SerializeField] private Health _linkedHealth;
    /// <summary>
    /// Fraction of max health: 0.01 against a MaxHealth of 500 heals 5.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float _percentageHeal = 0.01f;

    private War _linkedWar;
    
    protected override void Awake()
    {
        base.Awake();
        OnTargetReached += TargetReached;
    }

    private void OnDestroy()
    {
        OnTargetReached -= TargetReached;
        if (_linkedHealth != null)
        {
            _linkedHealth.OnDeath -= DestroyedProjectile;
        }
    }

    protected void TargetReached()
    {
        if (_linkedWar != null)
        {
            _linkedWar.Health.DoHeal(_linkedWar.Health.MaxHealth * _percentageHeal);
        }

    }

    public override void Initialize(InitializationContext context)
    {
        base.Initialize(context);

        if (_linkedHealth != null)
        {
            _linkedHealth.Initialize(false);
            _linkedHealth.OnDeath += DestroyedProjectile;
        }

        // Any other context type leaves _linkedWar null, so reaching the target heals nothing.
        DumpsterProjectileContext damageContext = context as DumpsterProjectileContext;
        if (damageContext != null)
        {
            _linkedWar = damageContext.LinkedWar;
        }
    }

    private void DestroyedProjectile(GameObject origin)
    {
        _manuallyInitialized.SoftDestroy(origin);
    }

    public override void SoftDestroy()
    {
        if (_linkedHealth != null)
        {
            _linkedHealth.OnDeath -= DestroyedProjectile;
        }
        _linkedWar = null;
        base.SoftDestroy();
    }
}
