/*
 * Lets one skill force-fire the neighbouring weapons in the hero's active weapon list and push its
 * own stat modifiers into each of those shots. AquireDamage turns the `_shootShape` offsets into
 * slot indices on first use and keeps them current through `OnPostWeaponsChanged`. It then hooks
 * each matching weapon's `OnPreShoot` and `OnPostShoot` and triggers that weapon. The base
 * `PlayerActive.AquireDamage` clears the weapon's dynamic buffs and raises `OnPreShoot`, so
 * `OnPreForceShoot` writes `_shootModifiers` into that shot only. The same `_shootModifiers`
 * dictionary is grown by `UpgradeCurrentBuffs`, read by `GetUpgrade` and turned into tooltip lines
 * by `GetDescriptionString`.
 */
using System.Collections.Generic;
using I2.Loc;
using Peldedex.Configs.API;
using Peldedex.UserSettings.ENUMs;
using Peldedex.Utils;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

public class ForceFireWeapons : PlayerActive, IApplyBuffs
{
  [SerializeField]
  protected EPlayerWeaponTags _weaponsTagsToActivate;
  [SerializeField]
  protected List<GridPos> _shootShape = new List<GridPos>();
  /// <summary>
  /// Stays null until the first AquireDamage call, so `GetShapeIndices` returns null before the
  /// skill has ever been used.
  /// </summary>
  protected List<int> _shapeIndices;
  protected RunStatTracker _runStatTracker;
  /// <summary>
  /// Run-stat key built from the weapon type's numeric value; a type value of 3 gives
  /// "MaxUsesKeyWeapon3".
  /// </summary>
  protected string _maxUsesKey = "";
  [SerializeField]
  protected Dictionary<EWeaponStatType, BaseStatUpgrade> _shootModifiers = new Dictionary<EWeaponStatType, BaseStatUpgrade>();
  [SerializeField]
  protected LocalizedString _displayHeader = null;
  public List<GridPos> ShootShape
  {
    get
    {
      return _shootShape;
    }
  }
  /// <summary>
  /// Slot of this skill in `Skills.ActiveWeapons`; it keeps -1 or its last value when `Skills` is
  /// null.
  /// </summary>
  protected int _index = -1;

  public EBuffType BuffType { get; set; } = EBuffType.Static;


  /// <summary>
  /// Latch that keeps the max-uses stat from being written more than once by this instance.
  /// </summary>
  protected bool _hitThisRun = false;
  protected override void Awake()
  {
    base.Awake();
    _maxUsesKey = "MaxUsesKeyWeapon" + ((int)_weaponType).ToString();
    _runStatTracker = GameDataTouchpoint.Instance.RunStats;
  }
  protected virtual void CalculateShape(ref List<int> indices, int indexOfThis)
  {
    // The list is cleared first so a recalculation after a weapon change replaces the old indices
    // instead of appending to them.
    indices.Clear();
    foreach (var pos in _shootShape)
    {
      int index = GridPos.GridPosToIndex(indexOfThis, pos);
      indices.Add(index);
    }
  }
  /// <summary>
  /// Event handler form, subscribed to `OnPostWeaponsChanged`, so the shape follows this skill when
  /// weapons are reordered.
  /// </summary>
  protected virtual void CalculateShape()
  {
    if (Skills != null)
    {
      _index = Skills.ActiveWeapons.IndexOf(this);
    }
    CalculateShape(ref _shapeIndices, _index);
  }
  public override void AquireDamage(Vector2 target, Transform hero, UnityAction<PlayerActive, ManuallyInitialized> callback)
  {
    // The null check makes the lazy setup and the event subscription run only once, because
    // `_shapeIndices` is non-null afterwards.
    if (_shapeIndices == null)
    {
      _shapeIndices = new List<int>();
      CalculateShape();
      Skills.OnPostWeaponsChanged += CalculateShape;
    }
    OnUse?.Invoke(null, hero.position, Quaternion.identity);
    int affected = 0;
    foreach (var index in _shapeIndices)
    {
      // Negative indices are skipped. `HasFlag` needs every bit of `_weaponsTagsToActivate` set on
      // the weapon, so a zero mask matches every weapon.
      if (index >= 0 && Skills.ActiveWeapons[index] != null && Skills.ActiveWeapons[index].WeaponTags.HasFlag(_weaponsTagsToActivate))
      {
        // The handlers stay attached only until the weapon reports its shot through `OnPostShoot`,
        // which runs `UnsubscribeShoot`.
        Skills.ActiveWeapons[index].OnPreShoot += OnPreForceShoot;
        Skills.ActiveWeapons[index].OnPostShoot += UnsubscribeShoot;
        Skills.ActiveWeapons[index].AquireDamage(target, hero, callback);
        affected++;
      }
    }
    // The stat is recorded only when every shape cell fired. An empty shape gives 0 == 0 and also
    // counts.
    if (affected == _shapeIndices.Count && !_hitThisRun)
    {
      _runStatTracker.SetFloat(_maxUsesKey, 1);
      _hitThisRun = true;
    }
  }
  protected virtual void UnsubscribeShoot(PlayerActive weapon)
  {
    weapon.OnPreShoot -= OnPreForceShoot;
    weapon.OnPostShoot -= UnsubscribeShoot;
  }
  /// <summary>
  /// Runs inside the forced weapon's AquireDamage, after its dynamic buffs were cleared, so these
  /// modifiers apply to that one shot.
  /// </summary>
  protected virtual void OnPreForceShoot(PlayerActive active, StatModifications<EWeaponStatType> statChanges)
  {
    foreach (var val in _shootModifiers)
    {
      statChanges.UpdateStat(val.Key, val.Value);
    }
  }
  protected virtual void OnDestroy()
  {
    if (Skills != null)
    {
      Skills.OnPostWeaponsChanged -= CalculateShape;
    }
  }
  public virtual void LinkToWeapon(PlayerSkills attack, int ownerIndex)
    {

    }
    /// <summary>
    /// Computes indices for a hypothetical slot into a fresh list, leaving `_shapeIndices`
    /// untouched.
    /// </summary>
    public virtual List<int> SimulateShapeIndices(int index)
    {
        List<int> outList = new List<int>();
        CalculateShape(ref outList, index);
        return outList;
    }
    public virtual List<int> GetShapeIndices()
    {
        return _shapeIndices;
    }
    /// <summary>
    /// For each stat, the amount comes from the upgrade's level entry for the given rarity. It is
    /// merged into an existing modifier, or a new `BaseStatUpgrade` is created for a stat not seen
    /// before.
    /// </summary>
    public virtual void UpgradeCurrentBuffs(IUpgradeStats statModifier, ERarity rarity, bool increase)
    {
        foreach (var key in statModifier.GetModifications())
        {
            var amount = key.Value.GetLevelUpgrade(rarity).Amount;
            if (_shootModifiers.ContainsKey(key.Key))
            {
                _shootModifiers[key.Key].UpdateAmount(key.Value.ValueScalingMethod, amount, increase);
            }
            else
            {
                BaseStatUpgrade newStat = new();
                newStat.UpdateAmount(key.Value.ValueScalingMethod, amount, increase);
                _shootModifiers.Add(key.Key, newStat);
            }
        }
    }

    public override string GetStatsDescription(bool applyPlayerStats = true, ERarity rarity = ERarity.Common)
    {
        return GetDescriptionString(rarity, null);
    }
  public virtual string GetDescriptionString(ERarity rarity, List<IUpgradeStats> upgradeList)
  {
    // A skill with no modifiers contributes no text at all, not even the header.
    if (_shootModifiers.Count == 0)
    {
      return string.Empty;
    }

    List<Dictionary<EWeaponStatType, BaseUpgrade>> modsToAdd = new List<Dictionary<EWeaponStatType, BaseUpgrade>>();
    // For a non-Common rarity on an object without a parent, the modifications of `_statUpgrades`
    // are folded in to preview the upgraded values.
    if (rarity != ERarity.Common && transform != null && transform.parent == null)
    {
      foreach (var upgrade in _statUpgrades)
      {
        var mods = upgrade.GetModifications();
        if (mods != null)
        {
          modsToAdd.Add(mods);
        }
      }
    }

    string text = _displayHeader == null ? string.Empty : StringHelper.AddColor(_displayHeader.ToString(), "#43d18d") + "\n";
    var parameters = GameDataTouchpoint.Instance.LocalizationParameterManager;
    foreach (var val in _shootModifiers)
    {
      // The stored modifier is copied so the preview additions never change the real
      // `_shootModifiers`.
      BaseStatUpgrade copy = new BaseStatUpgrade(val.Value); //Copy, but the count will be different

      foreach (var mod in modsToAdd)
      {
        if (mod.ContainsKey(val.Key))
        {
          var add = mod[val.Key];
          copy.UpdateAmount(add.ValueScalingMethod, add.GetLevelUpgrade(rarity).Amount, true);
        }
      }
      // Only one line is shown per stat, chosen in this priority: flat amount, then multiplier,
      // then added multiplier. A stat neutral in all three shows nothing.
      if (copy.BaseAmount != 0)
      {
        // The parameter named after the stat is set before the localized string is fetched, so the
        // string can read the value.
        parameters.SetParameterValue(val.Key.ToString(), PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.Additive, copy.GetBaseStat().GetAmount(), EWeaponStatType.StatusTypes != val.Key, val.Key));
        LocalizedString str = GameDataTouchpoint.Instance.GetStringForWeaponStat(val.Key);
        text = text + str.ToString() + "\n";
      }
      else if (copy.MultiplyAmount != 1)
      {
        // A multiplier is shown as its deviation from 1; for example, 1.25 is displayed from 0.25.
        parameters.SetParameterValue(val.Key.ToString(), PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.Multiplicative, copy.MultiplyAmount - 1, true, val.Key));
        LocalizedString str = GameDataTouchpoint.Instance.GetStringForWeaponStat(val.Key);
        text = text + str.ToString() + "\n";
      }
      else if (copy.AdditiveMultiplyAmount != 0)
      {
        parameters.SetParameterValue(val.Key.ToString(), PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.AddedMultiplicative, copy.AdditiveMultiplyAmount, true, val.Key));
        LocalizedString str = GameDataTouchpoint.Instance.GetStringForWeaponStat(val.Key);
        text = text + str.ToString() + "\n";
      }
    }
    return text;
  }
  public virtual BaseStatUpgrade GetUpgrade(ECharacterStatType characterStatType)
  {
    // Character stats are never modified by this skill, so this overload always returns null.
    return null;
  }
  public virtual BaseStatUpgrade GetUpgrade(EWeaponStatType characterStatType)
  {
    if (!_shootModifiers.ContainsKey(characterStatType))
      return null;
    return _shootModifiers[characterStatType];
  }
  public virtual int GetAmountOfApplications()
  {
    // Returning 0 means this applier adds nothing to the application count that
    // `HealDependingOnBuffsApplied` sums.
    return 0;
  }

}
