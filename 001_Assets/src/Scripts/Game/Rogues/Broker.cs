/*
 * Runs a trading shop whose buy, sell and order offers are rerolled on a countdown of _refreshTime
 * seconds that keeps running while the scene is closed. Awake restores the remaining time from
 * SaveData, subtracts the real UTC time elapsed since OnDestroy saved it, and either rerolls
 * through RefreshShop or rebuilds the slots from the saved price strings through
 * SetupShopFromSave. Update counts down and rerolls at zero. Prices are stored as strings joined
 * by '-', each order being four '+'-joined fields, and order slots are valued from _buyingPrices,
 * so buy prices are filled before orders in both paths.
 */
using DG.Tweening.Plugins.Core.PathCore;
using Peldedex;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class Broker : MonoBehaviour
{
    public const string BROKER_INTERNAL_TIME_KEY = "BrokerTime";
    public const string BROKER_LAST_OPENED_TIME_KEY = "LastOpenedTime";
    public const string BUY_PRICES_KEY = "BuyPrices";
    public const string SELL_PRICES_KEY = "SellPrices";
    public const string ORDERS_PRICES_KEY = "OrderPrices";
    public const string ORDERS_INFO_KEY = "OrderInfo";
    public const string SEPERATOR = "-";
    public const string ORDER_SEPERATOR = "+";

    [Header("Broker")]
    [SerializeField] private TMP_Text _timeText;
    [SerializeField] private float _refreshTime = 1200;

    [Header("Buying items")]
    [SerializeField] private List<BrokerBuyItemSlot> _buyItems = new List<BrokerBuyItemSlot>();
    /// <summary>
    /// Maps slot index to drop type: index i here, in _buyItems, _baseBuyPrices and _buyingPrices
    /// all refer to the same drop type, which GetPriceFromDropType relies on; order rolls also
    /// index _baseOrderPrices with it.
    /// </summary>
    [SerializeField] private List<EDropType> _dropBuyingOrder = new List<EDropType>();
    [SerializeField] private List<int> _baseBuyPrices = new List<int>();
    /// <summary>
    /// x and y bound a random multiplier on base prices; e.g. (0.8, 1.2) can turn a base of 100
    /// into any price from 80 to 120.
    /// </summary>
    [SerializeField] private Vector2 _buyPercentageRange = Vector2.zero;

    [Header("Selling items")]
    [SerializeField] private List<BrokerSellItemSlot> _sellItems = new List<BrokerSellItemSlot>();
    [SerializeField] private List<int> _baseSellPrices = new List<int>();
    [SerializeField] private Vector2 _sellPercentageRange = Vector2.zero;

    [Header("Order items")]
    [SerializeField] private List<BrokerOrderItemSlot> _orderItems = new List<BrokerOrderItemSlot>();
    [SerializeField] private List<int> _baseOrderPrices = new List<int>();
    [SerializeField] private int _timePerItem = 60;
    [SerializeField] private Vector2 _orderPercentageRange = Vector2.zero;
    /// <summary>
    /// These go to the int overload of Random.Range, which excludes the upper bound: an
    /// _ordersRange of (1, 4) yields 1 to 3 orders.
    /// </summary>
    [SerializeField] private Vector2Int _orderAmountRange = Vector2Int.zero;
    [SerializeField] private Vector2Int _ordersRange = Vector2Int.zero;

    /// <summary>
    /// Current buy price per index of _dropBuyingOrder, rebuilt on every refresh or load; order
    /// valuation reads it.
    /// </summary>
    private List<int> _buyingPrices = new List<int>();

    private float _currentTime;

    private void Awake()
    {
        // No saved timer means a first visit: start a full period and roll fresh offers.
        if (!SaveData.TryGetFloat(BROKER_INTERNAL_TIME_KEY, out _currentTime))
        {
            _currentTime = _refreshTime;
            RefreshShop();
        }
        else
        {
            string lastTimeString = SaveData.GetString(BROKER_LAST_OPENED_TIME_KEY);

            if (!string.IsNullOrEmpty(lastTimeString) && DateTime.TryParse(lastTimeString, out DateTime lastTime))
            {
                TimeSpan timePassed = DateTime.UtcNow - lastTime;
                // Time spent outside the scene counts down the timer; an unparsable timestamp
                // leaves it unchanged.
                _currentTime -= (float)timePassed.TotalSeconds;
            }

            if (_currentTime <= 0)
            {
                RefreshShop();
                // Carries the overshoot into the new period: with _refreshTime 1200, 300 s left
                // and 1000 s elapsed, the timer is -700, so it becomes 1200 - 700 % 1200 = 500.
                // Only one reroll happens however many periods were missed.
                _currentTime = _refreshTime - Math.Abs(_currentTime) % _refreshTime;
            }
            else
            {
                SetupShopFromSave();
            }
        }

        TimeSpan timeShown = TimeSpan.FromSeconds(_currentTime);
        // Only the Minutes and Seconds components are formatted, as mm:ss.
        _timeText.text = string.Format("{0:D2}:{1:D2}", timeShown.Minutes, timeShown.Seconds);
    }

    private void Update()
    {
        // The countdown only runs while time remains positive.
        if (_currentTime > 0)
        {
            _currentTime -= Time.deltaTime;
            if (_currentTime < 0)
            {
                RefreshShop();
                // Unlike Awake, no overshoot carries over here; the new period starts full.
                _currentTime = _refreshTime;
            }

            TimeSpan timeShown = TimeSpan.FromSeconds(_currentTime);
            _timeText.text = string.Format("{0:D2}:{1:D2}", timeShown.Minutes, timeShown.Seconds);
        }
    }

    private void OnDestroy()
    {
        SaveData.SetFloat(BROKER_INTERNAL_TIME_KEY, _currentTime);
        // Timer and UTC stamp are saved together; Awake needs both to compute elapsed time.
        SaveData.SetString(BROKER_LAST_OPENED_TIME_KEY, DateTime.UtcNow.ToString());
    }

    private void SetupShopFromSave()
    {
        // Prices are read by slot index, so the saved string must hold at least one entry per
        // slot; _buyingPrices is filled here for the order valuation below.
        List<string> buyPricesSerialized = new List<string>(SaveData.GetString(BUY_PRICES_KEY).Split(SEPERATOR, StringSplitOptions.None));
        for (int i = 0, count = _buyItems.Count; i < count; i++)
        {
            int price = int.Parse(buyPricesSerialized[i]);
            _buyItems[i].Initialize(price);

            _buyingPrices.Add(price);
        }

        List<string> sellPricesSerialized = new List<string>(SaveData.GetString(SELL_PRICES_KEY).Split(SEPERATOR, StringSplitOptions.None));
        for (int i = 0, count = _sellItems.Count; i < count; i++)
        {
            int price = int.Parse(sellPricesSerialized[i]);
            _sellItems[i].Initialize(price);
        }

        string orderSerialized = SaveData.GetString(ORDERS_PRICES_KEY);

        int index = 0;
        if (!string.IsNullOrEmpty(orderSerialized))
        {
            List<string> orderPricesSerialized = new List<string>(orderSerialized.Split(SEPERATOR, StringSplitOptions.None));

            foreach (string orderString in orderPricesSerialized)
            {
                // Fields are total reward, total time, amount and drop type as an int, in the
                // order CreateOrder writes them; the first Initialize argument is recomputed from
                // current buy prices rather than stored.
                List<string> info = new List<string>(orderString.Split(ORDER_SEPERATOR, StringSplitOptions.None));

                _orderItems[index].Initialize(
                    GetPriceFromDropType((EDropType)int.Parse(info[3])) * int.Parse(info[2]),
                    int.Parse(info[0]),
                    float.Parse(info[1]),
                    int.Parse(info[2]),
                    (EDropType)int.Parse(info[3]),
                    orderString);

                index++;
            }
        }

        // Slots beyond the saved order count are hidden.
        for (int i = index, count = _orderItems.Count; i < count; i++)
        {
            _orderItems[i].gameObject.SetActive(false);
        }
    }

    private void RefreshShop()
    {
        // Cleared so the Add calls below leave exactly one price per buy slot.
        _buyingPrices.Clear();

        string buyPricesSeraliazed = string.Empty;

        for (int i = 0; i < _buyItems.Count; i++)
        {
            // _baseBuyPrices needs an entry for every buy slot.
            int price = GetRandomBuyPrice(_baseBuyPrices[i], _buyPercentageRange);
            _buyItems[i].Initialize(price);

            // The separator goes only between entries, e.g. prices 95, 120 and 40 serialize as
            // 95-120-40.
            if (buyPricesSeraliazed == string.Empty)
            {
                buyPricesSeraliazed += price.ToString();
            }
            else
            {
                buyPricesSeraliazed = buyPricesSeraliazed + SEPERATOR + price.ToString();
            }

            _buyingPrices.Add(price);
        }

        SaveData.SetString(BUY_PRICES_KEY, buyPricesSeraliazed);

        string sellPricesSeraliazed = string.Empty;

        for (int i = 0; i < _sellItems.Count; i++)
        {
            // Sell prices use the same random multiplier helper with the sell range.
            int price = GetRandomBuyPrice(_baseSellPrices[i], _sellPercentageRange);
            _sellItems[i].Initialize(price);

            if (sellPricesSeraliazed == string.Empty)
            {
                sellPricesSeraliazed += price.ToString();
            }
            else
            {
                sellPricesSeraliazed = sellPricesSeraliazed + SEPERATOR + price.ToString();
            }
        }

        SaveData.SetString(SELL_PRICES_KEY, sellPricesSeraliazed);

        int orderAmount = UnityEngine.Random.Range(_ordersRange.x, _ordersRange.y);
        string orderPricesSerialized = string.Empty;

        for (int i = 0; i < orderAmount; i++)
        {
            int amount = UnityEngine.Random.Range(_orderAmountRange.x, _orderAmountRange.y);
            // One random index picks the drop type, its base order price and its buying price
            // together.
            int dropItem = UnityEngine.Random.Range(0, _dropBuyingOrder.Count);
            int price = GetRandomBuyPrice(_baseOrderPrices[dropItem], _orderPercentageRange);

            string orderString = CreateOrder(price, amount, dropItem);

            if (orderPricesSerialized == string.Empty)
            {
                orderPricesSerialized += orderString;
            }
            else
            {
                orderPricesSerialized = orderPricesSerialized + SEPERATOR + orderString;
            }

            // Order slot i is filled for each rolled order, so _orderItems needs at least
            // _ordersRange.y - 1 slots.
            _orderItems[i].Initialize(
                GetPriceFromDropType(_dropBuyingOrder[dropItem]) * amount,
                price * amount, 
                _timePerItem * amount, 
                amount,
                _dropBuyingOrder[dropItem], 
                orderString);
        }


        for (int i = orderAmount, count = _orderItems.Count; i < count; i++)
        {
            _orderItems[i].gameObject.SetActive(false);
        }

        SaveData.SetString(ORDERS_PRICES_KEY, orderPricesSerialized);
    }

    private int GetRandomBuyPrice(float basePrice, Vector2 range)
    {
        float randomPercentage = UnityEngine.Random.Range(range.x, range.y);
        // E.g. base 100 and a rolled 0.95 round to 95; the float overload of Random.Range includes
        // both bounds.
        return Mathf.RoundToInt(basePrice * randomPercentage);
    }

    private int GetPriceFromDropType(EDropType dropType)
    {
        // Unknown drop types, and indices with no buying price yet, are valued at 0.
        if (!_dropBuyingOrder.Contains(dropType))
        {
            return 0;
        }

        int index = _dropBuyingOrder.IndexOf(dropType);
        if(index >= _buyingPrices.Count || index < 0)
        {
            return 0;
        }

        return _buyingPrices[index];
    }

    private string CreateOrder(int price, int amount, int dropItem)
    {
        // Example: price 30, amount 4, _timePerItem 60 and drop type value 2 give 120+240+4+2.
        return (price * amount).ToString() + ORDER_SEPERATOR + (_timePerItem * amount).ToString() + ORDER_SEPERATOR + amount.ToString() + ORDER_SEPERATOR + ((int)_dropBuyingOrder[dropItem]).ToString();
    }
}
