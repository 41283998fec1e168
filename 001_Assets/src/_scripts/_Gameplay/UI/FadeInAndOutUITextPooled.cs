using DG.Tweening;
using UnityEngine;

/// <summary>
///     <para>
///         Variation for pooled texts
///     </para>
/// </summary>
[RequireComponent(typeof(ManuallyInitialized), typeof(CanvasGroup))]
public class FadeInAndOutUITextPooled : FadeInAndOutUIText, IUseManualInitialization
{
    private ManuallyInitialized _manuallyInitialized;

    /// <inheritdoc cref="IUseManualInitialization.EarlyInitialize" />
    public void EarlyInitialize(InitializationContext context)
    {
        // See if it is a non localized text
        if (context is NonLocalizedTextSpawnContext spawnContext)
        {
            // Parent setup
            transform.SetParent(spawnContext.Parent);

            // Setup position etc
            _rectTransform.anchoredPosition3D = spawnContext.Position;
            _rectTransform.localRotation = spawnContext.Rotation;
            _rectTransform.localScale = Vector3.one;

            // Setup text settings
            _text.text = spawnContext.Text;
            // The spawn colour is stored so SoftDestroy can restore it when the text returns to
            // the pool.
            _text.color = _initialColour = spawnContext.Colour;

            // See if it's localized
            if (context is LocalizedTextSpawnContext localizedContext)
            {
                if (_localizedText != null)
                {
                    _localizedText.SetTerm(localizedContext.LocalizedString);
                }
                else
                {
                    // Without a Localize component, the string's ToString result is shown.
                    _text.text = localizedContext.LocalizedString.ToString();
                }
            }

            // sequence is a bit finicky so we just play it here so it always triggers as expected
            FadeIn();
        }
    }

    public override void Hide()
    {
        // Hiding returns the text to the pool through ManuallyInitialized.
        _manuallyInitialized.SoftDestroy();
    }

    public void Initialize(InitializationContext context) { }

    public void LateInitialize(InitializationContext context) { }

    public void PrepareForUsage()
    {
        _text.text = string.Empty;
    }

    public void SoftDestroy()
    {
        _text.text = string.Empty;
        _text.color = _initialColour;

        // Kills any running fade so a reused text does not carry on its old sequence.
        if (_fadeSequence != null)
        {
            _fadeSequence.Kill();
            _fadeSequence = null;
        }
    }

    protected override void Awake()
    {
        _manuallyInitialized = GetComponent<ManuallyInitialized>();

        base.Awake();
    }
}
