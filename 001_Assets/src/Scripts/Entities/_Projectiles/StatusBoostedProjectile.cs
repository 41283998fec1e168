/*
 * Projectile that adds a share of physical damage against enemies already carrying a chosen
 * status. Each trigger contact with a collider on the enemy layer does several things. It sets
 * knockback away from the source. It builds a per-hit DamageData that is boosted only when the
 * target has _linkedStatus. It invokes OnPreHit and OnHit around TakeDamage. It then counts down
 * piercing until it soft-destroys.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class StatusBoostedProjectile : Projectile
{   
    [SerializeField]
    private EStatusType _linkedStatus;

    [Header("StatusBoostedProjectile Parameters"), Space, Range(0f, 1f), SerializeField]
    private float _percentageDamageIncrease = 0.2f;

    protected override void OnTriggerEnter2D(Collider2D collision)
    {
        // Runs while damage is on, or while pierce counting is still live with both counts at zero
        // or above.
        if (_shouldDamage || (_destroyOnMaxPiercePassed && _totalPierceCount >= 0 && _remainingPierceCount >= 0)) {
            if (((1 << collision.gameObject.layer) & _enemyLayer) != 0 && collision.TryGetComponent<IDamageable>(out IDamageable damageable)) {
                if (_damageData.KnockbackForce != 0f && !_ignoreKnockback) {
                    _damageData.KnockbackDirection = ((Vector2)collision.transform.position - (Vector2)_source.position).normalized;
                }

                if (_shouldDamage) {
                    DamageData boostedDamageData = new DamageData(_damageData);
                    if (collision.TryGetComponent<ISubjectToStatusEffects>(out ISubjectToStatusEffects affectedByStatus) && affectedByStatus.AffectedByStatus(_linkedStatus)) {
                        affectedByStatus.ApplyStatus(EStatusType.Infected, 0);
                        // With the default 0.2 and 50 physical damage, the hit deals 50 + 0.2 × 50
                        // = 60.
                        boostedDamageData.PhysicalDamage += _percentageDamageIncrease * boostedDamageData.PhysicalDamage; //Simple damage amount no conversion from scaled value to percentage
                        StatisticsHelper.AddInt("TriggerBulletWithYourName", 1, true);
                    }

                    OnPreHit?.Invoke(collision.ClosestPoint(transform.position));
                    float damageDone = damageable.TakeDamage(boostedDamageData);
                    OnHit?.Invoke(damageDone);
                }
                // Decrements on every qualifying contact, even when _shouldDamage is off. With 2
                // pierces left, the third contact reaches -1 and soft-destroys.
                _remainingPierceCount--;
                if (_destroyOnMaxPiercePassed && _remainingPierceCount == -1) {
                    _manuallyInitialized.SoftDestroy();
                }
            }
        }
    }
}
