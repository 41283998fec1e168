/*
 * A passive that can heal the hero when a weapon fires. While active it listens to the hero's
 * weapon-fired event, and when the fired weapon carries the configured tag it rolls a chance,
 * heals the hero and plays an optional sound. The heal amount and chance are read from buffed
 * stats at activation and read again on each rarity change. Deactivation zeroes them and
 * unsubscribes, and destruction also unsubscribes. GetStatsDescription builds tooltip text: an
 * optional green header, a line for each weapon stat with a nonzero value, then the upgrade
 * strings that always display.
 */
using I2.Loc;
using Peldedex.UnityTools;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class for a passive that may heal when a weapon is fired
/// </summary>
public class LikeAVillainPassive : PlayerPassive
{
    /// <summary>
    /// Localized title shown in green at the top of the description, only when assigned.
    /// </summary>
    [Header("Like A Villain parameters")]
    [SerializeField]
    private LocalizedString _header = null;

    /// <summary>
    /// Tag the fired weapon must carry. HasFlag needs every bit of this value on the weapon, so a
    /// zero value matches every weapon.
    /// </summary>
    [SerializeField]
    private EPlayerWeaponTags _tag;

    [Header("SFX parameters")]
    [SerializeField]
    private FMODUnity.EventReference _onActivateSFX = new FMODUnity.EventReference();

    /// <summary>
    /// Cached at activation and used by OnFire. It stays null when no hero existed, but then OnFire
    /// is never subscribed either.
    /// </summary>
    private HeroHealth _heroHealth = null;
    /// <summary>
    /// Heal amount and chance are cached from the buffed Healing and ActivationChance stats so that
    /// OnFire does not recompute them on every shot.
    /// </summary>
    private float _healAmount = 0;
    private float _activationChance = 0;

    public override int GetProgress()
    {
        // Reports full progress; this passive has no charge or timer to show.
        return 1;
    }

    public override void ActivatePassive()
    {
        IsActive = true;
        _healAmount = _stats.GetBuffedStat(EWeaponStatType.Healing).GetAmount();
        _activationChance = _stats.GetBuffedStat(EWeaponStatType.ActivationChance).GetAmount();
        // Without a hero, nothing is subscribed and the passive only flags itself active.
        if(Hero.Instance != null)
        {
            _heroHealth = Hero.Instance.HeroHealth;
            // Paired with the removals in DeactivatePassive and OnDestroy.
            Hero.Instance.PlayerSkills.OnWeaponFired += OnFire;
        }
        
    }

    public override void ChangeRarity(ERarity newRarity)
    {
        // The base call runs first, so the two reads below see whatever stats it leaves for the
        // new rarity.
        base.ChangeRarity(newRarity);

        _healAmount = _stats.GetBuffedStat(EWeaponStatType.Healing).GetAmount();
        _activationChance = _stats.GetBuffedStat(EWeaponStatType.ActivationChance).GetAmount();
    }

    private void OnFire(bool mainWeapon, PlayerActive weapon)
    {
        // The integer overload of Random.Range excludes 100, so it rolls 0 to 99. With
        // _activationChance 25, rolls 0 through 25 pass, which is 26 of the 100 values.
        if(weapon.WeaponTags.HasFlag(_tag) && _activationChance >= Random.Range(0, 100))
        {
            _heroHealth.DoHeal(_healAmount);
            // No sound is played when no FMOD event is assigned.
            if (!_onActivateSFX.IsNull)
            {
                FMODUnity.RuntimeManager.PlayOneShot(_onActivateSFX, transform.position);
            }
        }
    }

    public override void DeactivatePassive()
    {
        IsActive = false;
        // Clearing the cached values means a later activation must read them again from the stats.
        _activationChance = 0;
        _healAmount = 0;
        // Removing a handler that was never added has no effect on a C# event, so this also works
        // when activation found no hero.
        if (Hero.Instance != null && Hero.Instance.PlayerSkills != null)
        {
            Hero.Instance.PlayerSkills.OnWeaponFired -= OnFire;
        }
    }

    private void OnDestroy()
    {
        // Unsubscribes so that the hero's event keeps no reference to this destroyed component.
        if (Hero.Instance != null && Hero.Instance.PlayerSkills != null)
        {
            Hero.Instance.PlayerSkills.OnWeaponFired -= OnFire;
        }
    }

    public override string GetStatsDescription(bool applyPlayerStats = true, ERarity rarity = ERarity.Common)
    {
        // Without stats there is nothing to describe, so even the header is left out.
        if (_stats == null)
        {
            return string.Empty;
        }

        string resultString = string.Empty;

        if(_header != null)
        {
            resultString += StringHelper.AddColor(_header.ToString(), "#43d18d") + "\n";
        }
        List<Dictionary<EWeaponStatType, BaseUpgrade>> upgrades = new List<Dictionary<EWeaponStatType, BaseUpgrade>>();

        // Upgrade modifications are gathered for preview only when a non-Common rarity is asked
        // for and this object sits at the root of the hierarchy.
        if (rarity != ERarity.Common && _statUpgrades != null && transform != null && transform.parent == null)
        {
            foreach (IUpgradeStats upgrade in _statUpgrades)
            {
                var mods = upgrade.GetModifications();
                if (mods != null)
                {
                    upgrades.Add(mods);
                }
            }
        }

        var parameterManager = GameDataTouchpoint.Instance.LocalizationParameterManager;

        foreach (EWeaponStatType type in System.Enum.GetValues(typeof(EWeaponStatType)))
        {
            // Each stat type starts from its buffed upgrade, and every gathered modification for
            // that type is then applied at the requested rarity.
            BaseStatUpgrade upgrade = new BaseStatUpgrade(_stats.GetBuffedStat(type).GetStatUpgrade());
            foreach (var dic in upgrades)
            {
                if (dic.ContainsKey(type))
                {
                    var mod = dic[type];
                    upgrade.UpdateAmount(mod.ValueScalingMethod, mod.GetLevelUpgrade(rarity).Amount, true);
                }
            }
            // There are three display cases. A flat base amount shows that amount. Otherwise a
            // multiplier shows as its excess over 1, so 1.2 shows 0.2. Otherwise a nonzero
            // additive multiplier shows as is. A stat with none of these is left out.
            if (upgrade.BaseAmount != 0)
            {
                // Sets the parameter named after the stat before the stat's localized line is
                // fetched and turned into text.
                parameterManager.SetParameterValue(type.ToString(), PlayerSkill.DisplayStringForWeaponType(type, upgrade.GetBaseStat().GetAmount()), false);
                LocalizedString weaponstattoDisplay = GameDataTouchpoint.Instance.GetStringForWeaponStat(type, true);
                resultString += weaponstattoDisplay.ToString() + "\n";
            }
            else
            {
                if (upgrade.MultiplyAmount != 1)
                {
                    parameterManager.SetParameterValue(type.ToString(), PlayerSkill.DisplayStringForWeaponType(type, upgrade.MultiplyAmount - 1), false);
                    LocalizedString weaponstattoDisplay = GameDataTouchpoint.Instance.GetStringForWeaponStat(type, true);
                    resultString += weaponstattoDisplay.ToString() + "\n";
                }
                else if (upgrade.AdditiveMultiplyAmount != 0)
                {
                    parameterManager.SetParameterValue(type.ToString(), PlayerSkill.DisplayStringForWeaponType(type, upgrade.AdditiveMultiplyAmount), false);
                    LocalizedString weaponstattoDisplay = GameDataTouchpoint.Instance.GetStringForWeaponStat(type, true);
                    resultString += weaponstattoDisplay.ToString() + "\n";
                }
            }
        }

        // Adds the text of each upgrade marked to always display. Null upgrades and null strings
        // are skipped.
        if (_statUpgrades != null)
        {
            foreach (IUpgradeStats upgrade in _statUpgrades)
            {
                if (upgrade != null)
                {
                    if (upgrade.ShouldAlwaysDisplay())
                    {
                        string tempString = upgrade.GetDisplayString(_stats, ERarity.Invalid, rarity);
                        if (tempString != null)
                        {
                            resultString += tempString;
                        }
                    }
                }
            }
        }

        return resultString;
    }
}
