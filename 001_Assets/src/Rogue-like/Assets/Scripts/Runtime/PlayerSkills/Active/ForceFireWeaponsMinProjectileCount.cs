/*
 * Narrows force-firing to weapons whose floored projectile count reaches
 * `_minimalProjectileCount`. It also keeps a projectile-reducing modifier from taking a fired
 * weapon below that minimum. AquireDamage repeats the base selection loop with the extra
 * projectile check, and `OnPreForceShoot` adjusts the projectile modifier per weapon. The tooltip
 * appends the minimum requirement after the base modifier text.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;

public class ForceFireWeaponsMinProjectileCount : ForceFireWeapons
{
  [Header("ProjectileParameters")]
  [SerializeField]
  private LocalizedString _minimalProjectileHeader = null;
  [SerializeField]
  private int _minimalProjectileCount = 1;


  public override void AquireDamage(Vector2 target, Transform hero, UnityAction<PlayerActive, ManuallyInitialized> callback)
  {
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
      // A weapon failing the projectile check is not counted in `affected`, so the run-stat latch
      // below needs every shape cell to pass it.
      if (index >= 0 && Skills.ActiveWeapons[index] != null && Skills.ActiveWeapons[index].WeaponTags.HasFlag(_weaponsTagsToActivate) && HasRequiredAmountOfProjectiles(Skills.ActiveWeapons[index]))
      {
        Skills.ActiveWeapons[index].OnPreShoot += OnPreForceShoot;
        Skills.ActiveWeapons[index].OnPostShoot += UnsubscribeShoot;
        Skills.ActiveWeapons[index].AquireDamage(target, hero, callback);
        affected++;
      }
    }
    if (affected == _shapeIndices.Count && !_hitThisRun)
    {
      _runStatTracker.SetFloat(_maxUsesKey, 1);
      _hitThisRun = true;
    }
  }

  private bool HasRequiredAmountOfProjectiles(PlayerActive active)
  {
    var val = active.GetStat(EWeaponStatType.ProjectileCount);
    // A missing stat fails the check, and the count is floored: 2.7 projectiles against a minimum
    // of 3 fails.
    if (val == null || Mathf.FloorToInt(val.GetAmount()) < _minimalProjectileCount)
      return false;
    return true;
  }

  protected override void OnPreForceShoot(PlayerActive active, StatModifications<EWeaponStatType> statChanges)
  {
    // Stays -1 unless the modifier would push the projectile count below the minimum; it then
    // holds the shortfall.
    int amount = -1;
    if (_shootModifiers.ContainsKey(EWeaponStatType.ProjectileCount))
    {
      var val = active.GetStat(EWeaponStatType.ProjectileCount);
      if (val != null && Mathf.FloorToInt(val.GetAmount()) >= _minimalProjectileCount)
      {
        val.UpdateAmount(_shootModifiers[EWeaponStatType.ProjectileCount]);
        if (Mathf.FloorToInt(val.GetAmount()) < _minimalProjectileCount)
        {
          // Example with a flat modifier: 3 projectiles, minimum 2, modifier -2 gives 1, so the
          // shortfall is 1.
          amount = _minimalProjectileCount - Mathf.FloorToInt(val.GetAmount());
        }
      }
    }

    foreach (var val in _shootModifiers)
    {
      if (val.Key == EWeaponStatType.ProjectileCount && amount > 0)
      {
        BaseStatUpgrade copy = new BaseStatUpgrade(val.Value);
        // The shortfall is added to a copy, so a flat -2 becomes -1 and the shot keeps exactly the
        // minimum of 2. The stored modifier is left unchanged.
        copy.UpdateAmount(EValueScalingMethod.Additive, amount, true);
        statChanges.UpdateStat(val.Key, copy); //Assume it's Flat
      }
      else
      {
        statChanges.UpdateStat(val.Key, val.Value);
      }
    }
  }

  public override string GetStatsDescription(bool applyPlayerStats = true, ERarity rarity = ERarity.Common)
  {
    var text = base.GetStatsDescription(applyPlayerStats, rarity);
    string minProjText = string.Empty;
    // The ProjectileCount parameter is set to the minimum count, so the shared projectile-count
    // string shows the requirement.
    GameDataTouchpoint.Instance.LocalizationParameterManager.SetParameterValue(EWeaponStatType.ProjectileCount.ToString(), PlayerSkill.DisplayStringForWeaponType(EWeaponStatType.ProjectileCount, _minimalProjectileCount));

    LocalizedString str = GameDataTouchpoint.Instance.GetStringForWeaponStat(EWeaponStatType.ProjectileCount);
    minProjText = minProjText + str.ToString() + "\n";


    // The header is added only when its term is set. A blank line separates it from the base text
    // when the base text is not empty.
    if (!string.IsNullOrEmpty(minProjText) && !string.IsNullOrEmpty(_minimalProjectileHeader.mTerm))
    {
      minProjText = StringHelper.AddColor(_minimalProjectileHeader.ToString(), "#43d18d") + "\n" + minProjText;
      if (!string.IsNullOrEmpty(text))
      {
        minProjText = "\n" + minProjText;
      }
    }
    return text + minProjText;
  }
}
