/*
 * Projectile that keeps damaging and pushing the enemies it overlaps, ticking on a stat-driven hit
 * interval. Entering a target hits it at once and tracks it; exits are queued and applied before
 * the next periodic round. Every hit, on entry or periodic, spends one pierce, and running out can
 * return the projectile to the pool in the middle of a round. Knockback follows the projectile's
 * movement direction, so targets are carried along rather than thrown outward.
 */
using System.Collections.Generic;
using UnityEngine;

public class ContinuousPushingProjectile : Projectile
{
        private BeatSecondVariable _hitInterval;
        
        private float _timeSinceLastInterval;

        private Dictionary<Collider2D, IDamageable> _damageTargets = new Dictionary<Collider2D, IDamageable>();

        private List<Collider2D> _objectsToRemove = new List<Collider2D>();

        public override void Initialize(InitializationContext context)
        {
            base.Initialize(context);
            
            var projectileContext = context as ProjectileContext;

            if(projectileContext != null)
            {
                _hitInterval = new BeatSecondVariable((projectileContext.LinkedStats.GetBuffedStat(EWeaponStatType.HitInterval) +
                                                       projectileContext.DynamicStats.GetStat(EWeaponStatType.HitInterval)).GetAmount(), isInBeats: true);
            
                _hitInterval = _hitInterval.GetOtherUnit();
            }
        }

        public override void SoftDestroy()
        {
            base.SoftDestroy();

            _damageTargets.Clear();
            _objectsToRemove.Clear();
            
            _timeSinceLastInterval = 0f;

            // Leaves a placeholder negative interval until the next Initialize reads the stat
            // again.
            _hitInterval = new BeatSecondVariable(-1);
        }

        protected override void Update()
        {
            base.Update();

            _timeSinceLastInterval += Time.deltaTime;
            
            if(_timeSinceLastInterval >= _hitInterval)
            {
                DoHit();
            
                _timeSinceLastInterval -= _hitInterval; 
            }
        }

        protected override void OnTriggerEnter2D(Collider2D collision)
        {
            // Targets are tracked even when the projectile deals no damage, as long as pierce
            // limits are active, so contacts still consume pierce.
            if(_shouldDamage || (_destroyOnMaxPiercePassed && _totalPierceCount >= 0 && _remainingPierceCount >= 0))
            {
                if ((_enemyLayer.value & (1 << collision.gameObject.layer)) != 0 && 
                    collision.TryGetComponent<IDamageable>(out var damageable))
                {
                    if(!_damageTargets.ContainsKey(collision))
                    {
                        _damageTargets.Add(collision, damageable);
                    }

                    TryDamage(collision, damageable);
                }
            }
        }

        protected virtual void OnTriggerExit2D(Collider2D collision)
        {
            if(_shouldDamage || (_destroyOnMaxPiercePassed && _totalPierceCount >= 0 && _remainingPierceCount >= 0))
            {
                if((_enemyLayer.value & (1 << collision.gameObject.layer)) != 0 && _damageTargets.ContainsKey(collision))
                {
                    _objectsToRemove.Add(collision);
                }
            }
        }
        
        private void TryDamage(Collider2D collider, IDamageable damageable)
        {
            if(_damageData.KnockbackForce != 0)
            {
                // Knockback follows travel, not the offset to the target, so every overlapped
                // enemy is pushed the same way.
                _damageData.KnockbackDirection = _moveDirection.normalized;
            }

            if(_shouldDamage)
            {
                OnPreHit?.Invoke(collider.ClosestPoint(transform.position));
                
                float damageAmount = damageable.TakeDamage(_damageData);
                
                OnHit?.Invoke(damageAmount);
            }

            // Counts every contact, repeated periodic ones included. Starting from 2, the third
            // contact brings it to -1 and destroys the projectile.
            _remainingPierceCount--;
            
            if(_destroyOnMaxPiercePassed && _remainingPierceCount == -1)
            {
                _manuallyInitialized.SoftDestroy();
                
                return;
            }
        }

        private void DoHit()
        {
            for(int i = _objectsToRemove.Count - 1; i >= 0; --i)
            {
                if(_damageTargets.ContainsKey(_objectsToRemove[i]))
                {
                    _damageTargets.Remove(_objectsToRemove[i]);
                }
            }
            
            _objectsToRemove.Clear();

            // Iterates a copy because TryDamage can soft-destroy the projectile partway through
            // the round. The Count check stops the loop once the targets have been cleared.
            foreach(var kv in new List<KeyValuePair<Collider2D, IDamageable>>(_damageTargets))
            {
                TryDamage(kv.Key, kv.Value);

                if(_damageTargets.Count == 0)
                {
                    break;
                }
            }
        }
}
