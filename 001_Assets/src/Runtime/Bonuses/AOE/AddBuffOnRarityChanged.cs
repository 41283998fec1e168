/*
 * Gives a PlayerActive extra buffs when its rarity changes and writes the preview text of that
 * gain. Awake subscribes to the active's OnRarityChanged and OnDestroy unsubscribes. On each
 * change the new rarity's list of buff-and-upgrade groups is walked, and any buff the active lacks
 * is added with its upgrade. GetDisplayString repeats that choice for text, and AppliesTo matches
 * only the linked active.
 */
using I2.Loc;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

[RequireComponent(typeof(PlayerActive))]
public class AddBuffOnRarityChanged : SerializedMonoBehaviour, IUpgradeStats
{
    private PlayerActive _linkedActive;

    [SerializeField] private Dictionary<ERarity, List<BuffUpgradeGroup>> _buffs = new Dictionary<ERarity, List<BuffUpgradeGroup>>();
    [Header("Display header")]
    [SerializeField] private LocalizedString _displayHeader;

    void Awake()
    {
        _linkedActive = GetComponent<PlayerActive>();
        _linkedActive.OnRarityChanged += OnRarityChanged;
    }

    private void OnRarityChanged(ERarity oldRarity, ERarity newRarity)
    {
        if (_buffs.ContainsKey(newRarity))
        {
            foreach (var buffUpgrade in _buffs[newRarity])
            {
                // Skipping a held buff also skips its upgrade, so a buff present at two rarities
                // is granted and upgraded once.
                if (!_linkedActive.Buffs.Contains(buffUpgrade.Buff)) {
                    _linkedActive.AddBuff(buffUpgrade.Buff);
                    _linkedActive.AddUpgrade(buffUpgrade.Upgrade);
                }
            }
        }
    }

    private void OnDestroy()
    {
        _linkedActive.OnRarityChanged -= OnRarityChanged;
    }

    public Dictionary<EWeaponStatType, BaseUpgrade> GetModifications()
    {
        return null;
    }

    public bool AppliesTo(object possibleTarget)
    {
        return possibleTarget is PlayerActive active && active == _linkedActive;
    }

    public string GetDisplayString(InitialStats a, ERarity oldRarity, ERarity newRarity)
    {
        string baseString = (string)_displayHeader == null ? string.Empty : _displayHeader.ToString();

        if (!_buffs.ContainsKey(newRarity))
        {
            return string.Empty;
        }

        // Coming from Common, every group of the new rarity is described after the header, each
        // with its own upgrade passed in.
        if(oldRarity == ERarity.Common)
        {
            if (_buffs[newRarity].Count == 0)
            {
                return string.Empty;
            }

            foreach (var buffUpgrade in _buffs[newRarity])
            {
                baseString += buffUpgrade.Buff.GetDescriptionString(newRarity, new List<IUpgradeStats>() { buffUpgrade.Upgrade });
            }
            return baseString;
        } else if(_buffs.ContainsKey(oldRarity) && _buffs[newRarity] == _buffs[oldRarity])
        {
            return string.Empty;
        }

        // Otherwise only groups missing from the old rarity's list are described, without
        // upgrades; e.g. old {A, B} and new {A, C} describes just C.
        foreach (var buffUpgrade in _buffs[newRarity])
        {
            if (!_buffs.ContainsKey(oldRarity) || !_buffs[oldRarity].Contains(buffUpgrade))
            {
                baseString += buffUpgrade.Buff.GetDescriptionString(newRarity, null);
            }
        }

        return baseString;
    }

    public bool ShouldAlwaysDisplay()
    {
        return false;
    }
}
