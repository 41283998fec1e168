/*
 * Fades a TextMeshPro text in to its starting alpha, can hold it for a set time, then fades it out
 * and deactivates the object. When a Localize component is assigned, text changes go through its
 * term; otherwise they go straight into the text. ResetText restores whatever was there at Awake.
 * Every public fade goes through PlayFade, which kills any running sequence before building a new
 * one.
 */
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;

/// <summary>
///     <para>
///         Fades a text in, and out again before hiding it
///     </para>
/// </summary>
public class FadeInAndOutUIText : MonoBehaviour
{
    [SerializeField] protected TMP_Text _text;
    [SerializeField] protected Localize _localizedText;
    [Space]
    [SerializeField] private float _fadeInDuration = 0.25f;
    [SerializeField] private float _fadeOutDuration = 0.25f;
    [SerializeField, Tooltip("Fades out by itself after being shown this long, stays shown when negative")]
    private float _visibleDuration = -1f;
    [SerializeField] private bool _useUnscaledTime = true;

    protected RectTransform _rectTransform;
    protected Color _initialColour;
    protected Sequence _fadeSequence;

    private string _initialText;
    private string _initialTerm;

    protected virtual void Awake()
    {
        if (_text == null)
        {
            _text = GetComponent<TMP_Text>();
        }

        _rectTransform = GetComponent<RectTransform>();
        _initialColour = _text.color;
        _initialText = _text.text;

        if (_localizedText != null)
        {
            _initialTerm = _localizedText.Term;
        }
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    public void SetText(LocalizedString text)
    {
        if (_localizedText != null)
        {
            _localizedText.SetTerm(text.mTerm);
        }
        else
        {
            _text.text = text.ToString();
        }
    }

    public void ResetText()
    {
        if (_localizedText != null)
        {
            _localizedText.SetTerm(_initialTerm);
        }
        else
        {
            _text.text = _initialText;
        }
    }

    public void FadeIn()
    {
        _text.alpha = 0f;
        // Starting from zero makes the fade-in run its full length even if the text was already
        // visible.
        PlayFade(true, _visibleDuration);
    }

    public void FadeOutAndDestroy()
    {
        // No fade-in and no hold: the text fades out from its current alpha, then Hide deactivates
        // the object.
        PlayFade(false, 0f);
    }

    /// <summary>Shows the given text for the given time before fading out</summary>
    public void FadeOutAndDestroy(float delay, LocalizedString text)
    {
        SetText(text);
        // Unlike FadeIn, this does not set the alpha to zero first; with the default durations and
        // a delay of 2, the text is hidden 0.25 + 2 + 0.25 = 2.5 seconds later.
        PlayFade(true, delay);
    }

    public virtual void Hide()
    {
        if (_fadeSequence != null)
        {
            _fadeSequence.Kill();
            _fadeSequence = null;
        }

        gameObject.SetActive(false);
    }

    /// <summary>Fades in if asked, then fades out after the visible duration (never when it is negative) and hides</summary>
    private void PlayFade(bool fadeIn, float visibleDuration)
    {
        if (_fadeSequence != null)
        {
            _fadeSequence.Kill();
        }

        _fadeSequence = DOTween.Sequence();
        _fadeSequence.SetUpdate(_useUnscaledTime);

        if (fadeIn)
        {
            _fadeSequence.Append(_text.DOFade(_initialColour.a, _fadeInDuration));
        }

        // A negative duration leaves the sequence holding only the fade-in, so the text stays
        // until FadeOutAndDestroy or Hide runs.
        if (visibleDuration < 0f)
        {
            return;
        }

        _fadeSequence.AppendInterval(visibleDuration);
        _fadeSequence.Append(_text.DOFade(0f, _fadeOutDuration));
        _fadeSequence.AppendCallback(Hide);
    }
}
