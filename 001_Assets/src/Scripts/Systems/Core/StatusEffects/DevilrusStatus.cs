/*
 * Status whose stacks scale an experience multiplier, capped at the data's maximum stack count and
 * reduced by resistance. Activation spawns an optional VFX attached to the target, and only a
 * looping one is kept so that deactivation can stop it.
 */
using System;
using UnityEngine;

public class DevilrusStatus : StackingStatusEffect
{
    // Local variables
    protected float _expModification = 0f;
    protected int _maxAppliedStacks = 0;
    protected Health _target = null;
    protected PoolableObjectReference _devilrusVFX = null;
    protected VFXObject _activeVFX = null;
    protected float _effectiveness;

    // Constructor
    public DevilrusStatus(DevilrusStatusEffectSco devilrusData, int amountOfStacks, float resistance = 0f)
    {
        StatusType = EStatusType.Devilrus;
        StatusRemainingDuration = devilrusData.Duration;
        _statusDuration = devilrusData.Duration;
        _stackAmount = amountOfStacks;
        _expModification = devilrusData.ExpIncreasePerStack * PERCENT_MODIFICATION;
        _maxAppliedStacks = devilrusData.MaxAmountOfStacks;
        _devilrusVFX = devilrusData.VFX;
        // Resistance is a percentage: 25 gives 0.75 effectiveness.
        _effectiveness = 1f - resistance * PERCENT_MODIFICATION;
        OnStacksChanged?.Invoke();
    }

    public float GetModifier()
    {
        // E.g. 5 percent per stack, 3 stacks and 20 resistance give 1 + 0.05 × 3 × 0.8 = 1.12.
        return 1f + _expModification * _stackAmount * _effectiveness;
    }

    public override void ActivateEffect(Health target)
    {
        _target = target;
        if (_devilrusVFX != null)
        {
            PooledObjects.Instance.AcquireObject(_devilrusVFX, new VFXContext(target.gameObject, Vector3.zero, target.transform.rotation, Vector3.one, target.transform), VfxSpawned);
        }
        base.ActivateEffect(target);
    }

    private void VfxSpawned(ManuallyInitialized manuallyInitialized)
    {
        if (manuallyInitialized.TryGetComponent(out _activeVFX))
        {
            // Non-looping VFX are not tracked, so DeactivateEffect never stops them.
            if (!_activeVFX.Loops)
            {
                _activeVFX = null;
            }
        }
    }

    public override void DeactivateEffect(Health target)
    {
        if (_activeVFX != null)
        {
            _activeVFX.Stop();
            _activeVFX = null;
        }
        base.DeactivateEffect(target);
    }

    public override void SetStackAmount(int value)
    {
        base.SetStackAmount(value);
        // Clamped after the base call; e.g. setting 7 with a maximum of 5 leaves 5 stacks.
        _stackAmount = Math.Clamp(_stackAmount, 0, _maxAppliedStacks);
    }
}
