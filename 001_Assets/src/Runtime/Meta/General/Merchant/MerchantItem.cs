/*
 * One purchasable merchant entry: its costs per statistic, its reward, description and shop
 * category, and an optional prerequisite item. Purchases are saved as a dash-separated list of ids
 * under a single key. IsBought searches that list, while Buy subtracts the costs, unlocks the
 * reward and appends the id.
 */
using System.Collections.Generic;
using I2.Loc;
using Peldedex;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.AddressableAssets;

[CreateAssetMenu(menuName = "Scriptable Objects/Merchant/item")]
public class MerchantItem : SerializedScriptableObject
{
    private const string PURCHASED_ITEMS_KEY = "MerchantPurchased";
    private const string SEPERATOR = "-";

    /// <summary>
    /// Ids are matched as strings against saved lists, so two items sharing an id would read as
    /// bought together.
    /// </summary>
    [SerializeField] public int Id { get; private set; } = -1;

    [SerializeField] private Reward _reward = null;
    [SerializeField] private LocalizedString _description = null;

    /// <summary>
    /// When set, this item's button is shown only after that other item has been bought.
    /// </summary>
    [SerializeField] private MerchantItem _itemToBuyBeforeVisible = null;

    [SerializeField] private Dictionary<EStatistic, int> _costs = new();

    [SerializeField] private EMerchantCategory _categories = EMerchantCategory.None;



    public LocalizedString Description => _description;
    public Reward Reward => _reward;
    public MerchantItem ItemToBuyBeforeVisible => _itemToBuyBeforeVisible;
    public Dictionary<EStatistic, int> Costs => _costs;
    public EMerchantCategory Categories => _categories;

    public bool CanBuy()
    {
        bool canBuy = true;

        foreach (KeyValuePair<EStatistic, int> cost in _costs)
        {
            // A statistic with no saved value counts as unaffordable; an item with no costs can
            // always be bought.
            if (!StatisticsHelper.TryGetInt(Quest.GetKeyFromStatistic(cost.Key), out int currAmount) || currAmount < cost.Value)
            {
                canBuy = false;
            }
        }

        return canBuy;
    }

    public bool IsBought()
    {
        string purchasedItemString = SaveData.GetString(PURCHASED_ITEMS_KEY);

        if (string.IsNullOrEmpty(purchasedItemString))
        {
            return false;
        }

        List<string> bossesSeenList = new(purchasedItemString.Split(SEPERATOR));

        foreach (string stringId in bossesSeenList)
        {
            // For example, a saved 2-7 marks items 2 and 7 as bought, but not item 27.
            if (stringId == Id.ToString())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Buy checks neither affordability nor ownership; MerchantShopButton.BuyItem checks both
    /// before calling it.
    /// </summary>
    public void Buy()
    {
        foreach (KeyValuePair<EStatistic, int> cost in _costs)
        {
            // Each cost is subtracted as a negative addition, so a cost of 50 adds -50.
            StatisticsHelper.AddInt(Quest.GetKeyFromStatistic(cost.Key), -cost.Value);
        }

        StatisticsHelper.AddInt("ShopUpgradesBought", 1);

        _reward.Unlock();

        string purchasedItemString = SaveData.GetString(PURCHASED_ITEMS_KEY);

        if (purchasedItemString == string.Empty)
        {
            purchasedItemString = Id.ToString();
        }
        else
        {
            // Appends with the separator, so buying item 9 after 2-7 saves 2-7-9.
            purchasedItemString = purchasedItemString + SEPERATOR + Id.ToString();
        }


        SaveData.SetString(PURCHASED_ITEMS_KEY, purchasedItemString);
    }
}
