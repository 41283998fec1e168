/*
 * A damaging area that heals its source's Health for every target it damages in a tick. Initialize
 * reads the healing stat and the source's Health before running the base setup, and SoftDestroy
 * clears both. For example, with 3 targets damaged and healing 2, the owner regains 6.
 */
using UnityEngine;

public class ReapingArea : DamagingArea
{
    #region Protected

    protected float _healingAmount;
    protected Health _linkedHealth;

    #endregion

    #region ManuallyInitialized

    public override void Initialize(InitializationContext context)
    {
        // Healing is read only when DynamicStats exists. Otherwise the values from the previous
        // use stay, which are zero after SoftDestroy.
        if (context is DamageContext damageContext && damageContext.DynamicStats != null)
        {
            _healingAmount = (damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Healing) + damageContext.DynamicStats.GetStat(EWeaponStatType.Healing)).GetAmount();

            if (damageContext.SourceObject != null)
            {
                _linkedHealth = damageContext.SourceObject.GetComponent<Health>();
            }
        }

        base.Initialize(context);
    }

    public override void SoftDestroy()
    {
        base.SoftDestroy();

        _linkedHealth = null;
        _healingAmount = 0f;
    }

    #endregion

    protected override void DoDamage()
    {
        // Walks the hit list from the end. Entries with no damageable are skipped and give no
        // heal.
        for (int i = _hitTargets.Count - 1; i >= 0; i--)
        {
            if (_hitTargets[i].Item2 != null)
            {
                OnPreHit?.Invoke(_hitTargets[i].Item1.ClosestPoint(transform.position));
                float damage = _hitTargets[i].Item2.TakeDamage(_damageData);
                OnHit?.Invoke(damage);

                // heal owner
                if (_linkedHealth != null)
                {
                    // The full healing amount is granted for each target damaged, no matter how
                    // much damage was dealt.
                    _linkedHealth.DoHeal(_healingAmount);
                }
            }
        }
    }
}
