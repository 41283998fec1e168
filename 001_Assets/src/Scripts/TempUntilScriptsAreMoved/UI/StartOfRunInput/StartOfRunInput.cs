using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Fades the instruction sprites after a delay. The delay starts when the game starts, or in Start
/// if pregame is already over. Without GameDataTouchpoint or with _shouldFade off, it never fades.
/// </summary>
public class StartOfRunInput : MonoBehaviour
{
    [SerializeField] private List<SpriteFadeTween> _spriteFades = new List<SpriteFadeTween>();
    [SerializeField] private float _timeUntilFade = 5f;
    [SerializeField] private bool _shouldFade;

    // Start is called before the first frame update
    private void Start()
    {
        // check if in pregame phase or not to know when to start fade
        if (GameDataTouchpoint.Instance != null && GameDataTouchpoint.Instance.IsPreGame && _shouldFade)
        {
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
    }

    /// <summary>Starts the instruction text delayed Fade</summary>
    private void StartFade()
    {
        StartCoroutine(DelayedFade());
    }

    /// <summary>Fades out the instruction text</summary>
    private IEnumerator DelayedFade()
    {
        // WaitForSeconds uses scaled time, so pausing holds the fade back.
        yield return new WaitForSeconds(_timeUntilFade);
        foreach (var item in _spriteFades)
        {
            item.StartTween();
        }
    }
}
