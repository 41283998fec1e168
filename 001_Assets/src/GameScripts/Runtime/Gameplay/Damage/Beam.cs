/*
 * Deals repeated damage to every enemy inside a stretched trigger for the length of the beam's
 * lifetime. Area sets the beam's width when it is placed, and Initialize reads damage and hit
 * interval from the weapon stats. Trigger enter and exit keep a list of targets inside the beam,
 * and Update damages the whole list each time the hit interval elapses. SoftDestroy empties the
 * list and the timer so a pooled beam starts fresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Beam : Damage
{
    private BeatSecondVariable _hitInterval = new BeatSecondVariable(0f, isInBeats: true);
    private float _area;
    
    private List<Tuple<Collider2D, IDamageable>> _hitTargets = new List<Tuple<Collider2D, IDamageable>>();
    
    private float _timeSinceLastInterval;
    
    public override void EarlyInitialize(InitializationContext context)
    {
        base.EarlyInitialize(context);
        
        var auraContext = context as DamageContext;

        if(auraContext != null)
        {
            _area = (auraContext.LinkedStats.GetBuffedStat(EWeaponStatType.Area) +
                     auraContext.DynamicStats.GetStat(EWeaponStatType.Area)).GetAmount();
        }

        // Only the Y axis is scaled, to twice Area. An Area of 1.5 gives a height of 3 and leaves
        // the length untouched.
        transform.localScale = new Vector3(1, (_area) * 2, 1);
    }

    public override void Initialize(InitializationContext context)
    {
        var auraContext = context as DamageContext;

        if(auraContext != null)
        {
            _damageData.PhysicalDamage = (auraContext.LinkedStats.GetBuffedStat(EWeaponStatType.Damage) +
                                          auraContext.DynamicStats.GetStat(EWeaponStatType.Damage)).GetAmount();

            // The interval stat is expressed in beats and switched to the other unit before Update
            // compares it against accumulated Time.deltaTime.
            _hitInterval = new BeatSecondVariable((auraContext.LinkedStats.GetBuffedStat(EWeaponStatType.HitInterval) +
                                auraContext.DynamicStats.GetStat(EWeaponStatType.HitInterval)).GetAmount(), isInBeats: true);
            
            _hitInterval = _hitInterval.GetOtherUnit();
        }

        // Runs after the fields above are set, so the base lifetime, crit and status stats and
        // enabling the component come last.
        base.Initialize(context);
    }

    public override void SoftDestroy()
    {
        base.SoftDestroy();
        
        _hitTargets.Clear();
        
        _timeSinceLastInterval = 0f;
    }
    
    void OnTriggerEnter2D(Collider2D collision)
    {
        // Tests the collider's layer bit against the mask; layer 8, for example, checks bit 256.
        // The layer check comes first, so non-enemies never pay for the component lookup.
        if ((_enemyLayer.value & (1 << collision.gameObject.layer)) != 0 && collision.TryGetComponent<IDamageable>(out var damageable))
        {
            _hitTargets.Add(new Tuple<Collider2D, IDamageable>(collision, damageable));
        }
    }

    protected override void Update()
    {
        base.Update();
        
        // base.Update may have ended the lifetime this frame. In that case no hit is dealt.
        if(_destroying)
            return;

        _timeSinceLastInterval += Time.deltaTime;
        
        if(_timeSinceLastInterval >= _hitInterval)
        {
            for(int i = _hitTargets.Count - 1; i >= 0; --i)
            {
                if(_hitTargets[i].Item2 != null)
                {
                    OnPreHit?.Invoke(_hitTargets[i].Item1.ClosestPoint(transform.position));
                    
                    float damageAmount = _hitTargets[i].Item2.TakeDamage(_damageData);
                    
                    OnHit?.Invoke(damageAmount);
                }
            }
            
            // Subtracting the interval instead of zeroing it keeps the overshoot. With a 0.5 s
            // interval and 0.52 s accumulated, 0.02 s carries into the next interval. At most one
            // volley is dealt per frame.
            _timeSinceLastInterval -= _hitInterval; 
        }
    }
    
    void OnTriggerExit2D(Collider2D collision)
    {
        // Exit does not check the layer. Untracked colliders give -1 and are ignored, and only the
        // first matching entry is removed.
        int index = _hitTargets.FindIndex(tuple => tuple.Item1 == collision);
        if(index >= 0)
        {
            _hitTargets.RemoveAt(index);
        }
    }
}
