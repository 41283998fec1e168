/*
 * An interaction buff with a price: a currency cost, a health cost and a currency reward. These
 * are described ahead of the stat changes, and CanBeChosen checks them against the hero's current
 * currency and health.
 */
using I2.Loc;
using Peldedex;
using UnityEngine;

public class PaymentInteractionBuff : InteractionBuff
{
    [Header("Currency parameters")]
    [SerializeField] private LocalizedString _currencyCostString;
    [SerializeField] private LocalizedString _healthCostString;
    [SerializeField] private int _currencyRewarded;
    [SerializeField] private int _healthSpent;
    [SerializeField] private int _currencySpent;

    public int CurrencyRewarded => _currencyRewarded;
    public int HealthSpent => _healthSpent;
    public int CurrencySpent => _currencySpent;

    public override string GetModificationString()
    {
        var masterLocManager = GameDataTouchpoint.Instance.LocalizationParameterManager;

        string desc = string.Empty;

        if(_currencySpent > 0)
        {
            // Costs are shown negated: a cost of 50 is formatted as -50 into the cost text. The
            // reward reuses the currency text with a plus sign.
            desc += string.Format((string)_currencyCostString, (-_currencySpent).ToString(StringHelper.Culture));
        }
        if(_healthSpent > 0)
        {
            if(!string.IsNullOrEmpty(desc))
            {
                desc += ", ";
            }
            desc += string.Format((string) _healthCostString, (-_healthSpent).ToString(StringHelper.Culture));
        }
        if(_currencyRewarded > 0)
        {
            if (!string.IsNullOrEmpty(desc))
            {
                desc += ", ";
            }
            desc += string.Format((string) _currencyCostString, "+" + _currencyRewarded.ToString(StringHelper.Culture));
        }

        // The base stat descriptions follow the cost parts, joined with a comma and a space.
        string additionalDesc = base.GetModificationString();
        if(!string.IsNullOrEmpty(additionalDesc))
        {
            if (!string.IsNullOrEmpty(desc))
            {
                desc += ", ";
            }

            desc += additionalDesc;
        }

        return desc;
    }

    public override bool CanBeChosen()
    {
        // A cost of zero or less is ignored. Otherwise the hero needs at least that much, so a
        // health cost of 20 passes at exactly 20 health.
        if(base.CanBeChosen() 
           && (_currencySpent <= 0 || Hero.Instance.HeroXPController.GetNewCurrency(ECurrencyType.Currency) >= _currencySpent) 
           && (_healthSpent <= 0 || Hero.Instance.HeroHealth.CurrentHealth >= _healthSpent))
        {
            return true;
        }

        return false;
    }
}
