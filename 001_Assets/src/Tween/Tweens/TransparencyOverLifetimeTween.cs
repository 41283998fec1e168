/*
 * Fades a set of sprites to fully transparent over the lifetime reported by SoftDestroyAfterTime,
 * driven by the manual initialization calls. Awake records the starting alpha of each sprite
 * enabled at that moment, LateInitialize starts the fade, and SoftDestroy or OnDestroy stop it.
 * Every recorded sprite fades at the same time with the same curve.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(SoftDestroyAfterTime))]
[RequireComponent(typeof(ManuallyInitialized))]
public class TransparencyOverLifetimeTween : MonoBehaviour, ITween, IUseManualInitialization
{
    [SerializeField]
    private List<SpriteRenderer> _spriteTargets;

    [SerializeField]
    private AnimationCurve _tweenCurve = new AnimationCurve();

    /// <summary>
    /// Only renderers enabled during Awake are recorded and faded; the rest are left alone.
    /// </summary>
    private Dictionary<SpriteRenderer, float> _spriteInitialOpacities = new Dictionary<SpriteRenderer, float>();

    private SoftDestroyAfterTime _softDestroyAfterTime;

    // Tween
    private Sequence _transparencySequence;
    private float _lifetime;

    private void Awake()
    {
        // An empty target list disables the component and records nothing.
        if(_spriteTargets.Count <= 0)
        {
            enabled = false;
            return;
        }

        foreach(SpriteRenderer renderer in _spriteTargets)
        {
            if (renderer.enabled)
            {
                _spriteInitialOpacities.Add(renderer, renderer.color.a);
            }
        }
    }

    private void Start()
    {
        _softDestroyAfterTime = GetComponent<SoftDestroyAfterTime>();
    }

    private void OnDestroy()
    {
        StopTween();
    }

    #region Tween

    public void StartTween()
    {
        // Requires PaceController to exist, and _softDestroyAfterTime must already be set by
        // Start.
        if (_transparencySequence != null || PaceController.Instance == null)
        {
            return;
        }

        _transparencySequence = DOTween.Sequence();

        _lifetime = _softDestroyAfterTime.GetLifeTime();
        int c = 0;
        foreach(KeyValuePair<SpriteRenderer, float> spriteData in _spriteInitialOpacities)
        {
            var color = spriteData.Key.color;
            // Each sprite is first reset to its recorded alpha, so a restart after StopTween fades
            // from the starting opacity instead of from where it stopped.
            color.a = spriteData.Value;
            spriteData.Key.color = color;
            // The first fade is appended and the rest inserted at time 0, so all sprites fade
            // together over _lifetime.
            if (c <= 0)
            {
                _transparencySequence.Append(spriteData.Key.DOFade(0, _lifetime).SetEase(_tweenCurve));
            }
            else
            {
                _transparencySequence.Insert(0, spriteData.Key.DOFade(0, _lifetime).SetEase(_tweenCurve));
            }
            c++;
        }

        _transparencySequence.Play();
    }

    public void StopTween()
    {
        // Kills without restoring alpha; the next StartTween resets it.
        if (_transparencySequence != null)
        {
            _transparencySequence.Kill();
            _transparencySequence = null;
        }
    }

    public bool IsTweening()
    {
        return _transparencySequence != null;
    }
    #endregion


    #region Manual Initialization
    public void EarlyInitialize(InitializationContext context)
    {
    }

    public void Initialize(InitializationContext context)
    {
    }

    public void LateInitialize(InitializationContext context)
    {
        StartTween();
    }

    public void PrepareForUsage()
    {
    }

    public void SoftDestroy()
    {
        StopTween();
    }
    #endregion
}
