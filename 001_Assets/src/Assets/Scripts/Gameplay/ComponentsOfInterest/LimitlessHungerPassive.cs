/*
 * A passive that deals damage each time the hero picks up health. While active it subscribes to
 * the pickup event of the hero's HeroHealth. On each pickup it acquires a pooled damage object at
 * this passive's position, carrying this passive's stats, and detonates its AOE. The subscribed
 * HeroHealth is stored so that deactivation and destruction unsubscribe from that same instance.
 * The description is the base text followed by the display strings of the PlayerStatUpgrades
 * entries.
 */
using Peldedex.UnityTools;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Class for a passive that deals damage when health is picked up
/// </summary>
public class LimitlessHungerPassive : PlayerPassive
{
    [Header("Limitless hunger")]
    [SerializeField]
    private PoolableObjectReference _damageObject;

    /// <summary>
    /// Remembered so that unsubscribing targets the instance that was subscribed to. It stays null
    /// when activation found no hero.
    /// </summary>
    private HeroHealth _linkedHealth = null;
   

    public override int GetProgress()
    {
        return 1;
    }

    private void OnDestroy()
    {
        if(_linkedHealth != null)
        {
            _linkedHealth.OnHealthPickedUp -= OnHealthPickedUp;
        }
    }

    public override void ActivatePassive()
    {
        // Reports full activity as soon as the passive turns on.
        OnActivityChanged?.Invoke(1);
        IsActive = true;
        if (Hero.Instance != null)
        {
            _linkedHealth = Hero.Instance.HeroHealth;
            _linkedHealth.OnHealthPickedUp += OnHealthPickedUp;
        }
    }

    public override void DeactivatePassive()
    {
        IsActive = false;
        if (_linkedHealth != null)
        {
            _linkedHealth.OnHealthPickedUp -= OnHealthPickedUp;
        }
    }

    private void OnHealthPickedUp(float amount)
    {
        // The picked-up amount is ignored: every pickup spawns exactly one damage object. Shoot
        // runs as the callback once the pool hands the object over.
        PooledObjects.Instance.AcquireObject(_damageObject,
            new DamageContext(this.gameObject, transform.position, Quaternion.identity, null, _stats, null), Shoot);
    }

    private void Shoot(ManuallyInitialized manuallyInitialized)
    {
        // An acquired object without an AOE component is not detonated.
        if(manuallyInitialized.TryGetComponent(out AOE aoe))
        {
            aoe.Explose();
        }
    }

    #region GetStatsDescription
    public override string GetStatsDescription(bool applyPlayerStats = true, ERarity rarity = ERarity.Common)
    {
        string resultString = base.GetStatsDescription(applyPlayerStats, rarity);
        resultString += "\n";

        string statDisplay;
        // Only PlayerStatUpgrades entries are described, and empty or null strings are skipped.
        foreach(var item in _statUpgrades)
        {
            if(item is PlayerStatUpgrades)
            {
                statDisplay = item.GetDisplayString(_stats, ERarity.Invalid, rarity);
                if(!string.IsNullOrEmpty(statDisplay))
                {
                    resultString += statDisplay;
                }
            }
        }

        return resultString;
    }

    #endregion
}
