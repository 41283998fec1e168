/*
 * Links a weapon buff only to weapons in the shape cells around the owner slot whose tags contain
 * every flag in _weaponTags. Static buffs write their stat changes straight into the matching
 * weapons, merged with any extra changes that OnPreLink listeners collect into _modifiedStats.
 * Dynamic buffs instead subscribe to each matching weapon's pre-shoot event. If no weapon matches,
 * the link is undone.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuffWeaponsWithTags : SubWeaponBuff
{
    [SerializeField]
    private EPlayerWeaponTags _weaponTags;

    public override void LinkToWeapon(PlayerSkills attack, int ownerIndex)
    {
        // Skips an already linked buff or a disabled component.
        if (_linked || !enabled)
        {
            return;
        }

        // Find buff index positions
        _shapeIndices.Clear();

        foreach (var buffShape in _buffShape)
        {
            // Shape offsets become slot indices; a negative index is later skipped as outside the
            // grid.
            int buffIndex = GridPos.GridPosToIndex(ownerIndex, buffShape);
            _shapeIndices.Add(buffIndex);
        }

        // Link up to all relevant weapons
        _modifiedStats.Clear();
        // Listeners such as ImproveBuffsCollectionBased fill _modifiedStats before any change is
        // applied.
        OnPreLink?.Invoke(_modifiedStats);
        _linked = true;

        switch (_buffType)
        {
            case EBuffType.Static:
                foreach (int index in _shapeIndices)
                {
                    if (index >= 0 && attack.ActiveWeapons[index] != null && CheckWeapon(attack.ActiveWeapons[index]))
                    {
                        foreach (KeyValuePair<EWeaponStatType, BaseStatUpgrade> change in _buffChanges)
                        {
                            // Example: an extra +3 from a listener merged with a configured +2
                            // gives the weapon one combined +5 change for that stat.
                            if (_modifiedStats.ContainsStat(change.Key))
                            {
                                attack.ActiveWeapons[index].UpdateStaticStatBuff(change.Key, (_modifiedStats.GetStat(change.Key) + change.Value.GetBaseStat()).GetStatUpgrade());
                            }
                            else
                            {
                                attack.ActiveWeapons[index].UpdateStaticStatBuff(change.Key, change.Value);
                            }
                        }

                        _buffsIndices.Add(index);
                    }
                }
                break;
            case EBuffType.Dynamic:
                foreach (int index in _shapeIndices)
                {
                    if (index >= 0 && attack.ActiveWeapons[index] != null && CheckWeapon(attack.ActiveWeapons[index]))
                    {
                        attack.ActiveWeapons[index].OnPreShoot += OnPreShoot;
                        _buffsIndices.Add(index);
                    }
                }
                break;
            case EBuffType.None:
            default:
                break;
        }

        // The weapon-swap handler is only hooked when at least one weapon got the buff.
        if (_buffsIndices.Count > 0)
        {
            attack.OnPreWeaponsChanged += OnPreWeaponSwap;
            _heroAttack = attack;
        }
        else
        {
            _linked = false;
        }
    }

    private bool CheckWeapon(PlayerActive weapon)
    {
        // HasFlag needs all bits of _weaponTags set; an empty tag value matches every weapon.
        return weapon.WeaponTags.HasFlag(_weaponTags);
    }
}
