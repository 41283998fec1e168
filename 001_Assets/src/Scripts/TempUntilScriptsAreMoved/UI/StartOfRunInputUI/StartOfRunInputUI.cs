/*
 * Fades out start-of-run instruction images and texts a set time after the run begins. If the game
 * is still in pre-game, it waits for OnStartGame; otherwise it starts at once. It does nothing
 * when _shouldFade is false or GameDataTouchpoint is missing. The delay runs on
 * CoroutinesForNonBehaviours rather than on this object, so OnDestroy has to stop it explicitly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class StartOfRunInputUI : MonoBehaviour
{
    [SerializeField] private List<FadeInAndOutImage> _imageFades = new List<FadeInAndOutImage>();
    [SerializeField] private List<FadeInAndOutUIText> _textFades = new List<FadeInAndOutUIText>();
    [SerializeField] private float _timeUntilFade = 5f;
    [SerializeField] private bool _shouldFade;

    /// <summary>
    /// Handle to the coroutine on CoroutinesForNonBehaviours; it is null when no fade is pending.
    /// </summary>
    private Coroutine _fadeCoroutine = null;

    // Start is called before the first frame update
    private void Start()
    {
        // check if in pregame phase or not to know when to start fade
        if (GameDataTouchpoint.Instance != null && GameDataTouchpoint.Instance.IsPreGame && _shouldFade)
        {
            // Returns so the pre-game path only subscribes and does not start the fade.
            GameDataTouchpoint.Instance.OnStartGame += StartFade;
            return;
        }
        else if (GameDataTouchpoint.Instance != null && !GameDataTouchpoint.Instance.IsPreGame && _shouldFade)
        {
            StartFade();
        }        
    }

    private void OnDestroy()
    {
        if (GameDataTouchpoint.Instance != null)
        {
            GameDataTouchpoint.Instance.OnStartGame -= StartFade;
        }

        if (_fadeCoroutine != null)
        {
            // The coroutine is not owned by this object, so destroying it would not stop it;
            // stopping it here keeps it from touching destroyed fades.
            CoroutinesForNonBehaviours.StopThisCoroutine(_fadeCoroutine);
        }
    }

    /// <summary>Starts the instruction text delayed Fade</summary>
    private void StartFade()
    {
        _fadeCoroutine = CoroutinesForNonBehaviours.StartThisCoroutine(DelayedFade());
    }

    /// <summary>Fades out the instruction text</summary>
    private IEnumerator DelayedFade()
    {
        // WaitForSeconds uses scaled time, so time spent with timeScale at 0 extends the delay.
        yield return new WaitForSeconds(_timeUntilFade);
        foreach (var item in _imageFades)
        {
            item.FadeOutAndHide();
        }
        foreach (var item in _textFades)
        {
            // Texts are destroyed after fading, while images are only hidden.
            item.FadeOutAndDestroy();
        }

        // Cleared so OnDestroy does not stop a coroutine that has already finished.
        _fadeCoroutine = null;
    }
}
