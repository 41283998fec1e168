/*
 * Shows one broker order, a fixed amount of one drop type next to an old and a new price, and lets
 * the player buy it once. Initialize fills the texts, icon and localized name from _dropsInfo,
 * subscribes to Currency changes to mark the slot buyable or not, and activates the slot.
 * OrderItem charges the new price, adds the amount to the drop's statistic, removes this order's
 * entry from the saved OrderPrices string and hides the slot. A static event announces each
 * purchase to other listeners.
 */
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using Peldedex;
using Peldedex.Achievements;

using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Rendering;
using FMODUnity;
using Peldedex.UI;
using I2.Loc;


[RequireComponent(typeof(UIButton))]
public class BrokerOrderItemSlot : SerializedMonoBehaviour
{
    public delegate void UpdateOrdersEvent();
    /// <summary>
    /// Static, so one subscription hears purchases from every order slot; it is invoked before the
    /// currency is deducted.
    /// </summary>
    public static UpdateOrdersEvent OnUpdateOrders;

    [SerializeField] Image _icon;
    [SerializeField] TMP_Text _itemNameText;
    [SerializeField] Localize _itemName;
    [SerializeField] TMP_Text _amountText;
    [SerializeField] TMP_Text _oldPriceText;
    [SerializeField] TMP_Text _newPriceText;
    [SerializeField] Color _disabledColor = Color.red;
    [SerializeField] Color _disabledColorGrey = Color.grey;
    [SerializeField] Color _enabledColorWhite = Color.white;
    [SerializeField] EventReference _disabledInteractSFX;
    [SerializeField] EventReference _enabledInteractSFX;

    /// <summary>
    /// Must contain an entry for every drop type passed to Initialize; a missing key makes the
    /// dictionary lookup throw.
    /// </summary>
    [SerializeField] Dictionary<EDropType, DropInformation> _dropsInfo = new Dictionary<EDropType, DropInformation>();
    [SerializeField] Image _backImage;
    [SerializeField] Sprite _buySpriteDefault;
    [SerializeField] Sprite _noBuySpriteDefault;
    [Header("Buyable SpriteStates")]
    [SerializeField] SpriteState _buyableSpriteState;
    [Header("Non-Buyable SpriteStates")]
    [SerializeField] SpriteState _notBuyableSpriteState;

    private EDropType _linkedType;
    private int _price;
    private int _amount;
    private UIButton _linkedButton;
    private TrackedStat _currencyStat;
    private bool _canPurchase;
    private Color _startColor;

    /// <summary>
    /// This slot's entry in the saved OrderPrices string, compared exactly when the order is
    /// bought.
    /// </summary>
    private string _orderString = string.Empty;

    private void OnDestroy()
    {
        if (_currencyStat != null)
        {
            _currencyStat.OnStatChanged -= UpdateInteractable;
        }
    }

    /// <summary>
    /// The whole order is one sale: _price is charged once for amount items. Re-initializing
    /// removes the previous Currency handler before adding a new one.
    /// </summary>
    public void Initialize(int oldPrice, int newPrice, float time, int amount, EDropType dropType, string fullOrderString)
    {
        _linkedButton = GetComponent<UIButton>();

        _linkedType = dropType;
        _price = newPrice;
        _amount = amount;

        _oldPriceText.text = oldPrice.ToString();
        _newPriceText.text = newPrice.ToString();
        _amountText.text = string.Format("x{0}", amount);
        // The text's current colour becomes the buyable colour that UpdateInteractable restores.
        _startColor = _newPriceText.color;

        _itemName.SetTerm(_dropsInfo[dropType].DropName.mTerm);
        _icon.sprite = _dropsInfo[dropType].Icon;

        if (_currencyStat != null)
        {
            _currencyStat.OnStatChanged -= UpdateInteractable;
        }

        if (Stats.Instance.TryGetStat("Currency", out _currencyStat))
        {
            _currencyStat.OnStatChanged += UpdateInteractable;
        }

        UpdateInteractable(_currencyStat.ValueReached);

        gameObject.SetActive(true);
        _orderString = fullOrderString;
    }

    public void OrderItem()
    {
        if (_canPurchase == false)
        {
            if (!_disabledInteractSFX.IsNull)
            {
                RuntimeManager.PlayOneShot(_disabledInteractSFX);
            }
            return;
        }

        if (!_enabledInteractSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(_enabledInteractSFX);
        }

        OnUpdateOrders?.Invoke();

        _currencyStat.ValueReached -= _price;

        StatisticsHelper.AddInt(GetDropKey(_linkedType), _amount, true);
        StatisticsHelper.AddInt("BrokerOrdersBought", 1, true);

        // OrderPrices holds orders joined by '-'; every entry equal to _orderString is dropped and
        // the rest are rejoined. Example: "a-b-c" with order "b" becomes "a-c". When nothing is
        // saved, the string is left as it is.
        string existingOrders = SaveData.GetString("OrderPrices");

        if (!string.IsNullOrEmpty(existingOrders))
        {
            var stringSplit = existingOrders.Split("-");

            List<string> newList = new List<string>(stringSplit);

            string newValue = string.Empty;

            foreach (var item in newList)
            {
                if (item == _orderString)
                {
                    continue;
                }

                if (newValue == string.Empty)
                {
                    newValue += item;
                }
                else
                {
                    newValue = $"{newValue}-{item}";
                }
            }

            SaveData.SetString("OrderPrices", newValue);
        }

        // Hidden rather than destroyed; Initialize sets the object active again.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Buyable when the currency covers the whole order price. Only the colours, sprites and
    /// _canPurchase change; the button is not disabled here, so OrderItem turns down unaffordable
    /// clicks.
    /// </summary>
    private void UpdateInteractable(int newCurrency)
    {
        if (newCurrency < _price)
        {
            _canPurchase = false;
            _newPriceText.color = _disabledColor;
            _backImage.sprite = _noBuySpriteDefault;

            _linkedButton.Button.spriteState = _notBuyableSpriteState; ;
            _icon.color = _disabledColorGrey;
            _itemNameText.color = _disabledColorGrey;
            _amountText.color = _disabledColorGrey;
        }
        else
        {
            _canPurchase = true;
            _newPriceText.color = _startColor;
            _backImage.sprite = _buySpriteDefault;

            _linkedButton.Button.spriteState = _buyableSpriteState;
            _icon.color = _enabledColorWhite;
            _itemNameText.color = _enabledColorWhite;
            _amountText.color = _enabledColorWhite;
        }
    }

    /// <summary>
    /// Maps the drop type to its statistic key; any other type yields an empty key.
    /// </summary>
    private string GetDropKey(EDropType dropType)
    {
        switch (dropType)
        {
            case EDropType.BassExtract:
                return "BassExtract";
            case EDropType.RhythmPowder:
                return "RhythmPowder";
            case EDropType.ScreamEssence: 
                return "ScreamEssence";
            case EDropType.ShreddingOil:
                return "ShreddingOil";

            default: return string.Empty; 
        }
    }
}
