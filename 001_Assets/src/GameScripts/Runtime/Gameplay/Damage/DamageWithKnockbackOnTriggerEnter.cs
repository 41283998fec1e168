using UnityEngine;

public class DamageWithKnockbackOnTriggerEnter : Damage
{
        [SerializeField]
        private bool _ignoreLifeTime;
        
        public override void Initialize(InitializationContext context)
        {
            var auraContext = context as DamageContext;
            
            if(auraContext != null)
            {
                bool hasDynamicStats = auraContext.DynamicStats != null;
                
                _damageData.KnockbackForce = (hasDynamicStats ? auraContext.LinkedStats.GetBuffedStat(EWeaponStatType.Knockback) +
                                                                auraContext.DynamicStats.GetStat(EWeaponStatType.Knockback) : 
                    auraContext.LinkedStats.GetBuffedStat(EWeaponStatType.Knockback)).GetAmount();
                
                _damageData.PhysicalDamage = (hasDynamicStats ? auraContext.LinkedStats.GetBuffedStat(EWeaponStatType.Damage) +
                                                        auraContext.DynamicStats.GetStat(EWeaponStatType.Damage) : 
                    auraContext.LinkedStats.GetBuffedStat(EWeaponStatType.Damage)).GetAmount();

                var area = (hasDynamicStats ? auraContext.LinkedStats.GetBuffedStat(EWeaponStatType.Area) + auraContext.DynamicStats.GetStat(EWeaponStatType.Area) : 
                    auraContext.LinkedStats.GetBuffedStat(EWeaponStatType.Area)).GetAmount();
                
                transform.localScale = new Vector3(area * 2, area * 2, 1);
            }
            
            base.Initialize(context);
        }

        protected override void Update()
        {
            // With this flag set the lifetime never ticks down, so the object stays until
            // something else calls DestroyDamage or SoftDestroy.
            if(_ignoreLifeTime) return;
            
            base.Update();
        }

        protected virtual void OnTriggerEnter2D(Collider2D collider)
        {
            // No layer filter is applied: anything with IDamageable is hit, once per entry.
            if(collider.TryGetComponent<IDamageable>(out var damageable))
            {
                OnPreHit?.Invoke(collider.ClosestPoint(transform.position));
                
                if(_damageData.KnockbackForce != 0)
                {
                    // Knockback snaps to the object's right axis or its opposite, whichever side
                    // the target is on. With right (1,0) and the target at (-0.6,0.8), the dot
                    // product is -0.6, so the target is pushed left.
                    Vector2 relativeDirection = (collider.transform.position - transform.position).normalized;

                    float dot = Vector2.Dot(transform.right, relativeDirection);

                    _damageData.KnockbackDirection = dot > 0 ? transform.right : -transform.right;
                }
                
                float damageAmount = damageable.TakeDamage(_damageData);
                
                OnHit?.Invoke(damageAmount);
            }
        }
}
