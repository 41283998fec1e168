/*
 * Adds a merchant tier to save data: it appends this reward's item IDs to the saved
 * "MerchantItems" list, raises "MerchantTier" to _amountToUnlock, and sets the flag named by
 * _hubUnlock to true.
 */
using Peldedex;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Scriptable Objects/Reward/Merchant tier Reward")]
public class MerchantTierReward : Reward
{
    [SerializeField]
    private string _hubUnlock = "";
    [SerializeField]
    [Merchant]
    private List<int> _merchantItems = new();

    public override void Unlock()
    {
        string merchantItems = SaveData.GetString("MerchantItems");
        // IDs are appended in list order and joined with dashes. For example, stored "3-5" with
        // items [7, 9] becomes "3-5-7-9".
        foreach (var itemID in _merchantItems)
        {
            // When nothing is stored yet, the first ID is written without a leading dash.
            if (merchantItems == string.Empty)
            {
                merchantItems = itemID.ToString();
            }
            else
            {
                merchantItems += "-" + itemID.ToString();
            }
        }
        SaveData.SetString("MerchantItems", merchantItems);

        // The tier only ever rises. A saved 2 with _amountToUnlock 3 becomes 3, while
        // _amountToUnlock 1 leaves it at 2.
        if (SaveData.TryGetInt("MerchantTier", out int tier))
        {
            if (this._amountToUnlock > tier)
            {
                SaveData.SetInt("MerchantTier", this._amountToUnlock);

            }
        }
        else
        {
            SaveData.SetInt("MerchantTier", this._amountToUnlock);
        }

        SaveData.SetBool(_hubUnlock, true);
    }
}
