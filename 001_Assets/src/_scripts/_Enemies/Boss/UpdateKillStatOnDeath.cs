/*
 * Counts kills of one enemy kind in persistent statistics when its Health reports death. Awake
 * subscribes to Health.OnDeath and picks a statistics key from the serialized enemy type, adding
 * an "Elite" suffix for elite variants; for four boss types it also sets a time key. On death the
 * kill counter is incremented. Then, if the killing object carries UpdateDamageDone, per-weapon
 * and per-passive counters are raised both in StatisticsHelper and in the current run's
 * RunStatTracker. Finally any boss time key is written to the run tracker.
 */
using Peldedex.IO.Tools.PlayerPrefsManipulation;
using Peldedex.Logs;
using UnityEngine;

/// <summary>
/// Keeps track of the total amount of kills and updates the Statistics.
/// </summary>
[RequireComponent(typeof(Health))]
public class UpdateKillStatOnDeath : MonoBehaviour
{
    [SerializeField]
    private EEnemyType _enemyType;
    [SerializeField]
    private bool _isElite;
    /// <summary>
    /// Stays empty unless the enemy type matches one of the cases in Awake, and an empty key turns
    /// off all kill counting in OnDeath.
    /// </summary>
    protected string _saveKey = string.Empty;
    /// <summary>
    /// Set only for Maggy, Death, Carlos and Brutus. It is built before the elite suffix is added,
    /// so elite and normal versions of a boss share one time key.
    /// </summary>
    protected string _bossTimeKey = string.Empty;
    private Health _health;
    protected RunStatTracker _runStatTracker;

    void Awake()
    {
        _health = GetComponent<Health>();
        _health.OnDeath += OnDeath;

        // set key for tracking
        switch (_enemyType)
        {
            case EEnemyType.FlappySpeaker: { _saveKey = "TotalFlappysKilled"; break; }
            case EEnemyType.GuitarCase: { _saveKey = "TotalGuitarcasesKilled"; break; }
            case EEnemyType.Imp: { _saveKey = "TotalImpsKilled"; break; }
            case EEnemyType.Spegg: { _saveKey = "TotalSpeggsKilled"; break; }
            case EEnemyType.DrumSnail: { _saveKey = "TotalDrumsnailsKilled"; break; }
            case EEnemyType.Maggy: { _saveKey = "TotalMaggysKilled"; _bossTimeKey = _saveKey + "Time"; break; }
            case EEnemyType.Death: { _saveKey = "TotalDeathsKilled"; _bossTimeKey = _saveKey + "Time"; break; }
            case EEnemyType.Fish: { _saveKey = "TotalFishKilled"; break; }
            case EEnemyType.BigDude: { _saveKey = "TotalBigDudesKilled"; break; }
            case EEnemyType.Carlos: { _saveKey = "TotalCarlosesKilled"; _bossTimeKey = _saveKey + "Time"; break; }
            case EEnemyType.Brutus: { _saveKey = "TotalBrutusesKilled"; _bossTimeKey = _saveKey + "Time"; break; }
        }

        if (_isElite)
        {
            _saveKey += "Elite";
        }
    }

    private void Start()
    {
        // Until this runs, OnDeath skips the run-level weapon and passive counters.
        _runStatTracker = GameDataTouchpoint.Instance.RunStats;
    }

    private void OnDestroy()
    {
        if (_health != null)
        {
            _health.OnDeath -= OnDeath;
        }
    }

    protected virtual void OnDeath(GameObject lastOrigin)
    {
        if (!string.IsNullOrEmpty(_saveKey))
        {
            // Normal kill tracking
            int newValue = 1;
            StatisticsHelper.AddInt(_saveKey, newValue);

            // Get and track the damage information
            if (lastOrigin != null && lastOrigin.TryGetComponent(out UpdateDamageDone updateDamage))
            {
                if (updateDamage.LinkedWeaponType != EPlayerWeaponType.None)
                {
                    newValue = 1;

                    // Example: an elite imp killed by weapon type 3 gives
                    // "TotalImpsKilledEliteWeapon3".
                    string passiveString = $"{_saveKey}Weapon{(int)updateDamage.LinkedWeaponType}";
                    StatisticsHelper.AddInt(passiveString, newValue);
                    if(_runStatTracker != null)
                    {
                        newValue = 1;
                        // The run tracker stores floats, so the stored count is read, truncated to
                        // int and incremented: a stored 4.0 becomes 5.
                        if(_runStatTracker.TryGetFloat(passiveString, out float getfloat))
                        {
                            newValue += (int)getfloat;
                        }
                        _runStatTracker.SetFloat(passiveString, newValue);
                    }
                }

                if (updateDamage.LinkedPassiveType != EPlayerPassiveType.None)
                {
                    newValue = 1;

                    string passiveString = $"{_saveKey}Passive{(int)updateDamage.LinkedPassiveType}";
                    StatisticsHelper.AddInt(passiveString, newValue);

                    if (_runStatTracker != null)
                    {
                        newValue = 1;
                        if (_runStatTracker.TryGetFloat(passiveString, out float getfloat))
                        {
                            newValue += (int)getfloat;
                        }
                        _runStatTracker.SetFloat(passiveString, newValue);
                    }
                }
            }

        }

        // handle boss specific stuff
        if (!string.IsNullOrEmpty(_bossTimeKey))
        {
            // Overwrites the boss time key with the spawner's current elapsed boss time rather
            // than adding to it.
            _runStatTracker.SetFloat(_bossTimeKey, BossSpawner.Instance.ElapsedBossTime);
        }
    }
}
