using UnityEngine;

/// <summary>
/// Hitbox that will spawn lots of damage that will appear randomly [and then disappear] within his area.
/// </summary>
public class DeadWeightAttack : AOE
{
    [Header("Sub-attacks")]
    [SerializeField] private BeatSecondVariable _timeBeforeFirstAttack = new BeatSecondVariable(1f);
    [SerializeField] private float _spawnedDamageLifeTime = 0.45f;
    [SerializeField, Range(0f, 1f)] private float _subAttackAreaMultiplier = 0.3f;
    [SerializeField] private PoolableObjectReference _damageToSpawn;

    /// <summary>
    /// Visual offset of the tile in following the DeadWeightAttack object it is spawned from.
    /// </summary>
    [SerializeField] protected Vector2 _spawnOffset = Vector2.zero;

    /// <summary>
    /// Visual scale of the tile in following the DeadWeightAttack object it is spawned from.
    /// </summary>
    [SerializeField] protected Vector3 _spawnScale = Vector3.one;

    [Header("VFX")]
    [SerializeField] protected PoolableObjectReference _preExplosionVFX;
    [SerializeField] private BeatSecondVariable _offsetPreExplosionVFX = new BeatSecondVariable(1f);
    [SerializeField] protected Transform _vfxParent;
    [SerializeField] protected bool _multiplyZScaleByParent;
    protected BeatSecondVariable _hitInterval = new BeatSecondVariable(0f);
    protected float _timeSinceLastInterval = 0f;
    /// <summary>
    /// Stored as a float but always floored to a whole count in Initialize.
    /// </summary>
    protected float _projectileCount = 0f;
    protected DamageContext _damageContext;

    protected VFXObject _preExplosionVFXObject;
    protected float _remainingTime;
    protected bool _attacking;
    protected bool _preparing;

    /// <summary>
    /// This is the floor for the phase timers, so each countdown starts positive and Update still
    /// moves to the next phase.
    /// </summary>
    private const float MIN_TIME = 0.01f;

    private void OnValidate()
    {
        float spawnedImpactHalfDuration = 90f;
        float VFXExpectedDuration = 60f;
        // The cap depends on the unit. For beat-based times it is the value × 60 / 90: 1.5 gives
        // 1.0. Otherwise it is the raw value.
        if (_spawnedDamageLifeTime > (_timeBeforeFirstAttack.IsInBeats ? _timeBeforeFirstAttack * VFXExpectedDuration / spawnedImpactHalfDuration : _timeBeforeFirstAttack))
        {
            _spawnedDamageLifeTime = _timeBeforeFirstAttack.IsInBeats ? _timeBeforeFirstAttack * VFXExpectedDuration / spawnedImpactHalfDuration : _timeBeforeFirstAttack;
            Peldedex.Logs.Log.PostWarning($"Time before first impact shorter than shortest potential VFX intro");
        }
    }

    /// <summary>
    /// Uses the given initialization context upon the DeadWeightAttack object before all ManuallyInitiliazed are initialized.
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
                // The context is kept only when dynamic stats are present. SpawnDamage later reads
                // its position, source and stats.
                _damageContext = damageContext;

                _area = (damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Area) + damageContext.DynamicStats.GetStat(EWeaponStatType.Area)).GetAmount();

                _damageData.PhysicalDamage = (damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Damage) + damageContext.DynamicStats.GetStat(EWeaponStatType.Damage)).GetAmount();
                _damageData.KnockbackForce = (damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.Knockback) + damageContext.DynamicStats.GetStat(EWeaponStatType.Knockback)).GetAmount();
            }
        }

        // The area is a radius, so the scale is the diameter, e.g. area 2 → scale 4.
        transform.localScale = new Vector3(_area * 2f, _area * 2f, 1);
    }

    /// <summary>
    /// Uses the given initialization context upon the DeadWeightAttack object.
    /// </summary>
    /// <param name="context">The context from which to initialize the damage.</param>
    public override void Initialize(InitializationContext context)
    {
        base.Initialize(context);

        DamageContext damageContext = context as DamageContext;
        if (damageContext != null)
        {
            if (damageContext.DynamicStats != null)
            {
                _hitInterval = new BeatSecondVariable((damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.HitInterval) + damageContext.DynamicStats.GetStat(EWeaponStatType.HitInterval)).GetAmount(), isInBeats: true);
                _hitInterval = _hitInterval.GetOtherUnit();
                // Flooring drops fractional counts: 2.7 projectiles spawn 2.
                _projectileCount = Mathf.FloorToInt((damageContext.LinkedStats.GetBuffedStat(EWeaponStatType.ProjectileCount) + damageContext.DynamicStats.GetStat(EWeaponStatType.ProjectileCount)).GetAmount());
            }
        }

        // The attack phase ends early by the pre-explosion VFX offset, e.g. a 3 s lifetime with a
        // 1 s offset leaves 2 s of attacking.
        _remainingTime = Mathf.Max(_lifeTime - _offsetPreExplosionVFX.GetSeconds(), MIN_TIME);
        // The first spawn is delayed so its start plus the spawned lifetime equals the time before
        // the first attack: 1 s − 0.45 s = first spawn after 0.55 s.
        _timeSinceLastInterval = _timeBeforeFirstAttack.GetSeconds() - _spawnedDamageLifeTime;
        if (_timeSinceLastInterval < 0f)
        {
            _timeSinceLastInterval = 0f;
            Peldedex.Logs.Log.PostWarning("Timing missmatch between time to first impact and preview impact lifetime, which means timings are possibly wrong!");
        }
        _attacking = true;
        // Re-enables Update when a pooled instance is reused.
        enabled = true;
    }

    /// <summary>
    /// Performs soft destruction upon the DeadWeightAttack object and all of its children (manually initialized)
    /// </summary>
    public override void SoftDestroy()
    {
        base.SoftDestroy();

        if(_preExplosionVFXObject != null)
        {
            _preExplosionVFXObject.Stop();
            _preExplosionVFXObject = null;
        }

        _damageContext = null;
        _remainingTime = 0f;
        _timeSinceLastInterval = 0f;
        // The area resets to 1, not 0.
        _area = 1f;
        _attacking = false;
        _preparing = false;
    }

    /// <summary>
    /// Handles transition from preview to attack as well as spawning projectiles on the ground.
    /// </summary>
    protected override void Update()
    {
        // The phases run in order: attacking, then preparing once the timer runs out, then
        // destruction at the end of preparing.
        if(_remainingTime > 0f)
        {
            _remainingTime -= Time.deltaTime;
            if (_remainingTime <= 0f)
            {
                if(_preparing)
                {
                    OnLifetimeEnded?.Invoke();
                    DestroyDamage();
                }
                else if(_attacking)
                {
                    PrepareFullAreaDamage();
                }
            }
        }

        if (_attacking)
        {
            // The spawn countdown runs only while attacking, so no sub-attacks spawn during the
            // preparing phase.
            _timeSinceLastInterval -= Time.deltaTime;
            if (_timeSinceLastInterval <= 0f)
            {
                for (int i = 0; i < _projectileCount; i++)
                {
                    SpawnDamage();
                }
                // The interval is added to the overshoot rather than replacing it, which keeps the
                // spacing steady. At most one batch spawns per frame.
                _timeSinceLastInterval += _hitInterval;
            }
        }
    }

    /// <summary>
    /// Prepares the DeadWeightAttack object to switch from preview to attack mode.
    /// </summary>
    private void PrepareFullAreaDamage()
    {
        if(_preExplosionVFX != null)
        {
            Vector3 adjustedScale = _spawnScale;
            if(_multiplyZScaleByParent && _vfxParent != null)
            {
                // The z scale is multiplied by the parent's x scale.
                adjustedScale.z *= _vfxParent.localScale.x;
            }
            PooledObjects.Instance.AcquireObject(_preExplosionVFX, new VFXContext(gameObject, _spawnOffset, Quaternion.identity, adjustedScale, _vfxParent), OutVFXSpawned);
        }

        // The preparing phase lasts the VFX offset. The overshoot below zero is added, so both
        // phases together about equal the lifetime.
        _remainingTime = Mathf.Max(_remainingTime + _offsetPreExplosionVFX.GetSeconds(), MIN_TIME);
        _attacking = false;
        _preparing = true;
    }

    /// <summary>
    /// Callback for when the dead weight attack's VFX is spawned. 
    /// </summary>
    /// <param name="manuallyInitialized">The dead weight attack's VFX object.</param>
    protected virtual void OutVFXSpawned(ManuallyInitialized manuallyInitialized)
    {
        _preExplosionVFXObject = manuallyInitialized.GetComponent<VFXObject>();
    }

    /// <summary>
    /// Spawns a damage thats part of this dead weight attack.
    /// </summary>
    private void SpawnDamage()
    {
        Vector2 randomPos = Random.insideUnitCircle;
        // The offset is at most area × (1 − multiplier): area 2 and multiplier 0.3 put centres
        // within 1.4, leaving 0.6 for the sub-attack's own size.
        randomPos *= _area * (1 - _subAttackAreaMultiplier);
        // Sub-attacks are centred on the context position, not the current transform.
        Vector2 posToSpawnDamage = _damageContext.Position + randomPos;

        StatModifications<EWeaponStatType> extraStats = new StatModifications<EWeaponStatType>(_damageContext.DynamicStats);
        // Each sub-attack gets its own StatModifications with a multiplicative area factor.
        extraStats.UpdateStat(EWeaponStatType.Area, new BaseStatUpgrade(EValueScalingMethod.Multiplicative, _subAttackAreaMultiplier));

        PooledObjects.Instance.AcquireObject(_damageToSpawn, new DamageContext(_damageContext.SourceObject, posToSpawnDamage, Quaternion.identity, null, _damageContext.LinkedStats, extraStats));
    }
}
