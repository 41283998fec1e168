/*
 * Runs two independent beat countdowns while active. The first rolls a percentage chance every few
 * beats. On success it applies the configured status to one random collider with Health inside the
 * Area radius. The second counts down a HitInterval measured in beats. When it runs out, it spawns
 * and explodes a large pooled zone, which can also destroy experience in the area. A warning sound
 * plays once as that countdown nears its end. OnActivityChanged reports the zone countdown's
 * progress from 0 to 1. Activation and deactivation add and remove the OnBeat listener and reset
 * the counters.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;

public class GhostInTheFogPassive : PlayerPassive
{
    [Header("GITF prarameters")]
    [SerializeField] private BeatSecondVariable _periodicActivationTiming = new BeatSecondVariable(1, true);
    [SerializeField] private LayerMask _targetLayer = 0;
    /// <summary>
    /// Percent chance per roll, compared with Random.Range(0, 100).
    /// </summary>
    [SerializeField, Range(0, 100)] private float _periodicInstaKillChance = 2.0f;
    /// <summary>
    /// The warning plays once when the beats left before the zone drop to this count or fewer.
    /// </summary>
    [SerializeField] private BeatSecondVariable _warningTimeAheadOfExplosion = new BeatSecondVariable(4, true);
    [SerializeField] private PoolableObjectReference _largeInstaKillZone;
    [SerializeField] private FMODUnity.EventReference _warningEvent;

    private const float PERCENT_100 = 100.0f;

    /// <summary>
    /// All countdowns below are in beats and drop by one per OnBeat; -1 after deactivation makes
    /// every OnBeat branch skip.
    /// </summary>
    private float _timeUntilSingleKill;
    private float _timeUntilKillZone;
    private float _timeUntilWarning;
    private bool _warningHasPlayed;
    private float _totalTimeUnilKillZone;

    private ContactFilter2D _contactFilter;

    private float _area;

    private DamageData _damageData;

    private void OnDestroy()
    {
        if (PaceController.Instance != null)
        {
            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        }
    }

    public override int GetProgress()
    {
        return 1;
    }

    public override void ActivatePassive()
    {
        if (PaceController.Instance != null)
        {
            // Removing first keeps a repeated activation from adding a second listener.
            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
            PaceController.Instance.BeatEvent.AddListener(OnBeat);
        }
        OnActivityChanged?.Invoke(0);

        _damageData = new DamageData
        {
            StatusTypes = (EStatusType)(int)_stats.GetBuffedStat(EWeaponStatType.StatusTypes).GetAmount()
        };
        _contactFilter = new ContactFilter2D
        {
            useTriggers = true,
            useLayerMask = true,
            layerMask = _targetLayer,
        };
        _timeUntilSingleKill = (float)_periodicActivationTiming.GetBeats();
        // Read in beats because OnBeat counts down one per beat; a zero interval leaves the zone
        // countdown at zero, so the zone branch never runs.
        _totalTimeUnilKillZone = (float)new BeatSecondVariable(_stats.GetBuffedStat(EWeaponStatType.HitInterval).GetAmount(), true).GetBeats();
        _timeUntilKillZone = _totalTimeUnilKillZone;
        _timeUntilWarning = (float)_warningTimeAheadOfExplosion.GetBeats();
        _warningHasPlayed = false;
        _area = _stats.GetBuffedStat(EWeaponStatType.Area).GetAmount();
        IsActive = true;
    }

    public override void ChangeRarity(ERarity newRarity)
    {
        base.ChangeRarity(newRarity);

        // Only the full length changes here; the running countdown keeps its value, so the new
        // interval applies from the next cycle.
        _area = _stats.GetBuffedStat(EWeaponStatType.Area).GetAmount();
        _totalTimeUnilKillZone = (float)new BeatSecondVariable(_stats.GetBuffedStat(EWeaponStatType.HitInterval).GetAmount(), true).GetBeats();
    }

    public override void DeactivatePassive()
    {
        if (PaceController.Instance != null)
        {
            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        }
        _timeUntilKillZone = -1;
        _totalTimeUnilKillZone = -1f;
        _timeUntilSingleKill = -1;
        _timeUntilWarning = -1;
        IsActive = false;
    }

    private void OnBeat()
    {
        if (_timeUntilSingleKill > 0)
        {
            // Adding the period back keeps fractional timings on average, e.g. 2.5 beats: 2.5,
            // 1.5, 0.5, -0.5, then a roll and -0.5 + 2.5 = 2.0.
            _timeUntilSingleKill--;
            if (_timeUntilSingleKill <= 0)
            {
                // Example: a chance of 2 passes when the roll lands in [0, 2].
                if (UnityEngine.Random.Range(0f, PERCENT_100) <= _periodicInstaKillChance)
                {
                    KillEnemyInRange();
                }
                _timeUntilSingleKill += (float)_periodicActivationTiming.GetBeats();
            }
        }
        if (_timeUntilKillZone > 0)
        {
            _timeUntilKillZone--;
            // Guards the division against a zero total.
            if (_totalTimeUnilKillZone != 0)
            {
                // Example: total 8, two beats in, 6 left, so progress is 1 - 6/8 = 0.25.
                OnActivityChanged?.Invoke(1f - (_timeUntilKillZone / _totalTimeUnilKillZone));
            }

            // Example: warning 4, total 8: the warning plays on the fourth beat, when 4 >= 4. A
            // warning time at or above the total plays on the first beat.
            if (_timeUntilWarning >= _timeUntilKillZone && !_warningHasPlayed)
            {
                if (!_warningEvent.IsNull)
                {
                    FMODUnity.RuntimeManager.PlayOneShotAttached(_warningEvent, gameObject);
                }
                _warningHasPlayed = true;
            }

            if (_timeUntilKillZone <= 0)
            {
                AquireDamage(transform.position);
                // HitInterval is re-read each cycle, so stat changes take effect on the next zone.
                _totalTimeUnilKillZone = (float)new BeatSecondVariable(_stats.GetBuffedStat(EWeaponStatType.HitInterval).GetAmount(), true).GetBeats();
                _timeUntilKillZone = _totalTimeUnilKillZone;
                _timeUntilWarning = (float)_warningTimeAheadOfExplosion.GetBeats();
                _warningHasPlayed = false;
            }
        }
    }

    public void KillEnemyInRange()
    {
        List<Collider2D> colliders = new List<Collider2D>();
        // Zero overlaps ends the search. Otherwise colliders are picked at random, and any without
        // Health are removed, until one is hit or none are left; at most one target per call.
        if (Physics2D.OverlapCircle(transform.position, _area, _contactFilter, colliders) == 0)
        {
            return;
        }
        bool found = false;
        Health health;
        while (!found && colliders.Count > 0)
        {
            int index = UnityEngine.Random.Range(0, colliders.Count);
            if (colliders[index].TryGetComponent(out health))
            {
                health.ApplyStatus(_damageData.StatusTypes, 0);
                found = true;
                // Counted only when a status was actually applied.
                StatisticsHelper.AddInt("TriggerRandomGhostInTheFog", 1, true);
            }
            else
            {
                colliders.RemoveAt(index);
            }
        }
    }

    public virtual void AquireDamage(Vector2 position)
    {
        PooledObjects.Instance.AcquireObject(_largeInstaKillZone, new DamageContext(gameObject, position, Quaternion.identity, null, _stats, null), Shoot);
    }

    private void Shoot(ManuallyInitialized manuallyInitialized)
    {
        if (manuallyInitialized.TryGetComponent<ExpKillArea>(out var thunderArea))
        {
            thunderArea.Explose();
            // Strict comparison: ActivationChance 0 never destroys experience, and 100 always
            // does.
            if (UnityEngine.Random.Range(0f, PERCENT_100) < _stats.GetBuffedStat(EWeaponStatType.ActivationChance).GetAmount())
            {
                thunderArea.DestroyExpInArea();
            }
        }
    }

    public override string GetStatsDescription(bool applyPlayerStats = true, ERarity rarity = ERarity.Common)
    {
        string stats = base.GetStatsDescription(applyPlayerStats, rarity);

        stats += "\n";

        string upgradeString;

        // Only PlayerStatUpgrades entries add text, after a blank line that follows the base
        // description.
        foreach (var statsUpgrade in _statUpgrades)
        {
            if (statsUpgrade is PlayerStatUpgrades playerStatUpgrade)
            {
                upgradeString = playerStatUpgrade.GetDisplayModificationIndependently(rarity);
                if (upgradeString != null)
                {
                    stats += upgradeString;
                }
            }
        }


        return stats;
    }

}
