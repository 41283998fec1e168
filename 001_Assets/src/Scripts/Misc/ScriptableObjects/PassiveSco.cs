/*
 * Asset-menu ScriptableObject pairing a PlayerPassive with an AssetReference and a minimal rarity
 * that defaults to Common.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

[CreateAssetMenu]
public class PassiveSco : ScriptableObject
{
    public PlayerPassive Passive;
    public AssetReference PassiveAssetReference;
    public ERarity MinimalRarity = ERarity.Common;
}
