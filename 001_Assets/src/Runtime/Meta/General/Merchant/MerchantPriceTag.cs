/*
 * Shows one price in the starting colour when the player can afford it and in the disabled colour
 * when not; Merchant calls Initialize on every hover.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MerchantPriceTag : MonoBehaviour
{
    [SerializeField] private TMP_Text _price = null;
    [SerializeField] private Color _startingColour = Color.white;
    [SerializeField] private Color _disabledColour = Color.red;

    public void Initialize(int price, bool canBuy)
    {
        _price.text = price.ToString();

        if (canBuy)
        {
            _price.color = _startingColour;
        }
        else
        {
            _price.color = _disabledColour;
        }
    }
}
