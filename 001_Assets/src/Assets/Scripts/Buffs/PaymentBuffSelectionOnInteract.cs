/*
 * After the base selection, charges or pays the hero for the chosen buff when it is a
 * PaymentInteractionBuff. The currency cost is taken first, then the health cost as true damage,
 * then the currency reward is paid.
 */
using Peldedex.Logs;

public class PaymentBuffSelectionOnInteract : BuffSelectionOnInteract
{
    protected override void SelectBuff(int index)
    {
        base.SelectBuff(index);

        PaymentInteractionBuff paymentBuff = _selectedBuff as PaymentInteractionBuff;

        // Any other buff type logs an error and nothing is charged.
        if(paymentBuff == null)
        {
            Log.PostError("Payment buff interaction had an incorrect interaction buff type.");
            return;
        }

        if(paymentBuff.CurrencySpent > 0)
        {
            Hero.Instance.HeroXPController.ChangeCurrency(-paymentBuff.CurrencySpent);
        }

        if(paymentBuff.HealthSpent > 0)
        {
            Hero.Instance.HeroHealth.TakeTrueDamage(paymentBuff.HealthSpent, false, null);
        }

        if(paymentBuff.CurrencyRewarded > 0)
        {
            Hero.Instance.HeroXPController.ChangeCurrency(paymentBuff.CurrencyRewarded);
        }
    }
}
