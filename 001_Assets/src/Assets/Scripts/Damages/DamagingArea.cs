using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Zone in which enemies are damaged at intervals.
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class DamagingArea : Damage
{
    /// <summary>
    /// Once this many targets are tracked, new colliders are ignored. A collider rejected on entry
    /// is only considered again if it exits and re-enters, even when a slot frees up.
    /// </summary>
    [SerializeField] private int _maxHitAmount = 5;

    protected BeatSecondVariable _hitInterval = new BeatSecondVariable(0f);
    protected float _timeSinceLastInterval = 0f;
    protected float _area = 0f;

    /// <summary>
    /// Each damageable is stored with its collider so exit can find it by collider, and each tick
    /// can hit it without another GetComponent.
    /// </summary>
    protected List<Tuple<Collider2D, IDamageable>> _hitTargets = new List<Tuple<Collider2D, IDamageable>>();

    /// <summary>
    /// Uses the given initialization context upon the DamagingArea object before all ManuallyInitiliazed are initialized.
    /// </summary>
    /// <param name="context">The context from which to initialize the damage.</param>
    public override void EarlyInitialize(InitializationContext context)
    {
        base.EarlyInitialize(context);

        DamageContext damageContext = context as DamageContext;
        if (damageContext != null)
        {
            if (damageContext.DynamicStats != null)
            {
                // The area is only recomputed when dynamic stats are present. Otherwise it keeps
                // its previous value.
                _area = (damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Area) + damageContext.DynamicStats.GetStat(EWeaponStatType.Area)).GetAmount();
            }
        }

        // The area is a radius, so the scale is the diameter: an area of 1.5 gives an x/y scale of
        // 3, with z left at 1.
        transform.localScale = new Vector3(_area * 2, _area * 2, 1);
    }

    /// <summary>
    /// Uses the given initialization context upon the DamagingArea object.
    /// </summary>
    /// <param name="context">The context from which to initialize the damage.</param>
    public override void Initialize(InitializationContext context)
    {
        DamageContext damageContext = context as DamageContext;
        if (damageContext != null)
        {
            if (damageContext.DynamicStats != null)
            {
                _damageData.PhysicalDamage = (damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Damage) + damageContext.DynamicStats.GetStat(EWeaponStatType.Damage)).GetAmount();
                // The hit interval stat is in beats. GetOtherUnit turns it into the unit Update
                // compares against Time.deltaTime.
                _hitInterval = new BeatSecondVariable((damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.HitInterval) + damageContext.DynamicStats.GetStat(EWeaponStatType.HitInterval)).GetAmount(), isInBeats: true);
                _hitInterval = _hitInterval.GetOtherUnit();
            }
        }

        // The damage and interval are set before the base initialization runs.
        base.Initialize(context);
    }

    /// <summary>
    /// Performs soft destruction upon the damaging area object and all of its children (manually initialized)
    /// </summary>
    public override void SoftDestroy()
    {
        base.SoftDestroy();

        // A pooled reuse starts with no tracked targets and a fresh interval timer.
        _hitTargets.Clear();
        _timeSinceLastInterval = 0f;
    }

    /// <summary>
    /// When another 2D collider enters the trigger zone of the attached 2D collider.
    /// </summary>
    /// <param name="collision">The other actively simulated 2D collider that entered the trigger zone.</param>
    protected virtual void OnTriggerEnter2D(Collider2D collision)
    {
        // Targets are accepted only if the list has room, the collider's layer bit is in the enemy
        // mask, and it carries an IDamageable.
        if (_hitTargets.Count < _maxHitAmount && ((_enemyLayer & (1 << collision.gameObject.layer)) != 0) && collision.TryGetComponent(out IDamageable damageable))
        {
            _hitTargets.Add(new Tuple<Collider2D, IDamageable>(collision, damageable));
        }
    }

    /// <summary>
    /// Handles damage timing and dealing.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (_destroying)
            return;
        
        _timeSinceLastInterval += Time.deltaTime;
        // At most one hit per frame, even if several intervals have elapsed. A zero interval hits
        // every frame.
        if (_timeSinceLastInterval >= _hitInterval)
        {
            DoDamage();

            // The overshoot is carried over so hit timing doesn't drift. For example, a 0.5 s
            // interval reached at 0.52 s leaves 0.02 s toward the next hit.
            _timeSinceLastInterval -= _hitInterval;
        }
    }

    /// <summary>
    /// Actually deals damage to targets in the zone.
    /// </summary>
    protected virtual void DoDamage()
    {
        // Iterating from the end keeps the loop valid if the current entry is removed while it is
        // being hit.
        for (int i = _hitTargets.Count - 1; i >= 0; i--)
        {
            // Entries with a null damageable are skipped but stay in the list until their collider
            // exits.
            if (_hitTargets[i].Item2 != null)
            {
                // The pre-hit point is the spot on the target's collider nearest the area centre.
                OnPreHit?.Invoke(_hitTargets[i].Item1.ClosestPoint(transform.position));
                float totalDamage = _hitTargets[i].Item2.TakeDamage(_damageData);
                OnHit?.Invoke(totalDamage);
            }
        }
    }

    /// <summary>
    /// When another 2D collider exits the trigger zone of the attached 2D collider.
    /// </summary>
    /// <param name="collision">The other actively simulated 2D collider that exited the trigger zone.</param>
    protected virtual void OnTriggerExit2D(Collider2D collision)
    {
        // Matching is by collider reference, and only the first match is removed. Colliders that
        // were never accepted are ignored.
        int indexInList = _hitTargets.FindIndex((Tuple<Collider2D, IDamageable> tuple) => tuple.Item1 == collision);
        if (indexInList >= 0)
            _hitTargets.RemoveAt(indexInList);
    }
}
