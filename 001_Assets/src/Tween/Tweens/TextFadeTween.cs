/*
 * Fades a TextMeshPro text through a list of alpha steps in one DOTween sequence, optionally
 * looped, then raises OnTweenComplete. StartTween builds the sequence only when none exists,
 * StopTween restores the starting alpha, and completion kills and clears the sequence.
 */
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class TextFadeTween : MonoBehaviour, ITween
{
    public delegate void OnTweenCompleteEvent();
    public OnTweenCompleteEvent OnTweenComplete;

    [SerializeField]
    private List<FadeData> _fades = new List<FadeData>();
    [SerializeField]
    private int _loopCount = 1;
    [SerializeField]
    private bool _useUnscaledTime = true;
    [SerializeField]
    private bool _loop;

    [SerializeField]
    private TMP_Text _fadeTarget;

    private Sequence _fadeSequence;

    private float _initialAlpha = 1.0f;

    public void StopTween()
    {
        if (_fadeSequence != null && _fadeTarget != null)
        {
            // Restores the alpha read in StartFade; with no sequence the text keeps its current
            // alpha.
            _fadeTarget.alpha = _initialAlpha;
            _fadeSequence.Kill();

            _fadeSequence = null;
        }
    }

    public bool IsTweening()
    {
        return _fadeSequence != null;
    }

    public void StartTween()
    {
        if (_fadeSequence == null)
        {
            StartFade();
        }
    }

    private void StartFade()
    {
        if (_fadeSequence != null)
            return;

        if (_fadeTarget == null)
        {
            // Falls back to a TMP_Text on this object; without one nothing starts.
            _fadeTarget = this.GetComponent<TMP_Text>();

            if (_fadeTarget == null)
            {
                return;
            }
        }

        _initialAlpha = _fadeTarget.alpha;

        _fadeSequence = DOTween.Sequence();
        _fadeSequence.SetUpdate(_useUnscaledTime);

        foreach (FadeData fade in _fades)
        {
            // Steps run back to back, and each FadeDuration is that step's own length, not an
            // offset from the start.
            _fadeSequence.Append(_fadeTarget.DOFade(fade.TargetAlpha, fade.FadeDuration).SetEase(fade.Ease));
        }

        if (_loop)
        {
            // _loopCount applies only when _loop is set; otherwise the steps play once.
            _fadeSequence.SetLoops(_loopCount);
        }

        _fadeSequence.onComplete += OnComplete;
    }

    private void OnComplete()
    {
        // Nulling the field before raising the event lets a handler of OnTweenComplete restart the
        // fade.
        _fadeSequence.Kill();
        _fadeSequence = null;

        OnTweenComplete?.Invoke();
    }

    private void OnDestroy()
    {
        if (_fadeSequence != null && !GameState.IsInShutdown)
        {
            _fadeSequence.Kill();
        }
    }
}
