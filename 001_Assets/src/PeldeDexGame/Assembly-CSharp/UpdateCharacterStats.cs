/*
 * Feeds hero health events into statistics. Healing adds to the healed total, each hit adds one to
 * the hit count, and the run keeps the longest gap between hits as a float. The gap clock starts
 * from the pace controller time when Start runs.
 */
using UnityEngine;

[RequireComponent(typeof(HeroHealth))]
public class UpdateCharacterStats : MonoBehaviour
{
    private HeroHealth _linkedHealth;
    private float _lastHitTime;

    private void Start()
    {
        _linkedHealth = GetComponent<HeroHealth>();
        _linkedHealth.OnHealed += UpdateHealStat;
        _linkedHealth.OnDamaged += UpdateHitStat;
        _lastHitTime = PaceController.Instance.TimeSinceStart;
    }

    private void OnDestroy()
    {
        _linkedHealth.OnHealed -= UpdateHealStat;
        _linkedHealth.OnDamaged -= UpdateHitStat;
    }

    /// <summary>
    /// The heal amount is truncated, so a 2.9 heal adds 2.
    /// </summary>
    private void UpdateHealStat(float amount)
    {
        StatisticsHelper.AddInt(StatisticsHelper.TOTAL_HEALED, (int)amount);
    }

    private void UpdateHitStat(float amount, bool crit, EStatusType status, GameObject origin)
    {
        StatisticsHelper.AddInt(StatisticsHelper.TOTAL_HITS, 1);
        UpdateNoHitTime(PaceController.Instance.TimeSinceStart);
    }

    /// <summary>
    /// Example: a last hit at 10 and a hit at 25 give 15 seconds. This is stored only if longer
    /// than the run's best so far, which counts as 0 when none is stored. The clock then restarts
    /// at 25.
    /// </summary>
    private void UpdateNoHitTime(float hitTime)
    {
        RunStatTracker runStats = GameDataTouchpoint.Instance.RunStats;
        float floatedSeconds = hitTime - _lastHitTime;
        float noHitTime;
        if (!runStats.TryGetFloat(StatisticsHelper.NO_HIT_TIME, out noHitTime))
        {
            noHitTime = 0f;
        }
        if (floatedSeconds > noHitTime)
        {
            runStats.SetFloat(StatisticsHelper.NO_HIT_TIME, floatedSeconds);
        }
        _lastHitTime = hitTime;
    }
}
