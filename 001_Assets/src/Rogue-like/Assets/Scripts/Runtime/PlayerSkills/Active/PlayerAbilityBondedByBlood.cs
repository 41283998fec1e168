/*
 * Applies the net of the skill's healing and damage stats to the hero on each use. Both stats
 * include the dynamic buffs filled by `OnPreShoot` in the base call, so that call must come first.
 * The hero's health is captured in `Awake`, and without it the skill does nothing beyond the base
 * call.
 */
using UnityEngine;
using UnityEngine.Events;

public class PlayerAbilityBondedByBlood : PlayerActive
{
  private HeroHealth _linkedHealth;
  protected override void Awake()
  {
    base.Awake();
    if (Hero.Instance != null && Hero.Instance.HeroHealth != null)
    {
      _linkedHealth = Hero.Instance.HeroHealth;
    }
  }
  public override void AquireDamage(Vector2 target, Transform hero, UnityAction<PlayerActive, ManuallyInitialized> callback)
  {
    base.AquireDamage(target, hero, callback);
    OnUse?.Invoke(null, hero.position, Quaternion.identity);
    if (_linkedHealth != null && _stats != null && _dynamicStatBuffs != null)
    {
      var buffAmount = (_stats.GetBuffedStat(EWeaponStatType.Healing) + _dynamicStatBuffs.GetStat(EWeaponStatType.Healing)).GetAmount();
      buffAmount -= (_stats.GetBuffedStat(EWeaponStatType.Damage) + _dynamicStatBuffs.GetStat(EWeaponStatType.Damage)).GetAmount();
      // Example: healing 10 and damage 4 heals 6, while healing 3 and damage 8 deals 5 true
      // damage. A net of exactly zero takes the damage branch with 0.
      if (buffAmount > 0)
      {
        _linkedHealth.DoHeal(buffAmount);
      }
      else
      {
        _linkedHealth.TakeTrueDamage(-buffAmount, false, gameObject);
      }
    }
  }
}
