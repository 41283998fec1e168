/*
 * A passive that spawns damage zones along the hero's path while the hero moves. Each movement
 * report from HeroMovement checks the last spawned zone. When that zone is missing, inactive, or
 * farther from this passive than a threshold, a new pooled zone is acquired at position + move and
 * detonated. Shoot records that zone as the new reference. The threshold is set at activation from
 * a serialized extra distance plus twice the buffed Area stat. Deactivation and destruction
 * unsubscribe from movement.
 */
using Peldedex.UnityTools;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Class for a passive that spawns damage zones while moving
/// </summary>
public class PheromonesPassive : PlayerPassive
{
    [Header("Pheromones prarameters")]
    [SerializeField]
    private PoolableObjectReference _damageReference;

    /// <summary>
    /// Base spacing added to the Area-based part. With a value of 1 and Area 1.5, zones are spaced
    /// at 1 + 1.5 × 2 = 4 units.
    /// </summary>
    [SerializeField]
    private float _additionalTravelDistance = 1;

    private HeroMovement _movement = null;
    /// <summary>
    /// Stays at its default of 1 when activation finds no stats.
    /// </summary>
    private float _distanceToTravel = 1;
    /// <summary>
    /// Cleared on deactivation, so the first move after reactivating spawns a zone at once.
    /// </summary>
    private ManuallyInitialized _lastSpawnedZone = null;

    #region Movement
    private void OnMove(Vector2 position, Vector2 move)
    {
        // Distance is measured from this passive's transform, not from the reported position. A
        // deactivated zone counts as gone, so a new one spawns even if the hero has barely moved.
        if (_lastSpawnedZone == null || !_lastSpawnedZone.gameObject.activeInHierarchy || Vector2.Distance(_lastSpawnedZone.transform.position, transform.position) > _distanceToTravel)
        {
            OnUse?.Invoke(null, position + move, Quaternion.identity);
            AquireDamage(position + move);
        }
    }

    private void OnDestroy()
    {
        if (_movement != null)
        {
            _movement.OnMove -= OnMove;
            _movement = null;
        }
    }

    #endregion

    #region Activation

    public override void ActivatePassive()
    {
        OnActivityChanged?.Invoke(1);
        if (Hero.Instance && Hero.Instance.HeroMovement != null)
        {
            _movement = Hero.Instance.HeroMovement;
            _movement.OnMove += OnMove;
        }
        if (_stats != null)
        {
            // Example: extra distance 1 and buffed Area 2 give 1 + 2 × 2 = 5 units between zones.
            _distanceToTravel = _additionalTravelDistance + (_stats.GetBuffedStat(EWeaponStatType.Area).GetAmount()*2);
        }
        IsActive = true;
    }

    public override void DeactivatePassive()
    {
        IsActive = false;
        if (_movement != null)
        {
            _movement.OnMove -= OnMove;
            _movement = null;
        }
        _lastSpawnedZone = null;
    }

    #endregion

    public override int GetProgress()
    {
        return 1;
    }

    #region Spawning

    public virtual void AquireDamage(Vector2 position)
    {
        PooledObjects.Instance.AcquireObject(_damageReference,
            new DamageContext(this.gameObject, position, Quaternion.identity, null, _stats, null), Shoot);
    }

    private void Shoot(ManuallyInitialized manuallyInitialized)
    {
        if (manuallyInitialized.TryGetComponent(out AOE aoe))
        {
            aoe.Explose();
        }
        // Recorded whether or not the object had an AOE, so spacing is measured from it either
        // way.
        _lastSpawnedZone = manuallyInitialized;
    }
    #endregion
}
