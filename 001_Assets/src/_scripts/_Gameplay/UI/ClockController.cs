/*
 * Shows the run clock minus the time spent in boss fights, and plays warning tweens as the next
 * boss spawn nears. Each frame it looks up the PaceController and BossSpawner singletons on first
 * need, skipping the frame until both exist.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;

public class ClockController : SerializedMonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI clockText;

    [SerializeField]
    private List<ITween> _tweens = new();
    [SerializeField]
    private float _tweenStartTime = 15f;

    private bool _isTweening = false;

    private BossSpawner _bossSpawner;
    private PaceController _paceController;
    private const int SECONDS_PER_MINUTE = 60;

    void Update()
    {
        if (_paceController == null)
        {
            _paceController = PaceController.Instance;

            // sanity..
            if (_paceController == null) return;
        }

        if (_bossSpawner == null)
        {
            _bossSpawner = BossSpawner.Instance;

            // sanity..
            if (_bossSpawner == null) return;
        }

        // handle tween of text if close to boss
        if(!_isTweening && _bossSpawner.TimeUntilNextSpawn > 0 && _bossSpawner.TimeUntilNextSpawn < _tweenStartTime)
        {
            // Start all the tweens
            foreach (ITween tween in _tweens)
            {
                tween.StartTween();
            }

            _isTweening = true;
        }
        else if(_isTweening && _bossSpawner.TimeUntilNextSpawn >= _tweenStartTime)
        {
            // Stop all the tweens
            foreach (ITween tween in _tweens)
            {
                tween.StopTween();
            }

            _isTweening = false;
        }

        // Example: 200 seconds since start minus 45 seconds of boss fighting gives 155, shown as
        // "02:35".
        int totalSeconds = Mathf.FloorToInt(_paceController.TimeSinceStart - _bossSpawner.TimeSpentBossFighting);

        int minutes = totalSeconds / SECONDS_PER_MINUTE;
        int seconds = totalSeconds % SECONDS_PER_MINUTE;

        clockText.text = string.Format("{0:00}:{1:00}", minutes, seconds);
    }
}
