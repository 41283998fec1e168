using UnityEngine;

/// <summary>
/// Variant of the UpdateKillStatOnDeath for bosses, because we want to track the boss death time!
/// </summary>
[RequireComponent(typeof(Health))]
public class UpdateKillStatOnDeathBosses : UpdateKillStatOnDeath
{
    /// <summary>
    /// The elapsed boss time is added to the run total before the base kill counting runs.
    /// </summary>
    protected override void OnDeath(GameObject lastOrigin)
    {
        if (_runStatTracker != null)
        {
            float newValue = BossSpawner.Instance.ElapsedBossTime;

            // _saveKey already carries any "Elite" suffix from Awake, so elite and normal times
            // are kept apart.
            if (_runStatTracker.TryGetFloat($"{_saveKey}Time", out float getfloat))
            {
                newValue += getfloat;
            }

            _runStatTracker.SetFloat($"{_saveKey}Time", newValue);
        }

        base.OnDeath(lastOrigin);
    }
}
