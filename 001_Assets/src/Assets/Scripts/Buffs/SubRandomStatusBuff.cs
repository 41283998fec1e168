/*
 * A sub weapon buff that may add one randomly chosen status to each shot of a weapon in its grid
 * shape. The candidate statuses and the activation chance come from the InitialStats on the same
 * object. With the Static type it also writes its other stat changes into matching weapons as
 * static buffs. OnPreWeaponSwap clears and unhooks all of this, so the buff must be linked again.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(InitialStats))]
public class SubRandomStatusBuff : SubWeaponBuff
{
    private InitialStats _linkedStats;

    private void Awake()
    {
        _linkedStats = GetComponent<InitialStats>();
    }

    public override void LinkToWeapon(PlayerSkills attack, int ownerIndex)
    {
        // A disabled component never links.
        if(_linked || !enabled)
        {
            return;
        }

        CalculateShape(ref _shapeIndices, ownerIndex);

        _linked = true;

        switch(_buffType)
        {
            case EBuffType.None: break;

            case EBuffType.Static:
            {
                foreach(int i in _shapeIndices)
                {
                    if(i >= 0 && attack.ActiveWeapons[i] != null)
                    {
                        if(_requiredTags == 0 || attack.ActiveWeapons[i].WeaponTags.HasFlag(_requiredTags))
                        {
                            foreach(var buff in _buffChanges)
                            {
                                // StatusTypes is left out of the static buffs; OnPreShoot applies
                                // it per shot instead.
                                if(buff.Key != EWeaponStatType.StatusTypes)
                                {
                                    attack.ActiveWeapons[i].UpdateStaticStatBuff(buff.Key, buff.Value);
                                }
                            }

                            _buffsIndices.Add(i);
                        }
                    }
                }
            }
            break;
        }

        // Every non-empty slot in the shape gets the per-shot hook, without the tag check used for
        // static buffs.
        foreach(int i in _shapeIndices)
        {
            if(i >= 0 && attack.ActiveWeapons[i] != null)
            {
                attack.ActiveWeapons[i].OnPreShoot += OnPreShoot;
                _buffsIndices.Add(i);
            }
        }

        // If no weapon was recorded, the link is undone so a later call can retry.
        if(_buffsIndices.Count > 0)
        {
            attack.OnPreWeaponsChanged += OnPreWeaponSwap;
            _heroAttack = attack;
        }
        else
        {
            _linked = false;
        }
    }

    protected override void OnPreWeaponSwap()
    {
        if(!_linked || _heroAttack == null)
        {
            return;
        }

        switch(_buffType)
        {
            case EBuffType.None: break;

            case EBuffType.Static:
            {
                for(int i = 0; i < _buffsIndices.Count; i++)
                {
                    int index = _buffsIndices[i];

                    // Only slots that still hold a weapon are cleared and unhooked.
                    if(_heroAttack.ActiveWeapons[index] != null)
                    {
                        _heroAttack.ActiveWeapons[index].ClearStaticBuffs();
                    }
                }
            }
            break;
        }

        for(int i = 0; i < _buffsIndices.Count; i++)
        {
            int index = _buffsIndices[i];

            if(_heroAttack.ActiveWeapons[index] != null)
            {
                _heroAttack.ActiveWeapons[index].OnPreShoot -= OnPreShoot;
            }
        }

        _buffsIndices.Clear();

        _linked = false;

        _heroAttack.OnPreWeaponsChanged -= OnPreWeaponSwap;
    }

    protected override void OnPreShoot(PlayerActive active, StatModifications<EWeaponStatType> statChanges)
    {
        if(ShouldActivate())
        {
            // The StatusTypes stat is read as a set of status flags: a value of 5 allows the
            // members valued 1 and 4, each picked with equal chance.
            var possibleStatus = (EStatusType)(int)_linkedStats.GetBuffedStat(EWeaponStatType.StatusTypes).GetAmount();

            // With no flags set there is nothing to pick, so the shot is left unchanged.
            if(possibleStatus == 0)
            {
                return;
            }

            List<EStatusType> allowedStatus = new List<EStatusType>();

            foreach(var element in System.Enum.GetValues(typeof(EStatusType)))
            {
                if(possibleStatus.HasFlag((EStatusType)element))
                {
                    allowedStatus.Add((EStatusType)element);
                }
            }

            StatisticsHelper.AddInt("TriggerDownWithTheSickness", 1, isTracked: true);
            int randomStatusIndex = UnityEngine.Random.Range(0, allowedStatus.Count);

            // The chosen status enters the shot's stat changes as an additive StatusTypes amount.
            BaseStatUpgrade upgrade = new BaseStatUpgrade(EValueScalingMethod.Additive, (int)allowedStatus[randomStatusIndex]);

            statChanges.UpdateStat(EWeaponStatType.StatusTypes, upgrade);
        }
    }

    private bool ShouldActivate()
    {
        // The integer roll runs from 0 to 99 and passes when it is at most the ActivationChance
        // stat, so a chance of 30 passes on rolls 0 to 30, and 99 or more always passes.
        return UnityEngine.Random.Range(0, 100) <= (int)_linkedStats.GetBuffedStat(EWeaponStatType.ActivationChance).GetAmount();
    }
}
