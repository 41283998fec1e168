/*
 * Provides two circle queries on an AOE. ExploseGivenRange resizes the object to the given range
 * and damages colliders carrying both Enemy and Health, then adds the overlap count to a
 * statistic. DestroyExpInArea soft-destroys experience drops within _area, using its own contact
 * filter built in Awake.
 */
using UnityEngine;

public class ExpKillArea : AOE
{
    [SerializeField] private LayerMask _expLayer = 0;
    
    private ContactFilter2D _expContactFilter;
    protected override void Awake()
    {
        base.Awake();

        _expContactFilter = new ContactFilter2D();
        // Includes trigger colliders and limits results to the experience layer.
        _expContactFilter.useTriggers = true;
        _expContactFilter.useLayerMask = true;
        _expContactFilter.layerMask = _expLayer;
    }

    public override void ExploseGivenRange(float range)
    {

        // Range is a radius, so the visual diameter is twice it.
        transform.localScale = new Vector3(range * 2, range * 2, 1);

        _hits.Clear();

        // The overlap results refill the reused _hits list, which is why it is cleared first.
        int obstacleCount = Physics2D.OverlapCircle(transform.position, range, _contactFilter, _hits);

        if (obstacleCount == 0)
            return;

        foreach (Collider2D hit in _hits)
        {
            if (hit.TryGetComponent(out Enemy enemy) && hit.TryGetComponent(out Health health))
            {
                OnPreHit?.Invoke(hit.ClosestPoint(transform.position));
                float totalDamage = health.TakeDamage(_damageData);
                OnHit?.Invoke(totalDamage);
            }
        }

        // Adds the number of overlapping colliders found.
        StatisticsHelper.AddInt("GhostInTheFogExplosionKills", obstacleCount);
    }

    public void DestroyExpInArea()
    {
        _hits.Clear();

        int obstacleCount = Physics2D.OverlapCircle(transform.position, _area, _expContactFilter, _hits);

        if (obstacleCount == 0)
            return;

        foreach (Collider2D hit in _hits)
        {
            if (hit.TryGetComponent(out IntDrop drop))
            {
                // Only drops of the EXP type are removed; other drops in range stay.
                if(drop.GetDropType() == EDropType.EXP)
                {
                    if (hit.TryGetComponent(out ManuallyInitialized manuallyInitialized))
                    {
                        manuallyInitialized.SoftDestroy();
                    }
                }
            }
        }
    }
}
