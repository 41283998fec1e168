/*
 * Shows this object for a single merchant tier. It is active when the saved tier equals its own
 * tier or, when no tier is saved, when its tier is 1. It rechecks on every quest unlock event,
 * whichever quest was unlocked.
 */
using Peldedex;
using UnityEngine;

public class MerchantTier : MonoBehaviour
{
    private const int FIRST_UNLOCK_TIER = 1;

    [SerializeField, Range(FIRST_UNLOCK_TIER, 3)] private int _merchantTier = 1;

    private void Start()
    {
        EnableOnMerchantTier();
        Quest.OnQuestUnlocked += UpdateMerchantTier;
    }

    private void OnDestroy()
    {
        Quest.OnQuestUnlocked -= UpdateMerchantTier;
    }

    private void EnableOnMerchantTier()
    {
        if (SaveData.TryGetInt(Merchant.MERCHANT_TIER_UNLOCKED, out int currentTier))
        {
            if (_merchantTier == currentTier)
            {
                gameObject.SetActive(true);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
        else
        {
            if (_merchantTier == FIRST_UNLOCK_TIER)
            {
                gameObject.SetActive(true);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }

    private void UpdateMerchantTier(int questId)
    {
        EnableOnMerchantTier();
    }
}
