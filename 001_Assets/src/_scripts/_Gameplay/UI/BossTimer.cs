/*
 * Shows the elapsed boss-fight time in place of another clock while a boss fight is running. Start
 * hooks the spawner's activation event and hides this object. Activation subscribes to the stop
 * and deactivation events, shows this timer and hides the other clock. Stop freezes the displayed
 * time and plays the cleared tweens, and deactivation stops them and swaps the clocks back; each
 * handler removes its own subscription, so the cycle can repeat for the next boss.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;

public class BossTimer : SerializedMonoBehaviour
{
    [SerializeField]
    private TMP_Text _counter;

    [SerializeField]
    private List<ITween> _tweens = new();
    [SerializeField]
    private float _tweenStartTime = 15f;

    [SerializeField]
    private GameObject _otherClock;

    private bool _updateTimer = true;
    private const int SECONDS_PER_MINUTE = 60;

    void Start()
    {
        if (BossSpawner.Instance != null)
        {
            BossSpawner.Instance.OnBossFightActivated += OnBossFightActivated;
        }
        // The object is hidden at start, yet OnBossFightActivated is still reached because the
        // subscription lives on the spawner.
        gameObject.SetActive(false);
        _otherClock.SetActive(true);

    }

    void OnDestroy()
    {
        if (BossSpawner.Instance != null)
        {
            BossSpawner.Instance.OnBossFightActivated -= OnBossFightActivated;
            BossSpawner.Instance.OnBossFightDeactivated -= OnBossFightDeactivated;
        }
    }

    private void OnBossFightActivated(int bossIndex)
    {
        BossSpawner.Instance.OnBossFightDeactivated += OnBossFightDeactivated;
        BossSpawner.Instance.OnBossFightStop += OnBossFightStop;

        _updateTimer = true;
        gameObject.SetActive(true);
        _otherClock.SetActive(false);
    }

    private void OnBossFightStop(int stopbossindex)
    {
        BossSpawner.Instance.OnBossFightStop -= OnBossFightStop;

        _updateTimer = false;

        // start the boss cleared tweens
        foreach (ITween tween in _tweens)
        {
            tween.StartTween();
        }
    }

    private void OnBossFightDeactivated(int bossIndex)
    {
        BossSpawner.Instance.OnBossFightDeactivated -= OnBossFightDeactivated;

        foreach (ITween tween in _tweens)
        {
            tween.StopTween();
        }

        gameObject.SetActive(false);
        _otherClock.SetActive(true);
    }

    void Update()
    {
        if (BossSpawner.Instance == null || !_updateTimer)
        {
            return;
        }

        // Example: 125.7 seconds floors to 125, giving 2 minutes and 5 seconds, shown as "02:05".
        int totalSeconds = Mathf.FloorToInt(BossSpawner.Instance.ElapsedBossTime);

        int minutes = totalSeconds / SECONDS_PER_MINUTE;
        int seconds = totalSeconds % SECONDS_PER_MINUTE;

        // Only display the time if it's valid
        if (seconds >= 0 && minutes >= 0)
        {
            _counter.text = String.Format("{0:00}:{1:00}", minutes, seconds);
        }
    }
}
