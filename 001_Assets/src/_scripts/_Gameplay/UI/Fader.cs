/*
 * Keeps one persistent full-screen image whose alpha is the fade level, and animates that level
 * between two values with a coroutine; a new fade or DisableFade stops the running one first.
 */
using System.Collections;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.UI;

// Persistent full screen fade, the alpha of its image is the fade level (0 clear, 1 covered).
public class Fader : MonoBehaviour
{
    public static Fader Instance { get; private set; }

    [SerializeField] private Image _image;

    private Coroutine _fadeRoutine;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Log.PostWarning("Multiple Faders were active at the same time destroying the latter.");
            // The whole duplicate object is destroyed, not just this component.
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void StartFading(float from, float to, float duration, bool unscaled)
    {
        StopFading();
        // Enabled before fading, since a finished fade to zero disables the image.
        _image.enabled = true;
        _fadeRoutine = StartCoroutine(Fade(from, to, duration, unscaled));
    }

    public void SetImageEnabled(bool enabled)
    {
        _image.enabled = enabled;
    }

    public void SetFadeLevel(float fadeLevel)
    {
        Color colour = _image.color;
        colour.a = Mathf.Clamp01(fadeLevel);
        _image.color = colour;
    }

    public float GetCurrentFadeLevel()
    {
        return _image.color.a;
    }

    public void DisableFade()
    {
        StopFading();
        SetFadeLevel(0f);
        _image.enabled = false;
    }

    private void StopFading()
    {
        if (_fadeRoutine != null)
        {
            StopCoroutine(_fadeRoutine);
            _fadeRoutine = null;
        }
    }

    private IEnumerator Fade(float from, float to, float duration, bool unscaled)
    {
        // With a duration of 0.5 from 0 to 1, the level is about 0.5 after 0.25 seconds. A zero
        // duration skips the loop, and with scaled time the fade pauses while the time scale is 0.
        for (float elapsed = 0f; elapsed < duration; elapsed += unscaled ? Time.unscaledDeltaTime : Time.deltaTime)
        {
            SetFadeLevel(Mathf.Lerp(from, to, elapsed / duration));
            yield return null;
        }

        // Sets the exact end value, since the last pass of the loop usually stops short of it.
        SetFadeLevel(to);
        // A clear image would still cover the screen's UI.
        _image.enabled = to > 0f;
        _fadeRoutine = null;
    }
}
