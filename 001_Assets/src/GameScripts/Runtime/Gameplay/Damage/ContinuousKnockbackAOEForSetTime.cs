/*
 * Area effect that damages and pushes enemies outward while they stay inside it, for a fixed
 * lifetime. Enemies are hit on entry and then again every time the hit interval elapses. A
 * dictionary holds the colliders inside the area. Exits are queued and applied at the start of the
 * next periodic hit, so a target that left is not hit. The serialized forced lifetime replaces the
 * stat-based lifetime set by the base class.
 */
using System.Collections.Generic;
using UnityEngine;

public class ContinuousKnockbackAOEForSetTime : Damage
{
        [SerializeField]
        private BeatSecondVariable _forcedLifeTime = new BeatSecondVariable(2f);

        private BeatSecondVariable _hitInterval;

        /// <summary>
        /// Defaults to 1, so a context without dynamic stats still produces a 2×2 area.
        /// </summary>
        protected float _area = 1f;

        private float _timeSinceLastInterval;

        private Dictionary<Collider2D, IDamageable> _damageTargets = new Dictionary<Collider2D, IDamageable>();
        
        private List<Collider2D> _objectsToRemove = new List<Collider2D>();

        public override void EarlyInitialize(InitializationContext context)
        {
            base.EarlyInitialize(context);
            
            var auraContext = context as DamageContext;

            // Both stat sources are needed here; otherwise the previous area value and scale are
            // kept.
            if(auraContext != null && auraContext.DynamicStats != null)
            {
                _area = (auraContext.LinkedStats.GetBuffedStat(EWeaponStatType.Area) +
                         auraContext.DynamicStats.GetStat(EWeaponStatType.Area)).GetAmount();
            }

            // Area is doubled on both axes, so an Area of 1.5 scales the object to 3×3.
            transform.localScale = new Vector3((_area) * 2, (_area) * 2, 1f);
        }

        public override void Initialize(InitializationContext context)
        {
            base.Initialize(context);

            var auraContext = context as DamageContext;

            if(auraContext != null)
            {
                _hitInterval = new BeatSecondVariable((auraContext.LinkedStats.GetBuffedStat(EWeaponStatType.HitInterval) +
                                auraContext.DynamicStats.GetStat(EWeaponStatType.HitInterval)).GetAmount(), isInBeats: true);
            
                _hitInterval = _hitInterval.GetOtherUnit();

                _damageData.KnockbackForce = (auraContext.LinkedStats.GetBuffedStat(EWeaponStatType.Knockback) +
                                              auraContext.DynamicStats.GetStat(EWeaponStatType.Knockback)).GetAmount();
            }

            // Set after base.Initialize so it overrides the Lifetime stat. A value in beats is
            // converted, and one already in seconds is used as is.
            if(_forcedLifeTime.IsInBeats)
            {
                _lifeTime = _forcedLifeTime.GetOtherUnit();
            }
            else
            {
                _lifeTime = _forcedLifeTime;
            }
        }

        protected override void Update()
        {
            base.Update();

            _timeSinceLastInterval += Time.deltaTime;
            
            // The overshoot carries over, as in other interval damage. At most one round of hits
            // happens per frame.
            if(_timeSinceLastInterval >= _hitInterval)
            {
                DoHit();
            
                _timeSinceLastInterval -= _hitInterval; 
            }
        }

        protected void OnTriggerEnter2D(Collider2D collision)
        {
            if ((_enemyLayer.value & (1 << collision.gameObject.layer)) != 0 && 
                collision.TryGetComponent<IDamageable>(out var damageable))
            {
                // The first hit lands on entry rather than waiting for the next interval.
                TryDamage(collision, damageable);
                
                if(!_damageTargets.ContainsKey(collision))
                {
                    _damageTargets.Add(collision, damageable);
                }
            }
        }

        protected virtual void OnTriggerExit2D(Collider2D collision)
        {
            if((_enemyLayer.value & (1 << collision.gameObject.layer)) != 0 && _damageTargets.ContainsKey(collision))
            {
                _objectsToRemove.Add(collision);
            }
        }

        void DoHit()
        {
            // Removals are flushed before iterating so the loop never damages a target that left,
            // and the dictionary is never changed during enumeration.
            for(int i = _objectsToRemove.Count - 1; i >= 0; --i)
            {
                if(_damageTargets.ContainsKey(_objectsToRemove[i]))
                {
                    _damageTargets.Remove(_objectsToRemove[i]);
                }
            }
            
            _objectsToRemove.Clear();

            foreach(var kv in _damageTargets)
            {
                TryDamage(kv.Key, kv.Value);
            }
        }

        private void TryDamage(Collider2D collider, IDamageable damageable)
        {
            if(_damageData.KnockbackForce != 0)
            {
                // Pushes away from the center. With the area at (0,0) and an enemy at (3,4), the
                // direction is (0.6,0.8).
                Vector2 relativeDirection = (collider.transform.position - transform.position).normalized;

                _damageData.KnockbackDirection = relativeDirection;
            }
            
            OnPreHit?.Invoke(collider.ClosestPoint(transform.position));
            
            float damageAmount = damageable.TakeDamage(_damageData);
            
            OnHit?.Invoke(damageAmount);
        }
        
        public override void SoftDestroy()
        {
            base.SoftDestroy();
            
            // Only the target dictionary and timer are reset here. Leftover queued removals are
            // dropped at the next DoHit, when they no longer match any key.
            _damageTargets.Clear();

            _timeSinceLastInterval = 0f;
        }
}
