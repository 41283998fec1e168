using UnityEngine;

/// <summary>
/// Zone in which enemies are damaged at intervals, with the total damage being spread across the whole attack.
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class DamagingAreaSpreadOverLifeTime : DamagingArea
{
    /// <summary>
    /// Uses the given initialization context upon the DamagingAreaSpreadOverLifeTime object.
    /// </summary>
    /// <param name="context">The context from which to initialize the damage.</param>
    public override void Initialize(InitializationContext context)
    {
        base.Initialize(context);
        // A zero-duration lifetime skips the scaling, which avoids dividing by zero; the full
        // damage then applies to each hit.
        if (_lifeTime.Duration != 0)
        {
            // The total is spread over the hits: 100 damage, a 0.5 s interval and a 2 s lifetime
            // give 25 per hit, four times.
            _damageData.PhysicalDamage *= _hitInterval.GetSeconds() / _lifeTime.GetSeconds();
        }
    }
}
