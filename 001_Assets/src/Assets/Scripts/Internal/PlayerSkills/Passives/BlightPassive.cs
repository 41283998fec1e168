/*
 * On each enemy kill, rolls the ActivationChance stat as a percentage. On success, it acquires a
 * pooled status-spread area at the enemy's position and detonates it from the acquire callback.
 */
using Sirenix.Serialization;
using Peldedex.Achievements;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;

public class BlightPassive : PlayerPassive
{
    [SerializeField]
    private EStatusType _relatedStatus;
    [SerializeField]
    private float _statusMatchMultiplier = 3f;
    [SerializeField]
    private PoolableObjectReference _pooledSpreadArea = null;

    private const float PERCENT_100 = 100f;

    /// <summary>
    /// Always 1, since this passive is either on or off.
    /// </summary>
    public override int GetProgress()
    {
        return 1;
    }

    public override void ActivatePassive()
    {
        OnActivityChanged?.Invoke(1.0f);
        IsActive = true;
        if (EnemySpawner.Instance != null)
        {
            EnemySpawner.Instance.OnEnemyKilled += OnEnemyDeath;
        }
    }

    public override void DeactivatePassive()
    {
        IsActive = false; 
        if (EnemySpawner.Instance != null)
        {
            EnemySpawner.Instance.OnEnemyKilled -= OnEnemyDeath;
        }
    }

    public virtual void AquireDamage(Vector2 position)
    {
        // Passes this passive's stats in the damage context. Shoot runs with the acquired object.
        PooledObjects.Instance.AcquireObject(_pooledSpreadArea, new DamageContext(gameObject, position, Quaternion.identity, null, _stats, null), Shoot);
    }

    /// <summary>
    /// Triggers the explosion of the acquired status spread area.
    /// </summary>
    /// <param name="manuallyInitialized">The spread area game object.</param>
    private void Shoot(ManuallyInitialized manuallyInitialized)
    {
        // Objects without a StatusSpreadArea component are acquired but not detonated.
        if (manuallyInitialized.TryGetComponent<StatusSpreadArea>(out StatusSpreadArea statusSpread))
        {
            statusSpread.Explose();
        }
    }

    private void OnEnemyDeath(Enemy enemy)
    {
        if (enemy == null)
            return;

        float activationChance = _stats.GetBuffedStat(EWeaponStatType.ActivationChance).GetAmount();
        if (enemy.Health.AffectedByStatus(_relatedStatus))
        {
            // Enemies already carrying _relatedStatus get a higher chance. With the default
            // multiplier of 3, a chance of 10 becomes 30.
            activationChance *= _statusMatchMultiplier;
        }

        // The float Random.Range can return 100, so any chance of 100 or more always triggers.
        if (Random.Range(0f, PERCENT_100) <= activationChance)
        {
            OnUse?.Invoke(null, Hero.Instance.transform.position, Quaternion.identity);

            // Stat tracking
            if (_passiveType == EPlayerPassiveType.Jagdzeit)
                StatisticsHelper.AddInt("TriggerJagdzeit", 1, true);
            AquireDamage(enemy.transform.position);
        }
    }
}
