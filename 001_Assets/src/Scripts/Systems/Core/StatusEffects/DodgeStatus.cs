/*
 * Status that raises the target's evasion while it has stacks and spends one stack each time the
 * target evades; it does not expire with time. When the last stack is spent, it asks the target to
 * cleanse the Dodge status. Deactivation removes the evasion bonus and the evade subscription.
 */
using UnityEngine;

public class DodgeStatus : StackingStatusEffect
{
    // File level constants
    private const int EVASION_CHANCE = 10000;

    // Local variables
    protected Health _target = null;
    protected PoolableObjectReference _onDodgeVFX = null;
    protected PoolableObjectReference _onDodgeAppliedVFX = null;
    protected VFXObject _activeVFX = null;
    /// <summary>
    /// Set when the evasion bonus is applied, so deactivation removes it at most once.
    /// </summary>
    protected bool _isApplied = false;
    protected BaseStatUpgrade _statUpgrade = new BaseStatUpgrade(EVASION_CHANCE, 1f, 0f);
    protected BaseStatUpgrade _statDowngrade = new BaseStatUpgrade(-EVASION_CHANCE, 1f, 0f);

    // Constructor
    public DodgeStatus(int stackAmount, DodgeStatusEffectSco statusEffect)
    {
        StatusType = EStatusType.Dodge;
        _stackAmount = stackAmount;
        _onDodgeAppliedVFX = statusEffect.VFX;
        _onDodgeVFX = statusEffect.OnDodgeVFX;
        OnStacksChanged?.Invoke();
    }

    public override void ActivateEffect(Health target)
    {
        target.LinkedStats.UpdateStaticStatBuff(ECharacterStatType.Evasion, _statUpgrade);
        _isApplied = true;
        _target = target;
        target.OnEvade += OnEvade;

        if (_onDodgeAppliedVFX != null)
        {
            PooledObjects.Instance.AcquireObject(_onDodgeAppliedVFX, new VFXContext(_target.gameObject, Vector3.zero, _target.transform.rotation, Vector3.one, _target.transform), VfxSpawned);
        }

        base.ActivateEffect(target);
    }

    private void OnEvade()
    {
        // The first evade stops the applied VFX and unhooks it; later evades skip this.
        if (_activeVFX != null && _activeVFX.enabled)
        {
            _activeVFX.Stop();
            OnVFXDestroyed();
            _activeVFX = null;
        }

        SetStackAmount(_stackAmount - 1);
        if (_onDodgeVFX != null)
        {
            PooledObjects.Instance.AcquireObject(_onDodgeVFX, new VFXContext(_target.gameObject, Vector3.zero, _target.transform.rotation, Vector3.one, _target.transform), null);
        }
        // E.g. with 2 stacks, the second evade brings the count to 0 and cleanses Dodge from the
        // target.
        if (_stackAmount <= 0)
        {
            _target.CleanseStatus(EStatusType.Dodge);
        }
    }

    private void VfxSpawned(ManuallyInitialized manuallyInitialized)
    {
        if (manuallyInitialized.TryGetComponent(out _activeVFX))
        {
            _activeVFX.OnSoftDestroy += OnVFXDestroyed;
        }
    }

    /// <summary>
    /// Unhooks itself so the VFX's soft destroy event no longer calls back into this status.
    /// </summary>
    private void OnVFXDestroyed()
    {
        if (_activeVFX != null)
        {
            _activeVFX.OnSoftDestroy -= OnVFXDestroyed;
        }        
    }

    public override void DeactivateEffect(Health target)
    {
        target.OnEvade -= OnEvade;
        if (_isApplied)
        {
            target.LinkedStats.UpdateStaticStatBuff(ECharacterStatType.Evasion, _statDowngrade);
            _isApplied = false;
        }
        base.DeactivateEffect(target);
    }

    public override bool Tick(BeatSecondVariable duration)
    {
        // Always false, so duration ticks never end this status; it ends through spent stacks or a
        // cleanse instead.
        return false;
    }
}
