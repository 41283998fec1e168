/*
 * Singleton HUD overlay that flashes a CanvasGroup to full opacity and fades it out when
 * DisplayHurt is called. A second instance logs a warning and destroys its own GameObject. Each
 * call kills any running fade, so a new hit restarts the flash.
 */
using DG.Tweening;
using Peldedex.Logs;
using UnityEngine;

public class PlayerHurtDisplay : MonoBehaviour
{
    [SerializeField] private CanvasGroup _canvasGroup = null;
    public static PlayerHurtDisplay Instance { get; private set; } = null;

    private Sequence _sequence;

    private const float APPEAR_TIME = 0.0f;

    private void Awake()
    {
        if(Instance != null)
        {
            Log.PostWarning("Multiple PlayerHurtDisplays are active destroying the latter.");
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    private void OnDestroy()
    {
        if(Instance == this)
        {
            Instance = null;
        }
        if(_sequence != null)
        {
            _sequence.Kill();
            _sequence = null;
        }
    }

    public void DisplayHurt(float duration)
    {
        if(_sequence != null)
        {
            _sequence.Kill();
            _sequence = null;
        }

        _sequence = DOTween.Sequence();

        // APPEAR_TIME is 0, so alpha jumps to 1 at once and then fades to 0 over the given
        // duration.
        _sequence.Append(_canvasGroup.DOFade(1.0f, APPEAR_TIME));
        _sequence.Append(_canvasGroup.DOFade(0.0f, duration));
    }
}
