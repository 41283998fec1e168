/*
 * Builds the merchant shop from the saved list of unlocked item ids, with one pooled button per
 * unlocked item placed under the environment, character or sin tab. It also drives the shared
 * description and price-tag display as buttons are hovered. Start collects the buttons through the
 * pool callback and waits until every requested button has registered. It then refreshes each
 * button's bought and visible state, rebuilds the layout and selects the first character button.
 * Any purchase raises MerchantShopButton.OnItemBought, which rechecks visibility and reselects a
 * button in the current tab.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using Peldedex;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Merchant : SerializedMonoBehaviour
{
    public const string MERCHANT_TIER_UNLOCKED = "MerchantTier";
    public const string MERCHANT_UNLOCKED_ITEMS = "MerchantItems";
    /// <summary>
    /// Joins ids in saved lists; for example, the string 3-12 splits into 3 and 12.
    /// </summary>
    public const string SEPERATOR = "-";

    [SerializeField] private MerchantDatabase _merchantDatabase = null;

    [SerializeField] private PoolableObjectReference _merchantButtonPool = null;
    [SerializeField] private Transform _environmentTransform = null;
    [SerializeField] private Transform _characterTransform = null;
    [SerializeField] private Transform _sinTransform = null;
    [SerializeField] private TabSelection _tabSelection = null;

    /// <summary>
    /// One price tag per statistic, each shown only while the hovered item costs that statistic.
    /// </summary>
    [SerializeField] private Dictionary<EStatistic, MerchantPriceTag> _priceTags = new();

    [SerializeField] private Localize _description = null;
    [SerializeField] private TMP_Text _descriptionText = null;

    /// <summary>
    /// The EventSystem that DisableUI turned off, remembered so that EnableUI turns the same one
    /// back on.
    /// </summary>
    private EventSystem _eventSystem = null;
    private List<MerchantShopButton> _createdMerchantItems = new();

    IEnumerator Start()
    {
        // Subscribed before the early exit below, so OnDestroy always has a matching subscription
        // to remove.
        MerchantShopButton.OnItemBought += UpdateSelection;

        string merchantItems = SaveData.GetString(MERCHANT_UNLOCKED_ITEMS);

        if (string.IsNullOrEmpty(merchantItems))
        {
            yield break;
        }

        List<string> unlockedItems = new(merchantItems.Split(SEPERATOR));

        int itemsCreated = 0;

        foreach (MerchantItem item in _merchantDatabase.Items)
        {
            // Ids are compared as whole strings, so id 1 does not match a saved 12.
            if (unlockedItems.Contains(item.Id.ToString()))
            {
                switch (item.Categories)
                {
                    case EMerchantCategory.Environment:

                        PooledObjects.Instance.AcquireObject(_merchantButtonPool, new MerchantButtonContext(gameObject, _environmentTransform, item, HoverItem, UnHoverItem), OnSpawnedMerchantButton);
                        break;

                    case EMerchantCategory.Character:

                        PooledObjects.Instance.AcquireObject(_merchantButtonPool, new MerchantButtonContext(gameObject, _characterTransform, item, HoverItem, UnHoverItem), OnSpawnedMerchantButton);
                        break;

                    case EMerchantCategory.Sin:

                        PooledObjects.Instance.AcquireObject(_merchantButtonPool, new MerchantButtonContext(gameObject, _sinTransform, item, HoverItem, UnHoverItem), OnSpawnedMerchantButton);
                        break;
                }

                // Counts every unlocked item whatever branch ran; the wait below compares this
                // count with the number of buttons registered.
                itemsCreated++;
            }
        }

        // Buttons are added to _createdMerchantItems only by the pool callback, so the loop below
        // waits until every requested button has reported in.
        yield return new WaitUntil(() => itemsCreated == _createdMerchantItems.Count);

        foreach (MerchantShopButton item in _createdMerchantItems)
        {
            // Restores bought styling for items purchased earlier and hides items whose
            // prerequisite is not bought yet.
            item.UpdateBought();
            item.UpdateVisible();
        }

        // Force Rebuild Layout
        if (transform is RectTransform rectTransform)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
            yield return null; // Wait a frame for layout changes to take effect
        }
        if (EventSystem.current != null && _characterTransform.childCount > 0)
        {
            // Starts controller navigation on the first character button once the layout has
            // settled.
            EventSystem.current.SetSelectedGameObject(_characterTransform.GetChild(0).gameObject);
        }
    }

    private void OnDestroy()
    {
        // Turns back on an EventSystem that DisableUI turned off, so destroying the shop does not
        // leave it off.
        EnableUI();
        MerchantShopButton.OnItemBought -= UpdateSelection;
    }

    private void OnSpawnedMerchantButton(ManuallyInitialized manuallyInitialized)
    {
        if (manuallyInitialized.TryGetComponent(out MerchantShopButton shopButton))
        {
            _createdMerchantItems.Add(shopButton);
        }
    }

    private void HoverItem(MerchantItem item)
    {
        _description.SetTerm(item.Description.mTerm);

        if (item.IsBought())
        {
            // A bought item shows only its description; the price tags keep whatever state they
            // had before.
            return;
        }

        foreach (KeyValuePair<EStatistic, MerchantPriceTag> priceTag in _priceTags)
        {
            if (item.Costs.ContainsKey(priceTag.Key))
            {
                // Affordability compares the saved statistic with the cost; for example, 40 owned
                // against a cost of 50 colours the tag as disabled.
                bool canAfford = StatisticsHelper.GetInt(Quest.GetKeyFromStatistic(priceTag.Key)) >= item.Costs[priceTag.Key];
                priceTag.Value.Initialize(item.Costs[priceTag.Key], canAfford);
                priceTag.Value.gameObject.SetActive(true);
            }
            else
            {
                priceTag.Value.gameObject.SetActive(false);
            }
        }
    }

    private void UnHoverItem()
    {
        _descriptionText.text = string.Empty;

        foreach (KeyValuePair<EStatistic, MerchantPriceTag> priceTag in _priceTags)
        {
            priceTag.Value.gameObject.SetActive(false);
        }
    }

    public void DisableUI()
    {
        if (EventSystem.current != null)
        {
            _eventSystem = EventSystem.current;
            _eventSystem.enabled = false;
        }
    }

    public void EnableUI()
    {
        if (_eventSystem != null)
        {
            _eventSystem.enabled = true;
        }
    }

    private void UpdateSelection()
    {
        foreach (MerchantShopButton shopButton in _createdMerchantItems)
        {
            // Every button is rechecked because one purchase can reveal other items that list it
            // as their prerequisite.
            shopButton.UpdateVisible();
        }

        var currTabTransform = _tabSelection.CurrentTab.LinkedContent.transform;
        if (EventSystem.current != null && currTabTransform.childCount > 0)
        {
            // Reselects the first child of the open tab, because UpdateBought has moved the bought
            // button to the end of its list.
            EventSystem.current.SetSelectedGameObject(currTabTransform.GetChild(0).gameObject);
        }
    }
}
