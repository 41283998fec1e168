/*
 * Area blast that turns status effects on the targets it catches into one burst of damage. For
 * each Health target it checks every status flag in _statusToBurst. It scales damage from the
 * effect's per-application damage, remaining duration, the weapon damage stat and the target's
 * resist, deals it, and then cleanses that status. Targets with no burst status, or without
 * Health, take the ordinary _damageData hit instead. Initialize has to run first so _damageStat is
 * in place.
 */
using DG.Tweening;
using FMODUnity;
using Sirenix.OdinInspector;
using UnityEngine;

public class StatusBurstArea : AOE
{
    [SerializeField]
    private EStatusType _statusToBurst;
    [SerializeField]
    private float _damageToStatusBoostConversionMultiplier = 0.1f;
    [SerializeField]
    private float _minStatusDamageMultiplier = 1f;
    [SerializeField]
    private float _maxStatusDamageMultiplier = 2f;

    private BaseStat _damageStat;
    private string _burstKey = "";
    private const float PERCENT_MODIFICATION = .01f;

    public override void Initialize(InitializationContext context)
    {
        if (context is DamageContext damageContext && damageContext.DynamicStats != null)
        {
            // Only set when the context carries DynamicStats; otherwise bursts fall back to
            // _minStatusDamageMultiplier and the existing PhysicalDamage.
            _damageStat = damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Damage) + damageContext.DynamicStats.GetStat(EWeaponStatType.Damage);
        }
        base.Initialize(context);

        enabled = true;
        if (TryGetComponent(out UpdateDamageDone damageDone))
        {
            _burstKey = "BurstAreaWeapon" + ((int)damageDone.LinkedWeaponType).ToString();
        }
    }

    public override void ExploseGivenRange(float range)
    {
        // Scale is a diameter, so a range of 3 gives a 6 × 6 area.
        transform.localScale = new Vector3(range * 2, range * 2, 1);
        _hits.Clear();

        if (Physics2D.OverlapCircle(transform.position, range, _contactFilter, _hits) == 0) {
            return;
        }
        foreach (Collider2D collider in _hits) {
            bool damaged = true;
            if (collider.TryGetComponent(out Health health))
            {
                // Walks single-bit status flags by doubling from Poison until the value reaches
                // 256, testing each one against the _statusToBurst mask.
                for (EStatusType status = EStatusType.Poison; (int)status < 256; status = (EStatusType)((int)status * 2))
                {
                    if ((_statusToBurst & status) != 0 && health.AffectedByStatus(status))
                    {
                        float statusResist = 0f;
                        StatusEffect effect = health.GetStatus(status);
                        ECharacterStatType statResist = Health.GetStatForStatusResist(status); 
                        if (statResist != ECharacterStatType.Invalid)
                        {
                            statusResist = health.LinkedStats.GetBuffedStat(statResist).GetAmount();
                        }                        
                        // Resist is read as a percentage: 25 resist leaves 1 - 25 × 0.01 = 0.75 of
                        // the burst.
                        float percentModifier = 1f - statusResist * PERCENT_MODIFICATION;
                        // A damage stat of 15 gives 15 × 0.1 = 1.5, which is kept inside the
                        // default range of 1 to 2. Without a damage stat, the minimum is used.
                        float damageModifier = _damageStat != null ? Mathf.Clamp(_damageStat.GetAmount() * _damageToStatusBoostConversionMultiplier, _minStatusDamageMultiplier, _maxStatusDamageMultiplier) : _minStatusDamageMultiplier;
                        // Example: 4 damage per application, 3 remaining duration, 1.5 and 0.75
                        // give 4 × 3 × 1.5 × 0.75 = 13.5.
                        float damage = effect.DamageToApply(health) * (float)effect.StatusRemainingDuration * damageModifier * percentModifier;
                        
                        if (_damageStat != null)
                        {
                            // PhysicalDamage is read from the stat while the burst amount is added
                            // to it, so the burst rides on the weapon's damage rather than
                            // replacing it.
                            _damageStat.UpdateAmount(EValueScalingMethod.Additive, damage);
                            _damageData.PhysicalDamage = _damageStat.GetAmount();
                            _damageStat.UpdateAmount(EValueScalingMethod.Additive, damage, false);
                        }

                        health.DoDotDamage(_damageData.PhysicalDamage, true, status);
                        // A target that took any burst skips the ordinary hit below.
                        damaged = false;
                        GameDataTouchpoint.Instance.RunStats.AddFloat(_burstKey, 1);
                        // Once the target is dead, no further statuses are burst on it. A
                        // surviving target loses the status it just paid out.
                        if (health.CurrentHealth <= 0f)
                        {
                            break;
                        }
                        health.CleanseStatus(status);
                    }
                }
            }
            if (damaged && collider.TryGetComponent(out IDamageable damageable))
            {
                if (_damageStat != null)
                {
                    _damageData.PhysicalDamage = _damageStat.GetAmount();
                }
                if (damageable != null)
                {
                    OnPreHit?.Invoke(collider.ClosestPoint((Vector2)transform.position));
                    float damageDone = damageable.TakeDamage(_damageData);
                    OnHit?.Invoke(damageDone);
                }
            }
        }
    }
}
