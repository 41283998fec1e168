/*
 * Weapon asset linking a weapon type, its hero PlayerActive, an addressable reference and a
 * minimal rarity that defaults to Common.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

[CreateAssetMenu]
public class WeaponSO : ScriptableObject
{
    public EPlayerWeaponType weaponType;
    public PlayerActive heroWeapon;
    public AssetReference weaponReference;
    public ERarity MinimalRarity = ERarity.Common;
}
