/*
 * Telegraphs a large hit: over the preview time, a DOTween sequence grows the preview area from
 * zero to _goalScale. When it finishes, DoDamage turns on the collider so HolySword's trigger
 * handling can hit enemies, hides the preview, and plays the sound and VFX. EarlyInitialize shows
 * the preview at zero scale, and Initialize then sets the damage and starts the tween. SoftDestroy
 * stops the VFX, kills the tween and restores the hidden, zero-scaled state for the next pooled
 * use.
 */
using DG.Tweening;
using FMODUnity;
using UnityEngine;

/// <summary>
/// Big hitbox that will knockback inside.
/// </summary>
public class DeathScytheDamage : HolySword
{
    /// <summary>
    /// Telegraph shown while the hit builds up; its scale is the only visible progress of the
    /// preview.
    /// </summary>
    [SerializeField] protected GameObject _previewArea;
    [SerializeField] protected Collider2D _collider;
    [SerializeField] protected Vector3 _goalScale = Vector3.one;

    [Header("VFX")]
    [SerializeField] protected PoolableObjectReference _onActivateVFX;
    [SerializeField] protected Vector2 _spawnOffset = Vector2.zero;
    [SerializeField] protected Vector3 _spawnScale = Vector3.one;
    [SerializeField] protected Transform _linkedScaleAndPosition;
    [SerializeField] protected bool _multiplyZScaleByLinked;
    [SerializeField] protected bool _parentToLinkedTransform;
    [SerializeField] protected bool _ignoreRotation;

    [SerializeField] protected EventReference _onActivateSFX;

    protected float _previewLifeTime;
    protected float _remainingPreviewTime = PREVIEW_COMPLETE_TIME;
    protected bool _initialized;

    private VFXObject _spawnedVFX;
    private const float PREVIEW_COMPLETE_TIME = 10000f;
    private DG.Tweening.Sequence _scaleSequence;

    public override void EarlyInitialize(InitializationContext context)
    {
        base.EarlyInitialize(context);

        _previewArea.transform.localScale = Vector3.zero;
        _previewArea.SetActive(true);
    }

    /// <summary>
    /// Initializes the DeathScytheDamage object.
    /// </summary>
    /// <param name="context">The context from which to initialize the DeathScytheDamage.</param>
    public override void Initialize(InitializationContext context)
    {
        base.Initialize(context);

        // Fallback used when the context is not a DeathScytheDamageContext: the preview then lasts
        // the whole lifetime.
        _previewLifeTime = (float)_lifeTime;

        DeathScytheDamageContext deathScytheContext = context as DeathScytheDamageContext;
        if (deathScytheContext != null)
        {
            bool dynamicStatUsed = deathScytheContext.DynamicStats != null;
            // Overrides the damage HolySword.Initialize computed; without dynamic stats only the
            // buffed linked stat counts.
            _damageData.PhysicalDamage = (dynamicStatUsed ? deathScytheContext.LinkedStats.GetBuffedStat(EWeaponStatType.Damage) + deathScytheContext.DynamicStats.GetStat(EWeaponStatType.Damage) : deathScytheContext.LinkedStats.GetBuffedStat(EWeaponStatType.Damage)).GetAmount();

            _previewLifeTime = (float)deathScytheContext.PreviewTime.GetSeconds();
        }

        _initialized = true;

        // Kept in a field so SoftDestroy can kill it; its OnComplete is the only trigger for
        // DoDamage.
        _scaleSequence = DOTween.Sequence();
        _scaleSequence.Append(_previewArea.transform.DOScale(_goalScale, _previewLifeTime).OnComplete(DoDamage));
    }

    /// <summary>
    /// Prepares the DeathScytheDamage before being put back in the pool.
    /// </summary>
    public override void PrepareForUsage()
    {
        base.PrepareForUsage();

        _remainingPreviewTime = PREVIEW_COMPLETE_TIME;
        _previewArea.SetActive(false);
        // Collider stays off until the preview completes, so nothing is hit during the telegraph.
        _collider.enabled = false;
    }

    /// <summary>
    /// Soft destroy DeathScytheDamage and its children.
    /// </summary>
    public override void SoftDestroy()
    {
        if (_spawnedVFX != null)
        {
            // Stopped before base teardown so the pooled VFX does not outlive this object.
            _spawnedVFX.Stop();
            _spawnedVFX = null;
        }

        base.SoftDestroy();

        if(_scaleSequence != null)
        {
            // Killing prevents OnComplete from firing DoDamage on an object already returned to
            // the pool.
            _scaleSequence.Kill();
            _scaleSequence = null;
        }

        _remainingPreviewTime = PREVIEW_COMPLETE_TIME;
        _previewArea.SetActive(false);
        _collider.enabled = false;
        _initialized = false;
        // Matches the zero scale EarlyInitialize sets, so a reused instance starts its preview
        // from nothing.
        _previewArea.transform.localScale = Vector2.zero;
    }

    /// <summary>
    /// Gets the priority to attack.
    /// </summary>
    /// <returns>The priority.</returns>
    public virtual int GetPriority()
    {
        return -1;
    }

    /// <summary>
    /// Updates the damage once it is initialized.
    /// </summary>
    protected override void Update()
    {
        // Base update logic runs only between Initialize and SoftDestroy.
        if (!_initialized)
            return;

        base.Update();
    }

    /// <summary>
    /// Enables the damage collider.
    /// </summary>
    private void DoDamage()
    {
        _collider.enabled = true;

        // Called from the sequence's own OnComplete; nulling the field makes SoftDestroy skip the
        // Kill.
        _scaleSequence.Complete();
        _scaleSequence = null;
        _previewArea.SetActive(false);

        PlayFX();
    }

    /// <summary>
    /// Plays the VFX and sfx of the death scythe.
    /// </summary>
    private void PlayFX()
    {
        if (!_onActivateSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(_onActivateSFX, transform.position);
        }
        if(_onActivateVFX != null)
        {
            Vector3 offset = _spawnOffset;
            Vector3 scale = _spawnScale;

            Transform parentOfVFX = null;

            if (_linkedScaleAndPosition != null)
            {
                if (!_parentToLinkedTransform)
                {
                    // Detached VFX is placed in world space, with the offset scaled by the linked
                    // transform: linked at (2,0), scale (3,3) and offset (1,0.5) gives (5,1.5,0).
                    offset = _linkedScaleAndPosition.position + new Vector3(_spawnOffset.x * _linkedScaleAndPosition.localScale.x, _spawnOffset.y * _linkedScaleAndPosition.localScale.y, 0);
                    scale = new Vector3(_spawnScale.x * _linkedScaleAndPosition.localScale.x, _spawnScale.y * _linkedScaleAndPosition.localScale.y,
                        _multiplyZScaleByLinked ? _spawnScale.z * _linkedScaleAndPosition.localScale.x : _spawnScale.z);
                }
                else
                {
                    // When parented, the raw offset is passed along with the linked transform as
                    // parent, and only z can follow its x scale.
                    scale = new Vector3(_spawnScale.x, _spawnScale.y,
                        _multiplyZScaleByLinked ? _spawnScale.z * _linkedScaleAndPosition.localScale.x : _spawnScale.z);
                    parentOfVFX = _linkedScaleAndPosition;
                }
            }

            Quaternion rotation = _ignoreRotation ? Quaternion.identity : transform.rotation;

            PooledObjects.Instance.AcquireObject(_onActivateVFX, new VFXContext(gameObject, offset, rotation, scale, parentOfVFX), VFXSpawned);
        }
    }

    /// <summary>
    /// Callback for when the death scythe's VFX is spawned. 
    /// </summary>
    /// <param name="manuallyInitialized">The death scythe's VFX object.</param>
    private void VFXSpawned(ManuallyInitialized manuallyInitialized)
    {
        // Stored so SoftDestroy can stop it; stays null if the spawned object has no VFXObject.
        if(!manuallyInitialized.TryGetComponent(out _spawnedVFX))
        {
            _spawnedVFX = null;
        }
    }
}
