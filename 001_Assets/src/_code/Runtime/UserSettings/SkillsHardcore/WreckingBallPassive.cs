/*
 * Passive that covers each hero dash with a pooled damage object and immunity. On dash start it
 * sets the hero immune. It then acquires the damage object at the hero's position, facing the dash
 * direction, and launches it if it is a projectile. On dash completion it detaches that object,
 * soft-destroys it back to its pool and clears the immunity. OnActivityChanged reports 1 during a
 * dash and 0 otherwise.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Passive para o skill Bola de Demolição
/// </summary>
public class WreckingBallPassive : PlayerPassive
{
    [SerializeField]
    private PoolableObjectReference _wreckingBallDamage;

    /// <summary>
    /// Only the most recent spawned object is tracked.
    /// </summary>
    private ManuallyInitialized _spawnedDamage;
    private HeroMovement _movement;

    private void OnDestroy()
    {
        if (_movement != null)
        {
            _movement.OnDashStarted -= OnDash;
            _movement.OnDashCompleted -= OnDashComplete;
        }
    }

    /// <summary>
    /// Always reports 0.
    /// </summary>
    public override int GetProgress()
    {
        return 0;
    }

    public override void ActivatePassive()
    {
        OnActivityChanged?.Invoke(0f);
        IsActive = true;

        if (Hero.Instance != null)
        {
            _movement = Hero.Instance.HeroMovement;
            _movement.OnDashStarted += OnDash;
            _movement.OnDashCompleted += OnDashComplete;
        }
    }

    public override void DeactivatePassive()
    {
        IsActive = false;

        if (_movement != null)
        {
            _movement.OnDashStarted -= OnDash;
            _movement.OnDashCompleted -= OnDashComplete;
            // Cleared so OnDestroy will not unsubscribe twice.
            _movement = null;
        }
    }

    public virtual void AquireDamage(Vector2 position)
    {
        // Faces the dash direction, or up when no movement is cached. Shoot is the callback that
        // receives the acquired object.
        PooledObjects.Instance.AcquireObject(_wreckingBallDamage, new DamageContext(gameObject, position, 
            Quaternion.LookRotation(Vector3.forward, _movement ? _movement.DashDirection : Vector2.up), 
            Hero.Instance.transform, _stats), Shoot);
    }

    private void Shoot(ManuallyInitialized manuallyInitialized)
    {
        if (manuallyInitialized.TryGetComponent(out Projectile projectile))
            projectile.Launch();
        _spawnedDamage = manuallyInitialized;
    }

    private void OnDash()
    {
        OnActivityChanged?.Invoke(1f);
        
        if (Hero.Instance != null)
        {
            Hero.Instance.HeroHealth.IsImmune = true;
            AquireDamage(Hero.Instance.transform.position);
            OnUse?.Invoke(Hero.Instance.transform, Vector2.zero, Quaternion.LookRotation(Vector3.forward, _movement ? _movement.DashDirection : Vector2.up));
        }
    }

    private void OnDashComplete()
    {
        if (_spawnedDamage != null)
        {
            // Unparented while keeping its world position, then soft-destroyed, which returns it
            // to its source pool.
            _spawnedDamage.transform.SetParent(null, true);
            _spawnedDamage.SoftDestroy();
            _spawnedDamage = null;
        }

        if (Hero.Instance != null)
        {
            Hero.Instance.HeroHealth.IsImmune = false;
        }

        OnActivityChanged?.Invoke(0f);
    }

    public override string GetStatsDescription(bool applyPlayerStats = true, ERarity rarity = ERarity.Common)
    {
        var description = base.GetStatsDescription(applyPlayerStats, rarity);
        description += "\n";

        // Only PlayerStatUpgrades entries add a line, using their per-rarity display text.
        foreach (var statUpgrade in _statUpgrades)
        {
            if (statUpgrade is PlayerStatUpgrades playerStatUpgrades)
            {
                var upgrades = playerStatUpgrades.GetDisplayModificationIndependently(rarity);
                if (upgrades != null) description += upgrades;
            }
        }

        return description;
    }
}
