/*
 * A passive that deals damage at the hero's position on a timer. Activation reads the buffed
 * HitInterval stat and starts a countdown at one full interval. Each frame, Update counts down;
 * when the counter drops below zero it acquires a pooled damage object at the hero, detonates its
 * AOE and reloads the counter. It reports how much of the interval has passed. Deactivation sets
 * both timer values to -1, which stops Update. A rarity change reads the interval again while the
 * timer is running.
 */
using FMODUnity;
using Peldedex.UnityTools;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Class for a passive that deals damage on a timer
/// </summary>
public class ScramPassive : PlayerPassive
{
    [SerializeField]
    private PoolableObjectReference _damageReference;

    private float _timeToNextApplication = 0;
    /// <summary>
    /// Holds the current HitInterval. GetSeconds gives the length used for the countdown.
    /// </summary>
    private BeatSecondVariable _activationInterval = new BeatSecondVariable(0, true);

    private void Update()
    {
        // Both values must be positive. After deactivation both are -1, so Update does nothing.
        if (_activationInterval > 0 && _timeToNextApplication > 0)
        {
            _timeToNextApplication -= Time.deltaTime;
            // Adding one interval keeps any overshoot. With an interval of 2 s and a counter at
            // -0.1, the next shot comes after 1.9 s.
            if (_timeToNextApplication < 0)
            {
                OnUse?.Invoke(null, Hero.Instance.transform.position, Quaternion.identity);

                AquireDamage(Hero.Instance.transform.position);

                _timeToNextApplication += _activationInterval.GetSeconds();
            }

            if (_activationInterval != 0)
            {
                var total = _activationInterval.GetSeconds();
                // Fraction of the interval elapsed. With 2 s total and 0.5 s left it reports 0.75.
                OnActivityChanged?.Invoke((total - _timeToNextApplication) / total);
            }
        }
    }

    private void OnDestroy()
    {
        OnRarityChanged -= RarityChanged;
    }

    public override void ActivatePassive()
    {
        // Activity starts at 0 because the first shot comes only after a full interval.
        OnActivityChanged?.Invoke(0);

        OnRarityChanged += RarityChanged;

        _activationInterval = new BeatSecondVariable(_stats.GetBuffedStat(EWeaponStatType.HitInterval).GetAmount(), true);
        // The first shot fires after one full interval, not on activation.
        _timeToNextApplication = _activationInterval.GetSeconds();
        IsActive = true;
    }

    public override void DeactivatePassive()
    {
        IsActive = false;
        _timeToNextApplication = -1f;
        _activationInterval = new BeatSecondVariable(-1, true);

        OnRarityChanged -= RarityChanged;
    }

    private void RarityChanged(ERarity oldRarity, ERarity newRarity)
    {
        // Only a running timer takes the new interval, and the current countdown is left as is, so
        // the change shows from the next reload.
        if (_activationInterval > 0)
        {
            _activationInterval = new BeatSecondVariable(_stats.GetBuffedStat(EWeaponStatType.HitInterval).GetAmount(), true);
        }
    }

    #region Spawning

    public virtual void AquireDamage(Vector2 position)
    {
        PooledObjects.Instance.AcquireObject(_damageReference,
            new DamageContext(this.gameObject, position, Quaternion.identity, null, _stats, null), Shoot);
    }

    private void Shoot(ManuallyInitialized manuallyInitialized)
    {
        // An acquired object without an AOE component is not detonated.
        if (manuallyInitialized.TryGetComponent(out AOE aoe))
        {
            aoe.Explose();
        }
    }
    #endregion
}
