/*
 * Runs a pooled hazard with a Health component that a linked War places, switches on and off, and
 * uses to spawn fire. Initialize stores the War from a DumpsterContext and moves the object near
 * colliders on the chosen layers. EnableDumpster turns on the collider, the activation VFX, the
 * looping ambient sound and the enabled sprite, and subscribes to the Health's death. That death,
 * or SoftDestroy, runs DisableDumpster, which reverses those steps and raises OnDumpsterDisable.
 * ActivateDumpster spawns a fire projectile carrying the War's transform and position, so
 * Initialize must run before it.
 */
using FMODUnity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Health))]
public class Dumpster : MonoBehaviour, IUseManualInitialization
{
    [Header("Placement correction")]
    [SerializeField] private float _rangeToCheck = 3;
    /// <summary>
    /// With the default mask of 0 no layer matches, so the search finds nothing and the dumpster
    /// stays at the requested position.
    /// </summary>
    [SerializeField] private LayerMask _layersToCheck = 0;

    [SerializeField] private PoolableObjectReference _fireToSpawn;
    [SerializeField] private InitialStats _fireStats;
    [SerializeField] private SpriteRenderer _renderer;
    [SerializeField] private Sprite _enabledSprite;
    [SerializeField] private Sprite _disabledSprite;

    [SerializeField] private Collider2D _healthCollider;

    [Header("VFX parameters")]
    [SerializeField] protected PoolableObjectReference _onActivateVFX;
    [SerializeField] protected Transform _parent;
    [SerializeField] protected Vector2 _spawnOffset = Vector2.zero;
    [SerializeField] protected Vector3 _spawnScale = Vector3.one;
    [SerializeField] protected bool _multiplyZScaleByParent;
    [SerializeField] protected bool _ignoreRotation;

    [Header("SFX Parameters")]
    [SerializeField] private EventReference _onRespawnSFX;
    [SerializeField] private EventReference _loopingAmbientSFX;
    [SerializeField] private EventReference _onSpawnHealSFX;

    public delegate void OnDumpsterDisableEvent();
    /// <summary>
    /// Raised by DisableDumpster, so listeners hear about both a death of the linked Health and a
    /// SoftDestroy.
    /// </summary>
    public OnDumpsterDisableEvent OnDumpsterDisable;

    // Health
    private Health _linkedHealth;
    private ManuallyInitialized _manuallyInitialized;

    // linkedBoss
    private War _linkedBoss;

    // SFX parameters
    private FMOD.Studio.EventInstance _ambientEventInstance;

    // VFX parameters
    protected VFXObject _spawnedVFX;    

    // Utils
    public bool IsEnabled => _linkedHealth != null && _linkedHealth.CurrentHealth > 0;

    /// <summary>
    /// Needs _linkedBoss, which only Initialize sets from a DumpsterContext and which SoftDestroy
    /// clears back to null.
    /// </summary>
    public void ActivateDumpster()
    {
        if (!_onSpawnHealSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(_onSpawnHealSFX, transform.position);
        }

        // Instantiate fire
        if (_fireToSpawn != null)
        {
            // The fire starts at the dumpster with identity rotation and uses the serialized fire
            // stats with an empty modification set. It also receives the War's transform, its
            // current position and the War itself, and OnFireSpawned runs once the pool hands it
            // over.
            PooledObjects.Instance.AcquireObject(_fireToSpawn,
                new DumpsterProjectileContext(
                    gameObject,
                    transform.position,
                    Quaternion.identity,
                    null,
                    _fireStats,
                    new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>()),
                    _linkedBoss.transform,
                    _linkedBoss.transform.position,
                    _linkedBoss
                    ),
                OnFireSpawned);
        }
    }

    private void OnFireSpawned(ManuallyInitialized spawnedFire)
    {
        // Acquired objects without a Projectile component are left unlaunched.
        if (spawnedFire.TryGetComponent<Projectile>(out var projectile))
        {
            projectile.Launch();
        }
    }

    public void EnableDumpster(bool isRespawn)
    {
        // The lazy lookup keeps this method usable even if PrepareForUsage did not fetch the
        // Health first.
        if (_linkedHealth == null)
        {
            _linkedHealth = GetComponent<Health>();
        }
        
        if (_healthCollider != null)
        {
            _healthCollider.enabled = true;
        }

        if (_onActivateVFX != null)
        {
            var scale = _spawnScale;

            // Example: a scale of (1,1,1) under a parent whose local x scale is -1 becomes
            // (1,1,-1).
            if(_multiplyZScaleByParent && _parent != null)
            {
                scale.z *= _parent.localScale.x;
            }

            PooledObjects.Instance.AcquireObject(_onActivateVFX,
                new VFXContext(gameObject,
                _parent == null ? transform.position : (Vector3)_spawnOffset,
                _ignoreRotation ? Quaternion.identity : transform.rotation,
                scale,
                _parent),
                VFXSpawned);
        }

        if (!_loopingAmbientSFX.IsNull)
        {
            // A new instance is made on every enable; StopAmbientSFX stops and releases it when
            // the dumpster is disabled or destroyed.
            _ambientEventInstance = RuntimeManager.CreateInstance(_loopingAmbientSFX);
            _ambientEventInstance.set3DAttributes(transform.position.To3DAttributes());
            _ambientEventInstance.start();
        }

        if (isRespawn && !_onRespawnSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(_onRespawnSFX, transform.position);
        }

        _renderer.sprite = _enabledSprite;

        _linkedHealth.Initialize(false);
        // DisableDumpster removes this handler again, so a later enable subscribes afresh.
        _linkedHealth.OnDeath += DisableDumpster;
    }

    protected virtual void VFXSpawned(ManuallyInitialized manuallyInitialized)
    {
        // Kept so that disable and destroy can stop the effect; if the object has no VFXObject
        // this stays null and nothing is stopped.
        _spawnedVFX = manuallyInitialized.GetComponent<VFXObject>();
    }

    /// <summary>
    /// origin is not read here, which is why SoftDestroy can pass null.
    /// </summary>
    private void DisableDumpster(GameObject origin)
    {
        if (_healthCollider != null)
        {
            _healthCollider.enabled = false;
        }

        if (_spawnedVFX != null)
        {
            _spawnedVFX.Stop();
            _spawnedVFX = null;
        }
        StopAmbientSFX();

        _renderer.sprite = _disabledSprite;

        _linkedHealth.OnDeath -= DisableDumpster;

        // Raised last, after the collider, effects, sound and sprite are all switched off.
        OnDumpsterDisable?.Invoke();
    }

    private void StopAmbientSFX()
    {
        // clearHandle leaves the handle invalid, so the repeated calls from DisableDumpster,
        // DestroyDumpster and OnDestroy stop and release the sound only once.
        if (_ambientEventInstance.isValid())
        {
            _ambientEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _ambientEventInstance.release();
            _ambientEventInstance.clearHandle();
        }
    }

    /// <summary>
    /// Stops the effect and the sound itself, then hands the object to
    /// ManuallyInitialized.SoftDestroy.
    /// </summary>
    public void DestroyDumpster()
    {
        if (_manuallyInitialized == null)
        {
            _manuallyInitialized = GetComponent <ManuallyInitialized>();
        }

        if (_spawnedVFX != null)
        {
            _spawnedVFX.Stop();
            _spawnedVFX = null;
        }
        StopAmbientSFX();

        _manuallyInitialized.SoftDestroy();
    }

    private void OnDestroy()
    {
        // Covers the object being destroyed while its ambient instance is still playing.
        StopAmbientSFX();
    }

    #region IUseManualInitialization
    public virtual void EarlyInitialize(InitializationContext context)
    {
        if (_linkedHealth == null)
        {
            _linkedHealth = GetComponent<Health>();
        }

        _linkedHealth.ChangeHealthEventLess(0);
    }

    public virtual void Initialize(InitializationContext context)
    {
        if (context is DumpsterContext dumpsterContext)
        {
            // Store boss
            _linkedBoss = dumpsterContext.LinkedWar;

            transform.position = dumpsterContext.Position;

            // Correct position and direction
            Collider2D[] colliders = Physics2D.OverlapCircleAll(dumpsterContext.Position, _rangeToCheck, _layersToCheck);

            // Correction only happens when at least one collider is in range; otherwise the
            // requested position stands.
            if (colliders.Length > 0)
            {
                Bounds combinedBounds = default;
                // The first hit seeds the bounds and each later hit is encapsulated, giving one
                // box around all of them.
                foreach (Collider2D collider in colliders)
                {
                    if(combinedBounds == default)
                    {
                        combinedBounds = collider.bounds;
                    }
                    else
                    {
                        combinedBounds.Encapsulate(collider.bounds);
                    }
                }

                Vector2 bestPosition = dumpsterContext.Position;
                Vector2 clampedPosition = Vector2.zero;
                // Clamping pulls the requested point inside that box.
                clampedPosition.x = Mathf.Clamp(bestPosition.x, combinedBounds.min.x, combinedBounds.max.x);
                clampedPosition.y = Mathf.Clamp(bestPosition.y, combinedBounds.min.y, combinedBounds.max.y);     

                // Only the axis with the larger absolute clamped value keeps its clamp; the other
                // axis returns to the requested value. Example: a request of (10, 2) with a box of
                // x -8..8 and y -5..5 clamps to (8, 2); since |8| is not less than |2|, y is reset
                // to 2, giving (8, 2).
                if (Mathf.Abs(clampedPosition.x) < Mathf.Abs(clampedPosition.y))
                {
                    clampedPosition.x = dumpsterContext.Position.x;
                }
                else 
                {
                    clampedPosition.y = dumpsterContext.Position.y;
                }

                bestPosition = clampedPosition;

                Vector2 direction = Vector2.zero;

                // Each direction maps to the opposite unit vector; any unlisted value leaves the
                // vector at zero and adds no offset.
                switch (dumpsterContext.CardinalDirection)
                {
                    case ECardinalDirection.North:
                        direction = Vector2.down; break;
                    case ECardinalDirection.East:
                        direction = Vector2.left; break;
                    case ECardinalDirection.South:
                        direction = Vector2.up; break;
                    case ECardinalDirection.West:
                        direction = Vector2.right; break;
                }

                // Continuing the example with North and a range of 3: (8, 2) + 3 * (0, -1) = (8,
                // -1).
                bestPosition += _rangeToCheck * direction;

                transform.position = bestPosition;
            }
        }
    }

    public virtual void LateInitialize(InitializationContext context)
    {
    }

    public virtual void PrepareForUsage()
    {
        _linkedHealth = GetComponent<Health>();
        _manuallyInitialized = GetComponent<ManuallyInitialized>();

        // We need to make sure the collider is off since we might trigger it when spawning at same position as player
        if(_healthCollider != null)
        {
            _healthCollider.enabled = false;
        }
    }

    public virtual void SoftDestroy()
    {
        // Make sure dumpster AND Fire are disabled
        DisableDumpster(null);

        // Cleared so that a reused instance gets its War only from the next Initialize.
        _linkedBoss = null;
    }
    #endregion

}
