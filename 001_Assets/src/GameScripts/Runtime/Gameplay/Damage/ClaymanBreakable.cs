/*
 * Breakable prop that shatters when struck by main-weapon damage. On that hit it spawns an
 * explosion and a piece of shrapnel from the pool, records statistics and returns itself to the
 * pool. The context saved in EarlyInitialize supplies the stats the spawned objects use. Clearing
 * it in PrepareForUsage and SoftDestroy makes later triggers do nothing until the prop is
 * initialized again.
 */
using QFSW.QC.Actions;
using Sirenix.Serialization;
using UnityEngine;

[RequireComponent(typeof(ManuallyInitialized))]
public class ClaymanBreakable : MonoBehaviour, IUseManualInitialization
{
    [SerializeField]
    private PoolableObjectReference _aoeObjectToSpawn, _projectileObjectToSpawn;

    private InitializationContext _initializationContext;

    private ManuallyInitialized _manuallyInitialized;
    
    public void EarlyInitialize(InitializationContext context)
    {
        _initializationContext = context;
    }

    public void Initialize(InitializationContext context)
    {
    }

    public void LateInitialize(InitializationContext context)
    {
    }

    public void PrepareForUsage()
    {
        _initializationContext = null;
    }

    public void SoftDestroy()
    {
        _initializationContext = null;
    }

    void Awake()
    {
        _manuallyInitialized = GetComponent<ManuallyInitialized>();
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if(!collision.TryGetComponent<MainWeaponDamage>(out _)) return;

        // A null or non-DamageContext context means the prop was not set up or has already broken,
        // so the hit is ignored.
        var context = _initializationContext as DamageContext;

        if(context != null)
        {
            PooledObjects.Instance.AcquireObject(_aoeObjectToSpawn, 
                new DamageContext(gameObject, transform.position, Quaternion.identity, 
                    null, context.LinkedStats, context.DynamicStats), OnSpawnAOE);

            // Points from the attacker to the prop. A prop at (2,0) hit from (0,0) gives (1,0), so
            // the shrapnel aims at (3,0), away from the weapon.
            Vector2 shrapnelDirection = ((Vector2)transform.position - (Vector2)collision.transform.position).normalized;
            
            PooledObjects.Instance.AcquireObject(_projectileObjectToSpawn, 
                new ProjectileContext(gameObject, transform.position, 
                    Quaternion.identity, null, context.LinkedStats, 
                    context.DynamicStats, transform, (Vector2)transform.position + shrapnelDirection), OnSpawnProjectile);
            
            AddBreakableStatistic();
            
            // Comes last so every spawn and statistic uses this object's position and context
            // before it is pooled.
            _manuallyInitialized.SoftDestroy();
        }
    }

    protected virtual void OnSpawnProjectile(ManuallyInitialized initialize)
    {
        if(initialize != null && initialize.TryGetComponent<Projectile>(out var projectile))
        {
            projectile.Launch();
        }
    }

    protected virtual void OnSpawnAOE(ManuallyInitialized initialize)
    {
        if(initialize != null && initialize.TryGetComponent<AOE>(out var aoe))
        {
            aoe.Explose();
        }
    }

    /// <summary>
    /// Virtual so other breakables can count their own statistics. This one adds 1 to a shared
    /// counter and to a prop-specific counter.
    /// </summary>
    protected virtual void AddBreakableStatistic()
    {
        StatisticsHelper.AddInt("BreakablesBroken", 1, true);
        StatisticsHelper.AddInt("ClaymanBreakablesBroken", 1, true);
    }
}
