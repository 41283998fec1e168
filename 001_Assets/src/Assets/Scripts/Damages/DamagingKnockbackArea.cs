using UnityEngine;

/// <summary>
/// Zone in which enemies are damaged at intervals, and knocked back from the centre
/// </summary>
public class DamagingKnockbackArea : DamagingArea
{
    /// <summary>
    /// Uses the given initialization context upon the DamagingKnockbackArea object.
    /// </summary>
    /// <param name="context">The context from which to initialize the damage.</param>
    public override void Initialize(InitializationContext context)
    {
        base.Initialize(context);
        DamageContext damageContext = context as DamageContext;
        if (damageContext != null)
        {
            // Knockback comes from the linked buffed stat only. Dynamic stats are not added here.
            _damageData.KnockbackForce = damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Knockback).GetAmount();
        }
    }

    /// <summary>
    /// Actually deals damage to targets in the zone.
    /// </summary>
    protected override void DoDamage()
    {
        for (int i = _hitTargets.Count - 1; i >= 0; i--)
        {
            if (_hitTargets[i].Item2 != null)
            {
                OnPreHit?.Invoke(_hitTargets[i].Item1.ClosestPoint(transform.position));
                // The shared damage data is reused for every target, so the direction is rewritten
                // per target. With zero force it is left unchanged.
                if(_damageData.KnockbackForce != 0)
                {
                    // This is a unit vector from the area centre out to the target's transform.
                    _damageData.KnockbackDirection = (_hitTargets[i].Item1.transform.position - transform.position).normalized;
                }
                float totalDamage = _hitTargets[i].Item2.TakeDamage(_damageData);
                OnHit?.Invoke(totalDamage);
            }
        }
    }
}
