/*
 * Status that, per stack, changes the target's Damage stat multiplicatively and its
 * DamageReduction stat additively, both scaled by resistance and capped at a maximum stack count.
 * Both modifications are applied on activation, reverted on deactivation, and replaced together
 * whenever the stack count changes, in the same way as the slow status.
 */
using System;
using UnityEngine;

public class VulnerableStatus : StackingStatusEffect
{
    // Local variables
    protected float _damageReduction = 0f;
    protected float _reductionBreak = 0f;
    protected int _maxAppliedStacks = 0;
    protected Health _target = null;
    protected PoolableObjectReference _vulnerableVFX = null;
    protected VFXObject _activeVFX = null;
    protected float _effectiveness;

    protected BaseStatUpgrade _damageModification = new BaseStatUpgrade(EValueScalingMethod.AddedMultiplicative, 0f);
    protected BaseStatUpgrade _reductionModification = new BaseStatUpgrade(EValueScalingMethod.Additive, 0f);

    // Constructor
    public VulnerableStatus(VulnerableStatusEffectSco vulnerableData, int amountOfStacks, float resistance = 0f)
    {
        StatusType = EStatusType.Vulnerable;
        StatusRemainingDuration = vulnerableData.Duration;
        _statusDuration = vulnerableData.Duration;
        _stackAmount = amountOfStacks;
        // The per-stack damage value is a percentage turned into a fraction, while the reduction
        // break is used as given; e.g. 10 and 5 with 2 stacks and no resistance give 0.2 and 10.
        _damageReduction = vulnerableData.DamageReductionPerStack * PERCENT_MODIFICATION;
        _reductionBreak = vulnerableData.ReductionBreakPerStack;
        _maxAppliedStacks = vulnerableData.MaxAmountOfStacks;
        _vulnerableVFX = vulnerableData.VFX;
        _effectiveness = 1f - resistance * PERCENT_MODIFICATION;
        _damageModification.UpdateAmount(EValueScalingMethod.AddedMultiplicative, _damageReduction * (_stackAmount) * _effectiveness, false);
        _reductionModification.UpdateAmount(EValueScalingMethod.Additive, _reductionBreak * (_stackAmount) * _effectiveness, false);
        OnStacksChanged?.Invoke();
    }

    public override void ActivateEffect(Health target)
    {
        target.LinkedStats.UpdateStaticStatBuff(ECharacterStatType.Damage, _damageModification);
        target.LinkedStats.UpdateStaticStatBuff(ECharacterStatType.DamageReduction, _reductionModification);
        _target = target;
        if (_vulnerableVFX != null)
        {
            PooledObjects.Instance.AcquireObject(_vulnerableVFX, new VFXContext(target.gameObject, Vector3.zero, target.transform.rotation, Vector3.one, target.transform), VfxSpawned);
        }
        base.ActivateEffect(target);
    }

    private void VfxSpawned(ManuallyInitialized manuallyInitialized)
    {
        if (manuallyInitialized.TryGetComponent(out _activeVFX))
        {
            // Only a looping VFX is kept for DeactivateEffect to stop.
            if (!_activeVFX.Loops)
            {
                _activeVFX = null;
            }
        }
    }

    public override void DeactivateEffect(Health target)
    {
        // Both stored modifications are inverted in place before being applied, which takes off
        // what activation added.
        _reductionModification.Invert();
        _damageModification.Invert();
        target.LinkedStats.UpdateStaticStatBuff(ECharacterStatType.Damage, _damageModification);
        target.LinkedStats.UpdateStaticStatBuff(ECharacterStatType.DamageReduction, _reductionModification);
        if (_activeVFX != null)
        {
            _activeVFX.Stop();
            _activeVFX = null;
        }
        base.DeactivateEffect(target);
    }

    public override void SetStackAmount(int value)
    {
        int oldAmount = _stackAmount;
        base.SetStackAmount(value);
        _stackAmount = Math.Clamp(_stackAmount, 0, _maxAppliedStacks);

        // Stacks held at the maximum both before and after leave both stats untouched.
        if (_stackAmount >= _maxAppliedStacks && oldAmount >= _maxAppliedStacks)
        {
            return;
        }

        // Both current modifications come off the target before being updated, and go back on
        // below.
        _target.LinkedStats.UpdateStaticStatBuff(ECharacterStatType.Damage, _damageModification.GetInverted());
        _target.LinkedStats.UpdateStaticStatBuff(ECharacterStatType.DamageReduction, _reductionModification.GetInverted());

        if (value > _maxAppliedStacks)
        {
            if (oldAmount < _maxAppliedStacks)
            {
                // Past the maximum only the remaining room counts: maximum 5, old 4, new 9 gives
                // 1, so both values are updated with per-stack value × 1 × effectiveness.
                int difference = _maxAppliedStacks - oldAmount;
                _damageModification.UpdateAmount(EValueScalingMethod.AddedMultiplicative, _damageReduction * difference * _effectiveness, false);
                _reductionModification.UpdateAmount(EValueScalingMethod.Additive, _reductionBreak * difference * _effectiveness, false);
            }
        }
        else
        {
            // A clamped count of zero skips the update, so the modifications are put back
            // unchanged.
            if (_stackAmount > 0)
            {
                // Within the maximum the raw change is used, e.g. old 3, new 1 gives -2 for both
                // values.
                int difference = value - oldAmount;
                _damageModification.UpdateAmount(EValueScalingMethod.AddedMultiplicative, _damageReduction * difference * _effectiveness, false);
                _reductionModification.UpdateAmount(EValueScalingMethod.Additive, _reductionBreak * difference * _effectiveness, false);
            }
        }
        _target.LinkedStats.UpdateStaticStatBuff(ECharacterStatType.Damage, _damageModification);
        _target.LinkedStats.UpdateStaticStatBuff(ECharacterStatType.DamageReduction, _reductionModification);
    }
}
