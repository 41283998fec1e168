/*
 * Telegraphs a dash hitbox. Over the preview time, the preview area widens from scale (0,1,0) to
 * one and a mask area grows toward _goalScale times the dash distance, either through DOTween
 * sequences or by per-frame lerps in Update, depending on _useTween. ActivateDamage then enables
 * the collider, finishes any tweens, plays an attached sound and hides both areas. Update counts
 * the lifetime down itself and destroys the damage at zero.
 */
using DG.Tweening;
using FMODUnity;
using UnityEngine;

/// <summary>
/// Big hitbox that will knockback inside.
/// </summary>
public class GrandioseDashDamage : HolySword
{
    [Header("GrandioseDash parameters")]
    [SerializeField] private bool _useTween = true;
    [SerializeField] protected GameObject _previewArea;
    [SerializeField] protected GameObject _maskArea;
    [SerializeField] protected Vector3 _goalScale = Vector3.one;
    [SerializeField] protected Collider2D _collider;

    [Header("SFX parameters")]
    [SerializeField] protected EventReference _onActivateSFX;

    protected float _previewLifeTime = -1f;
    protected float _remainingPreviewTime = PREVIEW_COMPLETE_TIME;
    protected bool _initialized;

    private float _distance;
    private const float PREVIEW_COMPLETE_TIME = 10000f;
    DG.Tweening.Sequence _scaleSequence, _maskSequence;

    public override void EarlyInitialize(InitializationContext context)
    {
        base.EarlyInitialize(context);

        // Zero width on x and z with full height on y, so the preview opens out from a line.
        _previewArea.transform.localScale = Vector3.up;
        _previewArea.SetActive(true);

        _maskArea.transform.localScale = Vector3.zero;
        _maskArea.SetActive(true);
    }

    /// <summary>
    /// Initializes the GrandioseDashDamage object.
    /// </summary>
    /// <param name="context">The context from which to initialize the GrandioseDashDamage.</param>
    public override void Initialize(InitializationContext context)
    {
        base.Initialize(context);

        _previewLifeTime = (float)_lifeTime;

        GrandioseDashDamageContext deathScytheContext = context as GrandioseDashDamageContext;
        if (deathScytheContext != null)
        {
            bool dynamicStatUsed = deathScytheContext.DynamicStats != null;
            _damageData.PhysicalDamage = (dynamicStatUsed ? deathScytheContext.LinkedStats.GetBuffedStat(EWeaponStatType.Damage) + deathScytheContext.DynamicStats.GetStat(EWeaponStatType.Damage) : deathScytheContext.LinkedStats.GetBuffedStat(EWeaponStatType.Damage)).GetAmount();

            _previewLifeTime = (float)deathScytheContext.PreviewTime.GetSeconds();
            // Arms the manual lerp in Update; without this context it keeps the large reset value,
            // which exceeds _previewLifeTime, so that branch never runs.
            _remainingPreviewTime = _previewLifeTime;
            _distance = deathScytheContext.DashDistance;
        }

        // Sequences are only created when none are alive, so a second Initialize cannot stack
        // tweens.
        if(_useTween && _scaleSequence == null && _maskSequence == null)
        {
            _scaleSequence = DOTween.Sequence();
            _scaleSequence.Append(_previewArea.transform.DOScale(Vector3.one, _previewLifeTime).OnComplete(ActivateDamage));

            _maskSequence = DOTween.Sequence();
            // Dividing by _area * 2 cancels the _area * 2 local scale HolySword.Initialize gave
            // this object: area 1.5, distance 6 and goal one give a local scale of 2, which times
            // 3 is 6.
            _maskSequence.Append(_maskArea.transform.DOScale(_goalScale * _distance / (_area * 2), _previewLifeTime));
        }

        _initialized = true;
    }

    /// <summary>
    /// Prepares the GrandioseDashDamage before being put back in the pool.
    /// </summary>
    public override void PrepareForUsage()
    {
        base.PrepareForUsage();

        _remainingPreviewTime = PREVIEW_COMPLETE_TIME;
        _previewArea.SetActive(false);
        _maskArea.SetActive(false);
        _collider.enabled = false;
    }

    /// <summary>
    /// Soft destroy GrandioseDashDamage and its children.
    /// </summary>
    public override void SoftDestroy()
    {
        base.SoftDestroy();

        if (_scaleSequence != null)
        {
            _scaleSequence.Kill();
            _scaleSequence = null;
        }

        if (_maskSequence != null)
        {
            _maskSequence.Kill();
            _maskSequence = null;
        }

        _remainingPreviewTime = PREVIEW_COMPLETE_TIME;
        _previewArea.SetActive(false);
        _maskArea.SetActive(false);
        _collider.enabled = false;

        _initialized = false;
        // Back to the same starting scales EarlyInitialize uses, ready for the next pooled use.
        _previewArea.transform.localScale = Vector2.up;
        _maskArea.transform.localScale = Vector2.zero;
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
    /// Handles incrementaly scaling the orb for hitbox representation.
    /// </summary>
    protected override void Update()
    {
        if (!_initialized)
            return;

        // Lifetime is counted here rather than in the base update, which this override never
        // calls.
        _lifeTime -= Time.deltaTime;
        if ((float)_lifeTime <= 0f)
            DestroyDamage();

        // Manual path runs only without tweens, while the preview is armed (remaining not above
        // total) and not finished.
        if (!_useTween && _remainingPreviewTime <= _previewLifeTime && _remainingPreviewTime > 0f)
        {
            _remainingPreviewTime -= Time.deltaTime;
            // The lerp factor falls from 1 to 0. With 0.5 s of preview and 0.25 s left, the factor
            // is 0.5 and the scale is (0.5,1,0.5).
            _previewArea.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.up, _remainingPreviewTime / _previewLifeTime);
            _maskArea.transform.localScale = Vector3.Lerp(_goalScale * _distance / (_area*2), Vector3.zero, _remainingPreviewTime / _previewLifeTime);

            if (_remainingPreviewTime <= 0f)
            {
                // Remaining time is now at or below zero, so the branch condition fails from the
                // next frame on and activation happens once.
                ActivateDamage();
            }
        }
    }

    /// <summary>
    /// Read every frame by the manual lerp, but a running tween keeps the target it was built with.
    /// </summary>
    public void UpdateRange(float range)
    {
        _distance = range;
    }

    /// <summary>
    /// Enables the damage collider.
    /// </summary>
    private void ActivateDamage()
    {
        _collider.enabled = true;

        if (_scaleSequence != null)
        {
            // Complete snaps to the end scale; nulling stops SoftDestroy from killing a finished
            // sequence.
            _scaleSequence.Complete();
            _scaleSequence = null;
        }

        if (_maskSequence != null)
        {
            _maskSequence.Complete();
            _maskSequence = null;
        }

        PlayFX();

        _previewArea.SetActive(false);
        _maskArea.SetActive(false);
    }

    /// <summary>
    /// Plays the sfx of the dash.
    /// </summary>
    private void PlayFX()
    {
        if (!_onActivateSFX.IsNull)
        {
            // Attached so the sound follows the object as it moves.
            RuntimeManager.PlayOneShotAttached(_onActivateSFX, gameObject);
        }
    }
}
