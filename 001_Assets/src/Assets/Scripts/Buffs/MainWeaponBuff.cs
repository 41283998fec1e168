/*
 * A weapon buff that targets only the hero's main weapon. Depending on the buff type, LinkToWeapon
 * applies the stat changes once as static buffs or on every shot through OnPreShoot, and registers
 * for the weapon-change event. OnPreWeaponSwap reverses that and unlinks, so the buff must be
 * linked again after a swap.
 */
using System.Collections.Generic;

public class MainWeaponBuff : WeaponBuff
{
    public delegate bool BuffActivationEvent();
    /// <summary>
    /// Optional gate checked on each shot; when it is unset, the per-shot buff is always active.
    /// </summary>
    public BuffActivationEvent _activationCondition;

    protected bool _isApplied;

    public override void LinkToWeapon(PlayerSkills attack, int ownerIndex)
    {
        if(_linked)
        {
            return;
        }

        _linked = true;
        _heroAttack = attack;

        // _modifiedStats is rebuilt on every link: it is cleared, then filled by OnPreLink
        // listeners. A stat found there is combined with this buff's own base stat for that key
        // instead of using the buff value alone.
        _modifiedStats.Clear();
        OnPreLink?.Invoke(_modifiedStats);

        switch (_buffType)
        {
            case EBuffType.Static:
            {
                if (attack.MainWeapon != null)
                {
                    foreach (var buff in _buffChanges)
                    {
                        if (_modifiedStats.ContainsStat(buff.Key))
                        {
                            attack.MainWeapon.UpdateStaticStatBuff(buff.Key,
                                (_modifiedStats.GetStat(buff.Key) + buff.Value.GetBaseStat()).GetStatUpgrade());
                        }
                        else
                        {
                            attack.MainWeapon.UpdateStaticStatBuff(buff.Key, buff.Value);
                        }
                    }

                    _isApplied = true;
                }
            }
                break;
            case EBuffType.Dynamic:
            {
                if (attack.MainWeapon != null)
                {
                    attack.MainWeapon.OnPreShoot += OnPreShoot;
                    _isApplied = true;
                }
            }
                break;
        }

        // Without a main weapon nothing was applied, so the link is rolled back and a later call
        // can try again.
        if(_isApplied)
        {
            attack.OnPreWeaponsChanged += OnPreWeaponSwap;
        }
        else
        {
            _heroAttack = null;
            _linked = false;
        }
    }

    protected override void OnPreWeaponSwap()
    {
        if(!_linked || _heroAttack == null)
        {
            return;
        }

        switch (_buffType)
        {
            case EBuffType.Static:
            {
                // Static buffs were written into the weapon itself, so they are cleared from the
                // main weapon before the swap.
                _heroAttack.MainWeapon.ClearStaticBuffs();
                _isApplied = false;
            }
                break;

            case EBuffType.Dynamic:
            {
                _heroAttack.MainWeapon.OnPreShoot -= OnPreShoot;
                _isApplied = false;
            }
                break;
        }

        _linked = false;

        _heroAttack.OnPreWeaponsChanged -= OnPreWeaponSwap;
    }

    protected override void OnPreShoot(PlayerActive active, StatModifications<EWeaponStatType> statChanges)
    {
        bool buffActive = true;

        if(_activationCondition != null)
        {
            buffActive = _activationCondition();
        }
        
        if (!buffActive)
            return;
        
        foreach (var buff in _buffChanges)
        {
            if (_modifiedStats.ContainsStat(buff.Key))
            {
                statChanges.UpdateStat(buff.Key, (_modifiedStats.GetStat(buff.Key) + buff.Value.GetBaseStat()).GetStatUpgrade());
            }
            else
            {
                statChanges.UpdateStat(buff.Key, buff.Value);
            }
        }
    }

    /// <summary>
    /// Reports the single fixed index 13, both for the live shape and for previews, whatever index
    /// is passed.
    /// </summary>
    public override List<int> GetShapeIndices()
    {
        List<int> returnValues = new List<int>();
        returnValues.Add(13);
        return returnValues;
    }

    public override List<int> SimulateShapeIndices(int index)
    {
        List<int> returnValues = new List<int>();
        returnValues.Add(13);
        return returnValues;
    }

    public override int GetAmountOfApplications()
    {
        return 1;
    }
}
