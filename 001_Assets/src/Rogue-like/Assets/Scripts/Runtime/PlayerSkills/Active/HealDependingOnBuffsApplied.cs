/*
 * Heals the hero on each use by the skill's healing stat times the total application count
 * reported by its buff appliers. The count is recomputed on every `OnPostWeaponsEquiped` event and
 * stays 0 until the first one. It stays 0 for good when no hero exists at `Start`.
 */
using UnityEngine;
using UnityEngine.Events;

public class HealDependingOnBuffsApplied : PlayerActive
{
  private int _amountOfApplications = 0;
  private HeroHealth _health;
  void Start()
  {
    if (Hero.Instance != null)
    {
      Hero.Instance.PlayerSkills.OnPostWeaponsEquiped += OnWeaponsEquipped;
      _health = Hero.Instance.HeroHealth;
    }
  }

  private void OnDestroy()
  {
    if (Hero.Instance != null)
    {
      Hero.Instance.PlayerSkills.OnPostWeaponsEquiped -= OnWeaponsEquipped;
    }
  }

  private void OnWeaponsEquipped()
  {
    // The count is reset before summing so repeated equip events don't accumulate.
    _amountOfApplications = 0;
    foreach (IApplyBuffs buff in _buffAppliers)
    {
      _amountOfApplications += buff.GetAmountOfApplications();
    }
  }
  public override void AquireDamage(Vector2 target, Transform hero, UnityAction<PlayerActive, ManuallyInitialized> callback)
  {
    base.AquireDamage(target, hero, callback);

    float amount = (_stats.GetBuffedStat(EWeaponStatType.Healing) + _dynamicStatBuffs.GetStat(EWeaponStatType.Healing)).GetAmount();
    // Example: healing 5 with 3 applications heals 15. With a zero count there is no heal.
    amount *= _amountOfApplications;
    if (amount != 0 && _health != null)
    {
      _health.DoHeal(amount);
    }
  }
}
