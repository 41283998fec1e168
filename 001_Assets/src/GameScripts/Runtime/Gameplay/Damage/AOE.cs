using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Damage that hits everything within a circle at once when it explodes. The radius of the circle is the
/// area stat of the linked weapon.
/// </summary>
public class AOE : Damage
{
    [SerializeField, Tooltip("Statistic that keeps the highest amount of targets hit by a single explosion, none when empty")]
    protected string _updateEnemiesHitKey = string.Empty;

    protected float _area = 1f;
    protected List<Collider2D> _hits = new List<Collider2D>();
    protected ContactFilter2D _contactFilter;

    protected virtual void Awake()
    {
        _contactFilter = new ContactFilter2D();
        _contactFilter.useTriggers = true;
        _contactFilter.useLayerMask = true;
        _contactFilter.layerMask = _enemyLayer;
    }

    public override void EarlyInitialize(InitializationContext context)
    {
        base.EarlyInitialize(context);

        if (context is DamageContext damageContext)
        {
            bool hasDynamic = damageContext.DynamicStats != null;
            _area = (hasDynamic ? damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Area) + damageContext.DynamicStats.GetStat(EWeaponStatType.Area) : damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Area)).GetAmount();
        }

        transform.localScale = new Vector3(_area * 2f, _area * 2f, 1f);
    }

    /// <summary>Damages every target within the area of this AOE.</summary>
    public virtual void Explose()
    {
        ExploseGivenRange(_area);
    }

    /// <summary>Damages every target within the given radius around this AOE.</summary>
    /// <param name="range">The radius of the explosion.</param>
    public virtual void ExploseGivenRange(float range)
    {
        transform.localScale = new Vector3(range * 2f, range * 2f, 1f);

        _hits.Clear();
        int hitCount = Physics2D.OverlapCircle(transform.position, range, _contactFilter, _hits);
        if (hitCount == 0)
        {
            return;
        }

        foreach (Collider2D hit in _hits)
        {
            if (hit.TryGetComponent(out IDamageable damageable))
            {
                OnPreHit?.Invoke(hit.ClosestPoint(transform.position));
                DoDamage(damageable);
            }
        }

        if (!string.IsNullOrEmpty(_updateEnemiesHitKey))
        {
            StatisticsHelper.SetMaxInt(_updateEnemiesHitKey, hitCount, true);
        }
    }

    protected void DoDamage(IDamageable damageable)
    {
        float damageDone = damageable.TakeDamage(_damageData);
        OnHit?.Invoke(damageDone);
    }
}
