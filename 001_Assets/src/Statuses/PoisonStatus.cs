/*
 * Poison status that damages its target every beat by a flat amount plus a fraction of max health,
 * reduced by resistance, and shows looping VFX while active.
 */
using UnityEngine;

public class PoisonStatus : StatusEffect
{
    protected float _statusDamage;
    protected PoolableObjectReference _poisonVFX;
    protected VFXObject _activeVFX;
    protected float _effectiveness;
    protected float _maxHealthPercentileDamage = 0.01f;

    public PoisonStatus(PoisonStatusEffectSco poisonData, float resistance)
    { 
        StatusType = EStatusType.Poison;

        _statusDuration = poisonData.Duration;
        StatusRemainingDuration = poisonData.Duration;

        _statusDamage = poisonData.DamagePerBeat;
        _maxHealthPercentileDamage = poisonData.MaxHealthPercentileDamage;
        _poisonVFX = poisonData.VFX;

        // Effectiveness is 1 minus resistance scaled by the base class's PERCENT_MODIFICATION.
        _effectiveness = 1.0f - (resistance * PERCENT_MODIFICATION);
    }

    /// <summary>
    /// Unlike FrozenStatus, the max-health share is a plain fraction: damage 3, max health 200,
    /// fraction 0.01 and effectiveness 0.8 give (3 + 2) × 0.8 = 4 per beat, which Health.OnBeat
    /// passes to DoDotDamage.
    /// </summary>
    public override float DamageToApply(Health target)
    {
        return (_statusDamage + target.MaxHealth * _maxHealthPercentileDamage) * _effectiveness;
    }

    public override void ActivateEffect(Health target)
    {
        base.ActivateEffect(target);

        if (null != _poisonVFX)
        {
            PooledObjects.Instance.AcquireObject(_poisonVFX, 
                new VFXContext(target.gameObject, Vector3.zero, target.transform.rotation, Vector3.one, target.transform), VfxSpawned);
        }
    }

    private void VfxSpawned(ManuallyInitialized manuallyInitialized)
    {
        if (manuallyInitialized.TryGetComponent(out _activeVFX) 
            && _activeVFX.Loops == false)
        {
            _activeVFX = null;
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
}
