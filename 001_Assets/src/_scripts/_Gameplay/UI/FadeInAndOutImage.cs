/*
 * Fades an image's alpha up to the alpha it had at Awake and back down to zero, then deactivates
 * the object, running one tween sequence at a time.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     <para>
///         Fades an image in, and out again before hiding it
///     </para>
/// </summary>
public class FadeInAndOutImage : MonoBehaviour
{
    [SerializeField] private Image _image;
    [Space]
    [SerializeField] private float _fadeInDuration = 0.25f;
    [SerializeField] private float _fadeOutDuration = 0.25f;
    [SerializeField] private bool _useUnscaledTime = true;

    private float _initialAlpha = 1f;
    private Sequence _fadeSequence;

    private void Awake()
    {
        if (_image == null)
        {
            _image = GetComponent<Image>();
        }

        // FadeIn returns to this alpha, not to 1.
        _initialAlpha = _image.color.a;
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    public void FadeIn()
    {
        SetAlpha(0f);
        PlayFade(_initialAlpha);
    }

    public void FadeOutAndHide()
    {
        // The hide callback runs only when the fade-out completes, not if a new fade kills this
        // sequence first.
        PlayFade(0f).AppendCallback(Hide);
    }

    public void Hide()
    {
        if (_fadeSequence != null)
        {
            _fadeSequence.Kill();
            _fadeSequence = null;
        }

        gameObject.SetActive(false);
    }

    private Sequence PlayFade(float targetAlpha)
    {
        if (_fadeSequence != null)
        {
            _fadeSequence.Kill();
        }

        _fadeSequence = DOTween.Sequence();
        _fadeSequence.SetUpdate(_useUnscaledTime);
        // The tween starts from the current alpha, so a fade-out that interrupts a fade-in
        // continues from where it was; any target above zero takes the fade-in duration.
        _fadeSequence.Append(DOTween.To(() => _image.color.a, SetAlpha, targetAlpha, targetAlpha > 0f ? _fadeInDuration : _fadeOutDuration));

        return _fadeSequence;
    }

    private void SetAlpha(float alpha)
    {
        Color colour = _image.color;
        colour.a = alpha;
        _image.color = colour;
    }
}
