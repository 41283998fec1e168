/*
 * Sets the inherited key to "UnlockedSins" before base.Unlock runs, then asks any HubUnlockDisplay
 * in the scene to show its messages.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Scriptable Objects/Reward/Sin Reward")]
public class SinBitUnlockReward : BitUnlockReward
{
    public override void Unlock()
    {
        key = "UnlockedSins";
        base.Unlock();

        HubUnlockDisplay hubUnlockDisplay = FindAnyObjectByType<HubUnlockDisplay>();
        if (hubUnlockDisplay)
        {
            hubUnlockDisplay.TryShowMessages();
        }
    }
}
