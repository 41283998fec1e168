/*
 * Turns the hero's evades into area attacks. An evade that arrives when the cooldown has run out
 * spawns a pooled area at the hero's position and makes it explode. The cooldown then restarts,
 * with a length read from the HitInterval stat. ActivatePassive subscribes to HeroHealth.OnEvade,
 * and DeactivatePassive (also run from OnDestroy) unsubscribes. Update counts the cooldown down in
 * real seconds between evades.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;

public class FeintAttackPassive : PlayerPassive
{
    /// <summary>
    /// Pool entry acquired on each triggered evade; Shoot only explodes it if the spawned object
    /// carries an AOE component.
    /// </summary>
    [SerializeField] private PoolableObjectReference _pooledSpreadArea;

    /// <summary>
    /// Cooldown length, rebuilt on each activation; the zero initial value keeps Update from
    /// counting down before the first activation.
    /// </summary>
    private BeatSecondVariable _activationCooldown = new BeatSecondVariable(0, true);

    /// <summary>
    /// Seconds left before an evade can trigger again; zero or below means ready.
    /// </summary>
    private float _currentCooldown = 0;

    private void Update()
    {
        // The countdown only runs while a cooldown length above zero is configured and time
        // remains.
        if (_activationCooldown > 0 && _currentCooldown > 0)
        {
            _currentCooldown -= Time.deltaTime;
        }
    }

    private void OnDestroy()
    {
        // Unsubscribes from OnEvade so the hero's event stops calling into a destroyed component.
        DeactivatePassive();
    }

    public override int GetProgress()
    {
        return 1;
    }

    public override void ActivatePassive()
    {
        OnActivityChanged?.Invoke(1);
        IsActive = true;
        if (Hero.Instance != null)
        {
            Hero.Instance.HeroHealth.OnEvade += OnEvade;
            // HitInterval is read once here, so stat changes made while active only affect the
            // cooldown after the next activation.
            _activationCooldown = new BeatSecondVariable(_stats.GetBuffedStat(EWeaponStatType.HitInterval).GetAmount(), true);
            // Starting at zero lets the first evade after activation trigger at once.
            _currentCooldown = 0;
        }
    }

    private void OnEvade()
    {
        // Example: with a 2-second cooldown, an evade at t=0 spawns the area, evades before t=2
        // are ignored, and the first evade after Update drives the value to zero or below triggers
        // again.
        if (_currentCooldown <= 0)
        {
            AquireDamage(Hero.Instance.transform.position);
            // Overwrites rather than adds, so any time left below zero by the previous countdown
            // is dropped.
            _currentCooldown = (float)_activationCooldown.GetSeconds();
        }
    }

    public override void DeactivatePassive()
    {
        IsActive = false;
        if (Hero.Instance != null)
        {
            Hero.Instance.HeroHealth.OnEvade -= OnEvade;
            // Leaves a positive cooldown behind; the next ActivatePassive sets it back to zero.
            _currentCooldown = 1;
        }
    }

    public virtual void AquireDamage(Vector2 position)
    {
        // Spawns at the given position with this passive's stats in the damage context; the pool
        // calls Shoot on the acquired object.
        PooledObjects.Instance.AcquireObject(_pooledSpreadArea, new DamageContext(gameObject, position, Quaternion.identity, null, _stats, null), Shoot);
    }

    private void Shoot(ManuallyInitialized manuallyInitialized)
    {
        if (manuallyInitialized.TryGetComponent<AOE>(out var thunderArea))
        {
            thunderArea.Explose();
        }
    }

    public override string GetStatsDescription(bool applyPlayerStats = true, ERarity rarity = ERarity.Common)
    {
        if (_stats == null)
        {
            return string.Empty;
        }

        BaseStat stat, characterStat;
        string stats = string.Empty;
        LocalizationParamsManager localizationParameterManager = GameDataTouchpoint.Instance.LocalizationParameterManager;

        PlayerCharacterStats playerStats = Hero.Instance.PlayerStats;
        characterStat = null;
        List<Dictionary<EWeaponStatType, BaseUpgrade>> modifications = new List<Dictionary<EWeaponStatType, BaseUpgrade>>();

        string upgradeString;

        // Upgrade modifications for a previewed rarity are gathered only above Common and only
        // when this passive has no parent transform.
        if (rarity != ERarity.Common && transform != null && transform.parent == null)
        {
            foreach (IUpgradeStats statUpgrade in _statUpgrades)
            {
                var mod = statUpgrade.GetModifications();

                if (mod != null)
                {
                    modifications.Add(mod);
                }
            }
        }

        foreach (EWeaponStatType statType in System.Enum.GetValues(typeof(EWeaponStatType)))
        {
            stat = _stats.GetBuffedStat(statType);

            // A zero buffed amount falls back to the base stat; a type is skipped only when both
            // are zero.
            if (stat.GetAmount() == 0)
            {
                stat = _stats.GetBaseStat(statType);
                if (stat.GetAmount() == 0)
                {
                    continue;
                }
            }

            // Stats with no character counterpart (Invalid) are shown without a character bonus.
            if (applyPlayerStats)
            {
                ECharacterStatType characterType = PlayerSkills.WeaponToCharacterStat(statType);
                if (characterType != ECharacterStatType.Invalid)
                {
                    characterStat = playerStats.GetBuffedStat(characterType);
                }
            }

            if (modifications != null)
            {
                foreach (var mod in modifications)
                {
                    if (mod.ContainsKey(statType))
                    {
                        BaseUpgrade value = mod[statType];
                        stat.UpdateAmount(value.ValueScalingMethod, value.GetLevelUpgrade(rarity).Amount, true);
                    }
                }
            }

            // The value goes into a localization parameter named after the stat type, and the
            // localized template fetched next reads it.
            localizationParameterManager.SetParameterValue(statType.ToString(), PlayerSkill.DisplayStringForWeaponType(statType, (characterStat != null ? stat + characterStat : stat).GetAmount()));
            var localizedStatString = GameDataTouchpoint.Instance.GetStringForWeaponStat(statType);
            stats += $"{localizedStatString.ToString()}\n";
            // Cleared so a character stat found for one type does not carry over to the next type.
            characterStat = null;
        }

        if (!string.IsNullOrEmpty(stats))
        {
            stats += "\n";
        }

        foreach (var statsUpgrade in _statUpgrades)
        {
            // Only CharacterStatUpgrade entries add text here.
            if (statsUpgrade is CharacterStatUpgrade attackStatUpgrade)
            {
                upgradeString = attackStatUpgrade.GetDisplayModificationIndependently(rarity);
            }
            else
            {
                upgradeString = string.Empty;
            }
            if (!string.IsNullOrEmpty(upgradeString))
            {
                stats += upgradeString;
            }
        }

        return stats;
    }

    public override string GetUpgradeDescription(ERarity newRarity, ERarity oldRarity)
    {
        // With no upgrades the description is empty; null texts from individual upgrades are
        // skipped.
        if (_statUpgrades.Count == 0)
        {
            return string.Empty;
        }

        string upgradeString = string.Empty;
        string text;
        foreach (var upgrade in _statUpgrades)
        {
            text = upgrade.GetDisplayString(_stats, oldRarity, newRarity);
            if (text != null)
            {
                upgradeString += text;
            }
        }

        return upgradeString;
    }
}
