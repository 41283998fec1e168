/*
 * Status that slows movement speed by a per-stack amount scaled by resistance and capped at a
 * maximum stack count. Its single movement speed modification is applied on activation, reverted
 * on deactivation, and replaced whenever the stack count changes.
 */
using System;
using UnityEngine;

public class SlowStatus : StackingStatusEffect
{
    // Local variables
    protected float _slowAmountPerStack = 0f;
    protected int _maxAppliedStacks = 0;
    protected Health _target = null;
    protected PoolableObjectReference _slowVFX = null;
    protected VFXObject _activeVFX = null;
    protected float _effectiveness;
    protected BaseStatUpgrade _statModification = new BaseStatUpgrade(EValueScalingMethod.AddedMultiplicative, 0f);

    // Constructor
    public SlowStatus(SlowStatusEffectSco slowData, int amountOfStacks, float resistance = 0f)
    {
        StatusType = EStatusType.Slow;
        StatusRemainingDuration = slowData.Duration;
        _statusDuration = slowData.Duration;
        _stackAmount = amountOfStacks;
        _slowAmountPerStack = slowData.SlowAmountPerStack;
        _maxAppliedStacks = slowData.MaxAmountOfStacks;
        _slowVFX = slowData.VFX;
        // Resistance is a percentage: 40 gives 0.6 effectiveness, so 3 stacks of 0.1 build 0.1 × 3
        // × 0.6 = 0.18.
        _effectiveness = 1f - resistance * PERCENT_MODIFICATION;
        _statModification.UpdateAmount(EValueScalingMethod.AddedMultiplicative, _slowAmountPerStack * (_stackAmount) * _effectiveness, false);
        OnStacksChanged?.Invoke();
    }

    public override void ActivateEffect(Health target)
    {
        target.LinkedStats.UpdateStaticStatBuff(ECharacterStatType.MovementSpeed, _statModification);
        _target = target;
        if (_slowVFX != null)
        {
            PooledObjects.Instance.AcquireObject(_slowVFX, new VFXContext(target.gameObject, Vector3.zero, target.transform.rotation, Vector3.one, target.transform), VfxSpawned);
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
        // Inverts the stored modification in place and applies it, taking off what activation
        // added.
        _statModification.Invert();
        target.LinkedStats.UpdateStaticStatBuff(ECharacterStatType.MovementSpeed, _statModification);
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

        // Nothing changes when stacks were at the maximum and still are; e.g. maximum 3, old 3,
        // new 4.
        if(_stackAmount >= _maxAppliedStacks && oldAmount >= _maxAppliedStacks)
        {
            return;
        }
        
        // The current modification is taken off the target before it is updated, and put back
        // below.
        _target.LinkedStats.UpdateStaticStatBuff(ECharacterStatType.MovementSpeed, _statModification.GetInverted());

        if (value > _maxAppliedStacks)
        {
            //if you go above the max, change to max - old stacks.
            if (oldAmount < _maxAppliedStacks)
            {
                // Going past the maximum counts only the stacks left below it: maximum 5, old 3,
                // new 8 gives a difference of 2.
                int difference = _maxAppliedStacks - oldAmount;
                _statModification.UpdateAmount(EValueScalingMethod.AddedMultiplicative, _slowAmountPerStack * difference * _effectiveness, false);
            }
        }
        else
        {
            if(_stackAmount > 0)
            {
                // Within the maximum the difference is the raw change, negative when stacks drop:
                // old 4, new 2 gives -2.
                int difference = value - oldAmount;
                _statModification.UpdateAmount(EValueScalingMethod.AddedMultiplicative, _slowAmountPerStack * difference * _effectiveness, false);
            }
        }
        _target.LinkedStats.UpdateStaticStatBuff(ECharacterStatType.MovementSpeed, _statModification);
    }
}
