/*
 * Measures how much persistent integer statistics change during one run, and keeps run-only float
 * values. Awake snapshots each listed key from StatisticsHelper into _initialData,
 * CollectCurrentData snapshots the same keys into _finalData, and GetValue returns final minus
 * initial. The float store offers set, add and keep-maximum writes, and returns -1 for absent
 * keys. AddedDifficulty and WonRun are plain flags describing the run's outcome.
 */
using Peldedex;
using System.Collections.Generic;
using UnityEngine;

public class RunStatTracker : MonoBehaviour
{
    /// <summary>
    /// Keys read on both snapshots. Each must also appear in the two dictionaries below.
    /// </summary>
    private List<string> _dataStrings = new List<string>()
    {
        "CurrencyTotal",
        "ShreddingOil",
        "RhythmPowder",
        "ScreamEssence",
        "BassExtract",
        "ConstructionsVisited",
        "AltarsVisited",
        "ShrinesVisited",
        "TotalFlappysKilled",
        "TotalGuitarcasesKilled",
        "TotalImpsKilled",
        "TotalSpeggsKilled",
        "TotalDrumsnailsKilled",
        "TotalBigDudesKilled",
        "TotalFishKilled",
        "TotalMaggysKilled",
        "TotalDeathsKilled",
        "TotalCarlosesKilled",
        "TotalBrutusesKilled",
        "TotalFlappysKilledElite",
        "TotalImpsKilledElite",
        "TotalSpeggsKilledElite",
        "TotalBigDudesKilledElite",
        "HealthPacksCollected",
        "TotalHealed",
        "TotalHits",
        "LevelsAquired",
        "BreakablesBroken",
        "Currency"
    };

    /// <summary>
    /// Prefilled with 0 for every key, so a key missing from the statistics counts as 0 at run
    /// start.
    /// </summary>
    private Dictionary<string, int> _initialData = new Dictionary<string, int>()
    {
        { "CurrencyTotal", 0 },
        { "ShreddingOil", 0 },
        { "RhythmPowder", 0 },
        { "ScreamEssence", 0 },
        { "BassExtract", 0 },

        { "ConstructionsVisited", 0 },
        { "AltarsVisited", 0 },
        { "ShrinesVisited", 0 },

        { "TotalFlappysKilled", 0 },
        { "TotalGuitarcasesKilled", 0 },
        { "TotalImpsKilled", 0 },
        { "TotalSpeggsKilled", 0 },
        { "TotalDrumsnailsKilled", 0 },
        { "TotalBigDudesKilled", 0 },
        { "TotalFishKilled", 0 },
        { "TotalMaggysKilled", 0 },
        { "TotalDeathsKilled", 0 },
        { "TotalCarlosesKilled", 0 },
        { "TotalBrutusesKilled", 0 },

        { "TotalFlappysKilledElite", 0 },
        { "TotalImpsKilledElite", 0 },
        { "TotalSpeggsKilledElite", 0 },
        { "TotalBigDudesKilledElite", 0 },

        { "HealthPacksCollected", 0 },
        { "TotalHealed", 0 },
        { "TotalHits", 0 },
        { "LevelsAquired", 0 },
        { "BreakablesBroken", 0 },
        { "Currency", 0 }
    };

    /// <summary>
    /// Filled by CollectCurrentData and likewise prefilled with 0 for every key.
    /// </summary>
    private Dictionary<string, int> _finalData = new Dictionary<string, int>()
    {
        { "CurrencyTotal", 0 },
        { "ShreddingOil", 0 },
        { "RhythmPowder", 0 },
        { "ScreamEssence", 0 },
        { "BassExtract", 0 },

        { "ConstructionsVisited", 0 },
        { "AltarsVisited", 0 },
        { "ShrinesVisited", 0 },

        { "TotalFlappysKilled", 0 },
        { "TotalGuitarcasesKilled", 0 },
        { "TotalImpsKilled", 0 },
        { "TotalSpeggsKilled", 0 },
        { "TotalDrumsnailsKilled", 0 },
        { "TotalBigDudesKilled", 0 },
        { "TotalFishKilled", 0 },
        { "TotalMaggysKilled", 0 },
        { "TotalDeathsKilled", 0 },
        { "TotalCarlosesKilled", 0 },
        { "TotalBrutusesKilled", 0 },

        { "TotalFlappysKilledElite", 0 },
        { "TotalImpsKilledElite", 0 },
        { "TotalSpeggsKilledElite", 0 },
        { "TotalBigDudesKilledElite", 0 },

        { "HealthPacksCollected", 0 },
        { "TotalHealed", 0 },
        { "TotalHits", 0 },
        { "LevelsAquired", 0 },
        { "BreakablesBroken", 0 },
        { "Currency", 0 }
    };

    /// <summary>
    /// Run-scoped floats, never read from or written to StatisticsHelper here.
    /// </summary>
    private Dictionary<string, float> _floatData = new Dictionary<string, float>();
    public bool AddedDifficulty { get; set; }
    public bool WonRun { get; set; }

    private void Awake()
    {
        foreach (string key in _dataStrings)
        {
            if (StatisticsHelper.TryGetInt(key, out int currentValue))
            {
                // Keys that fail to read keep their previous value.
                _initialData[key] = currentValue;
            }
        }
    }

    /// <summary>
    /// Must run before GetValue; otherwise final values stay 0 and a key that began at 120 reports
    /// -120.
    /// </summary>
    public void CollectCurrentData()
    {
        foreach (string key in _dataStrings)
        {
            if (StatisticsHelper.TryGetInt(key, out int currentValue))
                _finalData[key] = currentValue;
        }
    }

    public int GetValue(string key)
    {
        if (_initialData.ContainsKey(key) && _finalData.ContainsKey(key))
        {
            // Start 120 and end 150 gives 30, and a key that is not tracked gives 0.
            return _finalData[key] - _initialData[key];
        }

        return 0;
    }

    public void SetFloat(string key, float value)
    {
        // Overwrites an existing key or adds a new one, so a repeated key never throws.
        if (_floatData.ContainsKey(key))
        {
            _floatData[key] = value;
            return;
        }

        _floatData.Add(key, value);
    }

    public bool TryGetFloat(string key, out float result)
    {
        // -1 marks an absent key, so a stored -1 looks the same through GetFloat.
        result = -1f;
        if (_floatData.ContainsKey(key))
        {
            result = _floatData[key];
            return true;
        }

        return false;
    }

    public float GetFloat(string key)
    {
        if (_floatData.ContainsKey(key))
        {
            return _floatData[key];
        }

        return -1f;
    }

    public void AddFloat(string key, float value)
    {
        // An absent key starts from 0, so adding 3 stores 3.
        if (TryGetFloat(key, out float current))
        {
            value += current;
        }

        SetFloat(key, value);
    }

    public void SetMaxFloat(string key, float value)
    {
        if (TryGetFloat(key, out float current))
        {
            // Only the larger of the stored and new values is kept, so stored 4 and new 2 keeps 4.
            value = Mathf.Max(current, value);
            SetFloat(key, value);
            return;
        }

        SetFloat(key, value);
    }
}
