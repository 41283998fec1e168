/*
 * Base class for active weapon skills. It shares two events that let other skills adjust or follow
 * a single shot. AquireDamage clears the per-shot `_dynamicStatBuffs` and then raises
 * `OnPreShoot`, so subscribers fill them for this shot only. `Shoot` raises `OnPostShoot`, which
 * `ForceFireWeapons` uses to unhook itself. The class also gathers buff appliers and stat upgrades
 * and assembles the weapon tooltip from them.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Events;

public class PlayerActive : PlayerSkill
{
  [HideInInspector]
  public OnPreShootEvent OnPreShoot;
  [HideInInspector]
  public OnPostShootEvent OnPostShoot;

  [SerializeField]
  protected LayerMask _targetLayer = 0;
  [SerializeField]
  protected PoolableObjectReference _damageReference;
  [OdinSerialize]
  protected List<IApplyBuffs> _buffAppliers = new List<IApplyBuffs>();

  [SerializeField]
  protected bool _isMainWeapon;
  public bool IsMainWeapon
  {
    get
    {
      return _isMainWeapon;
    }
  }

  /// <summary>
  /// Holds the spawner's own enemy list, not a copy, and stays null when no spawner exists at
  /// `Awake`.
  /// </summary>
  protected List<Transform> _targets;

  [SerializeField]
  protected EPlayerWeaponType _weaponType;

  public List<IApplyBuffs> Buffs => _buffAppliers;

  public EPlayerWeaponType WeaponType
  {
    get => _weaponType; protected set => _weaponType = value;
  }

  public delegate void OnPostShootEvent(PlayerActive weapon);
  public delegate void OnPreShootEvent(PlayerActive active, StatModifications<EWeaponStatType> statChanges);

  protected override void Awake()
  {
    if (EnemySpawner.Instance != null)
    {
      _targets = EnemySpawner.Instance.SpawnedEnemies;
    }
    base.Awake();
    // Key built from the weapon type's numeric value, such as "HighestRarityWeapon2".
    _highestRarityKey = "HighestRarityWeapon" + ((int)_weaponType).ToString();
  }
  public void DestroyWeapon()
  {
    Destroy(gameObject);
  }
  public void AddBuff(IApplyBuffs buff)
  {
    _buffAppliers.Add(buff);
  }
  public void AddUpgrade(IUpgradeStats upgrade)
  {
    _statUpgrades.Add(upgrade);
  }

  public virtual Damage Shoot(Vector2 target, Transform hero, float damageCoeff, float radiusCoeff, float holyDamageCoeff)
  {
    // The base only signals that the shot happened and produces no damage object; derived weapons
    // return the real one.
    OnPostShoot?.Invoke(this);
    return null;
  }

  public virtual Damage Shoot(ManuallyInitialized bullet, Vector2 target, Transform hero)
  {
    OnPostShoot?.Invoke(this);
    return null;
  }
  public virtual void AquireDamage(Vector2 target, Transform hero, UnityAction<PlayerActive, ManuallyInitialized> callback)
  {
    // Clearing must come before the event. Clearing afterwards would wipe the modifiers the
    // subscribers just wrote.
    _dynamicStatBuffs.Clear();
    OnPreShoot?.Invoke(this, _dynamicStatBuffs);
  }

  public override string GetStatsDescription(bool applyPlayerStats = true, ERarity rarity = ERarity.Common)
  {
    string text = base.GetStatsDescription(applyPlayerStats, rarity);
    if (!string.IsNullOrEmpty(text))
    {
      text = text + "\n";
    }
    foreach (IApplyBuffs buff in _buffAppliers)
    {
      // Each buff applier is described only with the upgrades whose `AppliesTo` accepts it.
      List<IUpgradeStats> upgrades = new List<IUpgradeStats>();
      if (_statUpgrades != null)
      {
        foreach (IUpgradeStats upgrade in _statUpgrades)
        {
          if (upgrade.AppliesTo(buff))
          {
            upgrades.Add(upgrade);
          }
        }
      }
      string appended = buff.GetDescriptionString(rarity, upgrades);
      // A null description is skipped, but an empty string still adds a line break.
      if (appended != null)
      {
        text = text + appended + "\n";
      }
    }
    if (_statUpgrades != null)
    {
      foreach (IUpgradeStats statUpgrade in _statUpgrades)
      {
        // Only `PlayerStatUpgrades` and `WeaponBuffByLevel` upgrades are listed here; other
        // upgrade types add no text.
        if (statUpgrade is PlayerStatUpgrades)
        {
          text = text + (statUpgrade as PlayerStatUpgrades).GetDisplayModificationIndependently(rarity) + "\n";
        }
        else if (statUpgrade is WeaponBuffByLevel)
        {
          text = text + statUpgrade.GetDisplayString(null, ERarity.Invalid, rarity) + "\n";
        }
      }
    }
    return text;
  }
}
