/*
 * Supplies a WeaponBuff on the same object with extra stat changes, scaled by how many weapons and
 * passives carry the required tags. It does so through OnPreLink, which runs before the buff
 * applies its own changes.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(WeaponBuff))]
public class ImproveBuffsCollectionBased : SerializedMonoBehaviour
{
    [SerializeField]
    private EPlayerWeaponTags _requiredTags;
    [SerializeField]
    protected Dictionary<EWeaponStatType, BaseStatUpgrade> _buffChanges = new Dictionary<EWeaponStatType, BaseStatUpgrade>();
    private WeaponBuff _weaponBuff;

    private void Awake()
    {
        _weaponBuff = GetComponent<WeaponBuff>();
        _weaponBuff.OnPreLink += OnPreLink;
    }

    private void OnDestroy()
    {
        // Unhooks the handler so the WeaponBuff no longer calls into this component.
        _weaponBuff.OnPreLink -= OnPreLink;
    }

    private void OnPreLink(StatModifications<EWeaponStatType> statChanges)
    {
        var totalAmount = _weaponBuff.PlayerSkills.GetAmountOfWeaponsWithTags(_requiredTags) + _weaponBuff.PlayerSkills.GetAmountOfPassivesWithTags(_requiredTags);
        foreach (var changes in _buffChanges)
        {
            var change = changes.Value;
            // Example: base 5, multiplier 1.1 and three tagged items give +15, ×1.3 and three
            // times the added multiplier. Zero items give the neutral 0, 1, 0.
            statChanges.UpdateStat(changes.Key, new BaseStatUpgrade(change.BaseAmount * totalAmount, 1 + (change.MultiplyAmount - 1) * totalAmount, change.AdditiveMultiplyAmount * totalAmount));
        }
    }
}
