using Peldedex;
using UnityEngine;

[CreateAssetMenu(menuName = "Scriptable Objects/Reward/Bit Unlock Reward")]
public class BitUnlockReward : Reward
{
    [SerializeField]
    protected string key = "";

    /// <summary>Sets the bit numbered by the amount to unlock in the flags saved under the key.</summary>
    public override void Unlock()
    {
        if (!SaveData.TryGetInt(key, out int unlockedBits))
        {
            unlockedBits = 0;
        }

        SaveData.SetInt(key, unlockedBits | (1 << _amountToUnlock));
    }
}
