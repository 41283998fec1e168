/*
 * Makes a skill cost a share of newly gained currencies each time it fires. For each listed
 * currency, the amount from `GetNewCurrency` is multiplied by `_percentileCost` and rounded up.
 * Regular currency is taken through `ChangeCurrency` and counted in a statistic, while meta
 * currencies are mapped to a drop type and taken through `ChangeMeta`.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PaidPlayerActive : PlayerActive
{
  [Space]
  [Header("Paid options")]
  [SerializeField]
  [Range(0, 100)]
  private float _percentileCost = 0.01f;
  [SerializeField]
  private List<ECurrencyType> _currenciesToPay = new List<ECurrencyType>();

  private HeroXPController _linkedController;
  private void Start()
  {
    if (Hero.Instance != null)
    {
      _linkedController = Hero.Instance.HeroXPController;
    }
  }

  public override void AquireDamage(Vector2 target, Transform hero, UnityAction<PlayerActive, ManuallyInitialized> callback)
  {
    base.AquireDamage(target, hero, callback);
    // Without a linked controller nothing is paid, and `OnUse` is not raised either.
    if (_linkedController == null)
      return;

    foreach (var val in _currenciesToPay)
    {
      int amount = _linkedController.GetNewCurrency(val);

      if (val == ECurrencyType.Currency && amount > 0)
      {
        // Rounding up makes any positive amount cost at least 1 while the cost is above zero; for
        // example, 250 × 0.01 = 2.5 takes 3.
        int amountToTake = Mathf.CeilToInt(amount * _percentileCost);
        StatisticsHelper.AddInt("SeeingRedLostCurrency", amountToTake, true);
        _linkedController.ChangeCurrency(-amountToTake);
      }
      else if (val != ECurrencyType.Currency && amount > 0)
      {
        _linkedController.ChangeMeta(CurrencyToDropType(val), -Mathf.CeilToInt(amount * _percentileCost));
      }
    }
    OnUse?.Invoke(null, hero.position, Quaternion.identity);
  }

  /// <summary>
  /// `Invalid` and any unlisted currency map to `EDropType.None`.
  /// </summary>
  public static EDropType CurrencyToDropType(ECurrencyType currencyType)
  {
    switch (currencyType)
    {
      case ECurrencyType.Currency:
        return EDropType.CurrencyMedium;
      case ECurrencyType.MetaBassExtract:
        return EDropType.BassExtract;
      case ECurrencyType.MetaRhythmPowder:
        return EDropType.RhythmPowder;
      case ECurrencyType.MetaScreamEssence:
        return EDropType.ScreamEssence;
      case ECurrencyType.MetaShreddingOil:
        return EDropType.ShreddingOil;
      case ECurrencyType.Invalid:
      default:
        return EDropType.None;
    }
  }
}
