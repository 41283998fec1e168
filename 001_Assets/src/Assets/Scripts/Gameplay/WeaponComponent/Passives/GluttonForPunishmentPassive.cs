/*
 * Turns damage taken into a one-shot damage bonus. When the hero is damaged while no bonus is
 * pending, the Damage stat's upgrade is rescaled by how little damage was taken. One-shot
 * OnPreShoot handlers are then attached to the main weapon and the current weapon set, and each
 * applies the bonus to its next shot and removes itself. The link flag blocks further triggers
 * until the next beat clears it. GetProgress and OnActivityChanged report the flag as 1 or 0.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;

public class GluttonForPunishmentPassive : PlayerPassive
{
    [Header("GfP parameters")]
    [SerializeField] private float _damageNeededForFullEffect = 5f;
    /// <summary>
    /// Optional header, shown first and colored green in the stats description.
    /// </summary>
    [SerializeField] private LocalizedString _header = null;

    /// <summary>
    /// True from a trigger until the next beat; blocks new triggers.
    /// </summary>
    private bool _isLinked = false;
    /// <summary>
    /// Kept so unsubscribing targets the same HeroHealth that was subscribed to.
    /// </summary>
    private HeroHealth _heroHealth;

    public override int GetProgress()
    {
        if (!_isLinked)
        {
            return 0;
        }
        return 1;
    }

    public override void ActivatePassive()
    {
        OnActivityChanged?.Invoke(0);
        IsActive = true;
        if (Hero.Instance != null)
        {
            _heroHealth = Hero.Instance.HeroHealth;
            _heroHealth.OnDamaged += OnDamaged;
        }
        if (PaceController.Instance != null)
        {
            PaceController.Instance.BeatEvent.AddListener(OnBeat);
        }
    }

    public override void DeactivatePassive()
    {
        IsActive = false;
        // The Unity object check is false for a null or destroyed HeroHealth.
        if (_heroHealth)
        {
            _heroHealth.OnDamaged -= OnDamaged;
        }

        if (PaceController.Instance != null)
        {
            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        }
    }

    private void OnBeat()
    {
        // The next beat after a trigger re-arms the passive, so at most one trigger happens
        // between consecutive beats.
        if (_isLinked)
        {
            _isLinked = false;
            OnActivityChanged?.Invoke(0);
        }
    }

    private void OnDamaged(float amount, bool crit, EStatusType status, GameObject _)
    {
        // The zero check also keeps the division in the Lerp from dividing by zero.
        if (_damageNeededForFullEffect == 0 || _isLinked)
        {
            return;
        }

        OnActivityChanged?.Invoke(1);

        BaseStatUpgrade statUpgrade = _stats.GetBuffedStat(EWeaponStatType.Damage).GetStatUpgrade();
        // Lerp clamps its factor: with 5 needed, 2 damage gives 1 - 0.4 = 0.6, and 0 damage gives
        // 1.
        float multiplier = Mathf.Lerp(1f, 0f, (amount / _damageNeededForFullEffect));
        statUpgrade.UpdateAmount(EValueScalingMethod.Additive, statUpgrade.BaseAmount * multiplier, false);
        if (statUpgrade.MultiplyAmount != 1)
        {
            // Example: MultiplyAmount 1.5 with multiplier 0.6 gives 1 + 0.5 × 0.4 = 1.2.
            float value = statUpgrade.MultiplyAmount - 1;
            value *= 1 - multiplier;
            statUpgrade.SetAmount(EValueScalingMethod.Multiplicative, 1 + value);
        }
        statUpgrade.UpdateAmount(EValueScalingMethod.AddedMultiplicative, statUpgrade.AdditiveMultiplyAmount * multiplier, false);

        PlayerSkills skills = Hero.Instance.PlayerSkills;

        PlayerActive.OnPreShootEvent eventCallback = null;
        // Each handler removes itself after its first call, so the bonus applies to the next shot
        // only; the delegate is first declared null so the lambda can refer to itself.
        eventCallback = (PlayerActive active, StatModifications<EWeaponStatType> statChanges) =>
        {
            statChanges.UpdateStat(EWeaponStatType.Damage, statUpgrade);
            skills.MainWeapon.OnPreShoot -= eventCallback;
        };

        // Every non-null weapon at the current weapon index gets its own one-shot handler.
        foreach (PlayerActive weapon in skills.GetWeaponsForIndex(skills.WeaponIndex))
        {
            if (weapon != null)
            {
                PlayerActive.OnPreShootEvent weaponCallback = null;
                weaponCallback = (PlayerActive active, StatModifications<EWeaponStatType> statChanges) =>
                {
                    statChanges.UpdateStat(EWeaponStatType.Damage, statUpgrade);
                    weapon.OnPreShoot -= weaponCallback;
                };
                weapon.OnPreShoot += weaponCallback;
            }
        }

        skills.MainWeapon.OnPreShoot += eventCallback;

        // Set only after the handlers are attached; it holds until the next beat.
        _isLinked = true;
    }

    private void OnDestroy()
    {
        // Same cleanup as DeactivatePassive, for when the object is destroyed while still active.
        if (_heroHealth)
        {
            _heroHealth.OnDamaged -= OnDamaged;
        }

        if (PaceController.Instance != null)
        {
            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        }
    }

    public override string GetStatsDescription(bool applyPlayerStats = true, ERarity rarity = ERarity.Common)
    {
        if (_stats == null)
        {
            return string.Empty;
        }

        string stats = string.Empty;

        if (_header != null)
        {
            stats += StringHelper.AddColor(_header.ToString(), "#43d18d").ToString() + "\n";
        }

        List<Dictionary<EWeaponStatType, BaseUpgrade>> modifications = new List<Dictionary<EWeaponStatType, BaseUpgrade>>();
        // Upgrade previews follow the same rule as the other passives: above Common, with no
        // parent transform, plus a null check on the upgrade list.
        if (rarity != ERarity.Common && _statUpgrades != null && transform != null && transform.parent == null)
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

        LocalizationParamsManager localizationParameterManager = GameDataTouchpoint.Instance.LocalizationParameterManager;

        foreach (EWeaponStatType statType in System.Enum.GetValues(typeof(EWeaponStatType)))
        {
            // Preview modifications are applied to this new BaseStatUpgrade built from the buffed
            // stat's upgrade.
            BaseStatUpgrade upgrade = new BaseStatUpgrade(_stats.GetBuffedStat(statType).GetStatUpgrade());

            foreach (var mod in modifications)
            {
                if (mod.ContainsKey(statType))
                {
                    BaseUpgrade value = mod[statType];
                    upgrade.UpdateAmount(value.ValueScalingMethod, value.GetLevelUpgrade(rarity).Amount, true);
                }
            }

            // Each stat shows at most one line, picked in order: a non-zero base amount, else a
            // multiplier other than 1 (1.25 shows as 0.25), else a non-zero added multiplier;
            // stats with none of these are skipped.
            if (upgrade.BaseAmount != 0)
            {
                localizationParameterManager.SetParameterValue(statType.ToString(), PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.Additive, upgrade.GetBaseStat().GetAmount(), EWeaponStatType.StatusTypes != statType, statType));
                var localizedStatString = GameDataTouchpoint.Instance.GetStringForWeaponStat(statType, true);
                stats += $"{localizedStatString.ToString()}\n";
            }
            else if (upgrade.MultiplyAmount != 1)
            {
                localizationParameterManager.SetParameterValue(
                    statType.ToString(),
                    PlayerSkill.DisplayStringForUpgrade(
                        EValueScalingMethod.Multiplicative,
                        upgrade.MultiplyAmount - 1,
                        true,
                        statType));
                var localizedStatString = GameDataTouchpoint.Instance.GetStringForWeaponStat(statType, true);
                stats += $"{localizedStatString.ToString()}\n";
            }
            else if (upgrade.AdditiveMultiplyAmount != 0)
            {
                localizationParameterManager.SetParameterValue(
                    statType.ToString(),
                    PlayerSkill.DisplayStringForUpgrade(
                        EValueScalingMethod.AddedMultiplicative,
                        upgrade.AdditiveMultiplyAmount,
                        true,
                        statType));
                var localizedStatString = GameDataTouchpoint.Instance.GetStringForWeaponStat(statType, true);
                stats += $"{localizedStatString.ToString()}\n";
            }
        }

        if (_statUpgrades != null)
        {
            foreach (var statsUpgrade in _statUpgrades)
            {
                // Only non-null upgrades flagged to always display are listed, with Invalid passed
                // as the old rarity.
                if (statsUpgrade == null || !statsUpgrade.ShouldAlwaysDisplay())
                {
                    continue;
                }

                string upgradeString = statsUpgrade.GetDisplayString(_stats, ERarity.Invalid, rarity);

                if (upgradeString != null)
                {
                    stats += upgradeString;
                }
            }
        }

        return stats;
    }
}
