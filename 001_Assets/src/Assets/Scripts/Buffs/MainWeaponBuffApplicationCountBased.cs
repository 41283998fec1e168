/*
 * A main weapon buff whose strength grows with the number of active weapons in a configured grid
 * shape around the buff's owner. LinkToWeapon turns the shape's offsets into weapon indices and
 * keeps those holding a weapon with the required tags. It then links through MainWeaponBuff, and
 * OnPreShoot multiplies each stat change by the kept count.
 */
using System.Collections.Generic;
using UnityEngine;

public class MainWeaponBuffApplicationCountBased : MainWeaponBuff
{
    [Header("Main Weapon Buff Parameters")]
    [SerializeField] protected List<GridPos> _buffShape = new List<GridPos>();
    [Space]
    [SerializeField] protected EPlayerWeaponTags _requiredTags;

    protected List<int> _buffsIndices = new List<int>();
    protected List<int> _shapeIndices = new List<int>();

    public List<GridPos> BuffShape => _buffShape;

    /// <summary>
    /// Refills the given list instead of replacing it, so callers can pass either the cached field
    /// or a fresh list.
    /// </summary>
    protected virtual void CalculateShape(ref List<int> indices, int indexOfThis)
    {
        indices.Clear();

        foreach(var shapePos in _buffShape)
        {
            int gridPosToMainIndex = GridPos.GridPosToIndex(indexOfThis, shapePos);

            indices.Add(gridPosToMainIndex);
        }
    }

    public override void LinkToWeapon(PlayerSkills attack, int ownerIndex)
    {
        if(_linked)
        {
            return;
        }

        CalculateShape(ref _shapeIndices, ownerIndex);
        _buffsIndices.Clear();

        foreach(int i in _shapeIndices)
        {
            // Negative indices and empty slots are skipped. When tags are set, HasFlag requires
            // the weapon to carry all of them.
            if(i >= 0 && attack.ActiveWeapons[i] != null)
            {
                if(_requiredTags == 0 || attack.ActiveWeapons[i].WeaponTags.HasFlag(_requiredTags))
                {
                    _buffsIndices.Add(i);
                }
            }
        }

        // This runs after the count is known because the base link subscribes OnPreShoot, which
        // reads _buffsIndices.
        base.LinkToWeapon(attack, ownerIndex);
    }

    protected override void OnPreWeaponSwap()
    {
        base.OnPreWeaponSwap();
        _buffsIndices.Clear();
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
        
        // The count scaling happens only here, so it applies to the Dynamic buff type; the Static
        // path in MainWeaponBuff applies unscaled values.
        foreach (var buff in _buffChanges)
        {
            if (_modifiedStats.ContainsStat(buff.Key))
            {
                var adjustedStat = (_modifiedStats.GetStat(buff.Key) + buff.Value.GetBaseStat()).GetStatUpgrade();
                BaseStatUpgrade combinedBuff = new BaseStatUpgrade();
                // Each part is scaled by the weapon count n. With n = 3, base 2 gives 6,
                // multiplier 1.1 gives (0.1 × 3) + 1 = 1.3 and added multiplier 0.05 gives 0.15.
                // With n = 0 the upgrade is neutral.
                int amount = _buffsIndices.Count;

                combinedBuff.SetAmount(EValueScalingMethod.Additive, adjustedStat.BaseAmount * amount);
                combinedBuff.SetAmount(EValueScalingMethod.Multiplicative, (adjustedStat.MultiplyAmount - 1f) * amount + 1f);
                combinedBuff.SetAmount(EValueScalingMethod.AddedMultiplicative, adjustedStat.AdditiveMultiplyAmount * amount);

                statChanges.UpdateStat(buff.Key, combinedBuff);
            }
            else
            {
                var adjustedStat = buff.Value;
                BaseStatUpgrade combinedBuff = new BaseStatUpgrade();
                int amount = _buffsIndices.Count;

                combinedBuff.SetAmount(EValueScalingMethod.Additive, adjustedStat.BaseAmount * amount);
                combinedBuff.SetAmount(EValueScalingMethod.Multiplicative, (adjustedStat.MultiplyAmount - 1f) * amount + 1f);
                combinedBuff.SetAmount(EValueScalingMethod.AddedMultiplicative, adjustedStat.AdditiveMultiplyAmount * amount);

                statChanges.UpdateStat(buff.Key, combinedBuff);
            }
        }
    }

    public override List<int> GetShapeIndices()
    {
        return _shapeIndices;
    }

    /// <summary>
    /// Builds a fresh list for the given index, so previews leave the linked shape untouched, then
    /// appends the fixed index 13 that MainWeaponBuff reports.
    /// </summary>
    public override List<int> SimulateShapeIndices(int index)
    {
        List<int> indices = new List<int>();

        CalculateShape(ref indices, index);

        indices.Add(13);

        return indices;
    }

    public override int GetAmountOfApplications()
    {
        return 1;
    }
}
