/*
 * Fires projectiles when the hero collects certain drops. A collected drop of a listed type rolls
 * the ActivationChance percentage. On success, OnUse is raised at the hero's position and
 * ProjectileCount pooled projectiles are launched. Each projectile targets the current boss during
 * a boss fight, otherwise a random spawned enemy.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;

public class GlitzkriegPassive : PlayerPassive
{
    /// <summary>
    /// Drop types that can trigger the passive; all other types are ignored.
    /// </summary>
    [SerializeField] private List<EDropType> _relatedDrop = new List<EDropType>();
    [SerializeField] private PoolableObjectReference _pooledProjectiles;

    private const float PERCENT_100 = 100.0f;

    public override int GetProgress()
    {
        return 1;
    }

    public override void ActivatePassive()
    {
        OnActivityChanged?.Invoke(1);
        IsActive = true;
        if (DropSpawner.Instance != null)
        {
            DropSpawner.Instance.OnDropCollected += OnDropCollected;
        }
    }

    public override void DeactivatePassive()
    {
        IsActive = false;
        if (DropSpawner.Instance != null)
        {
            DropSpawner.Instance.OnDropCollected -= OnDropCollected;
        }
    }

    protected Transform GetTarget()
    {
        // During a boss fight every projectile targets the boss; with no enemies spawned the
        // target is null.
        if (BossSpawner.Instance.IsInFight)
        {
            return BossSpawner.Instance.CurrentBoss;
        }

        if (EnemySpawner.Instance.SpawnedEnemies.Count == 0)
        {
            return null;
        }
        // The integer Range excludes its upper bound, so the index stays within the list.
        int rand = Random.Range(0, EnemySpawner.Instance.SpawnedEnemies.Count);
        return EnemySpawner.Instance.SpawnedEnemies[rand];
    }

    public virtual void AquireDamage()
    {
        // Buffed and dynamic counts are summed, then floored: 2.6 + 1 = 3.6 gives 3 projectiles,
        // and zero or less gives none.
        int projectileCount = Mathf.FloorToInt((_stats.GetBuffedStat(EWeaponStatType.ProjectileCount) + _dynamicStatBuffs.GetStat(EWeaponStatType.ProjectileCount)).GetAmount());

        for (int i = 0; i < projectileCount; i++)
        {
            // Aim point lies within one unit of the passive's position.
            Vector2 targetPosition = (Vector2)transform.position + Random.insideUnitCircle;

            PooledObjects.Instance.AcquireObject(
                _pooledProjectiles,
                new ProjectileContext(gameObject, transform.position, Quaternion.identity, null, _stats, _dynamicStatBuffs, GetTarget(), targetPosition),
                Shoot);
        }
    }

    private void Shoot(ManuallyInitialized manuallyInitialized)
    {
        if (manuallyInitialized.TryGetComponent<Projectile>(out var projectile))
        {
            projectile.Launch();
        }
    }

    private void OnDropCollected(EDropType dropType)
    {
        if (_relatedDrop == null || !_relatedDrop.Contains(dropType))
        {
            return;
        }

        float chance = _stats.GetBuffedStat(EWeaponStatType.ActivationChance).GetAmount();

        if (Random.Range(0f, PERCENT_100) <= chance)
        {
            // OnUse is raised before any projectile is spawned.
            OnUse?.Invoke(null, (Vector2)Hero.Instance.transform.position, Quaternion.identity);
            AquireDamage();
        }
    }
}
