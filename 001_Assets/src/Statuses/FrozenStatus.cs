/*
 * Freeze status that each beat deals a percentage of max health to bosses and elite enemies and a
 * full max health's worth to any other target, shows looping VFX while active and spawns a
 * one-shot VFX when it ends.
 */
using UnityEngine;

public class FrozenStatus : StatusEffect
{
    protected PoolableObjectReference _onFreezeApplyVFX;
    protected PoolableObjectReference _onFreezeKillVFX;
    protected VFXObject _activeVFX;
    protected float _bossMaxHealthPercentileDamage = 0.01f;
    protected float _miniBossMaxHealthPercentileDamage = 0.01f;
    const float CONVERSION_PERCENT_1 = 0.01f;
    public FrozenStatus (FrozenStatusEffectSco frozenData)
    {
        StatusType = EStatusType.Frozen;

        _statusDuration = frozenData.Duration;
        StatusRemainingDuration = frozenData.Duration;
        _bossMaxHealthPercentileDamage = frozenData.BossMaxHealthPercentileDamage;
        _miniBossMaxHealthPercentileDamage = frozenData.MiniBossMaxHealthPercentileDamage;

        _onFreezeApplyVFX = frozenData.VFX;
        _onFreezeKillVFX = frozenData.OnFreezeKillVFX;
    }

    public override void ActivateEffect(Health target)
    {
        base.ActivateEffect(target);

        if (_onFreezeApplyVFX != null)
        {
                PooledObjects.Instance.AcquireObject(_onFreezeApplyVFX, 
                    new VFXContext(target.gameObject, Vector3.zero, target.transform.rotation, Vector3.one, target.transform), VfxSpawned);
        }
    }

    /// <summary>
    /// Keeps the spawned effect only if it loops, so DeactivateEffect stops exactly that loop;
    /// one-shot effects end on their own.
    /// </summary>
    private void VfxSpawned(ManuallyInitialized manuallyInitialized)
    {
        if (manuallyInitialized.TryGetComponent(out _activeVFX)
                    && _activeVFX.Loops == false)
        {
            _activeVFX = null;
        }
    }

    /// <summary>
    /// The boss and elite values are percents scaled by 0.01: a boss with 2000 max health and a
    /// value of 5 takes 2000 × 0.01 × 5 = 100 per beat. The Boss check comes before IsElite.
    /// </summary>
    public override float DamageToApply(Health target)
    {
        if (target.TryGetComponent<Enemy>(out var enemy))
        {
            if (enemy is Boss)
            {
                return target.MaxHealth * CONVERSION_PERCENT_1 * _bossMaxHealthPercentileDamage;
            }

            if(enemy.IsElite)
            {
                return target.MaxHealth * CONVERSION_PERCENT_1 * _miniBossMaxHealthPercentileDamage;
            }

            return target.MaxHealth;
        }

        return target.MaxHealth;
    }

    public override void DeactivateEffect(Health target)
    {
        if (_activeVFX != null)
        {
            _activeVFX.Stop();
            _activeVFX = null;
        }

        // The end VFX is placed at the target's position without a parent or callback, so it stays
        // where the freeze ended.
        if (_onFreezeKillVFX != null)
        {
            PooledObjects.Instance.AcquireObject(_onFreezeKillVFX, 
                new VFXContext(target.gameObject, target.transform.position, target.transform.rotation, Vector3.one));
        }

        base.DeactivateEffect(target);
    }
}
