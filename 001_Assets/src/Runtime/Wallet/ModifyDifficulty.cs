/*
 * Marks the run as won. When the current difficulty is at or above the recorded maximum and below
 * 20, both are raised to current plus one and the added difficulty is flagged; missing values read
 * as 0, so current 3 and max 3 give 4.
 */
using Peldedex;
using Peldedex.Achievements;
using UnityEngine;

public class ModifyDifficulty : MonoBehaviour
{
    public void TryModifyDifficulty()
    {
        if (!StatisticsHelper.TryGetInt("CurrentDificulty", out int currentDifficulty))
            currentDifficulty = 0;

        if (!StatisticsHelper.TryGetInt("MaxDifficulty", out int maxDifficulty))
            maxDifficulty = 0;

        if (currentDifficulty >= maxDifficulty && currentDifficulty < 20)
        {
            GameDataTouchpoint.Instance.RunStats.AddedDifficulty = true;
            maxDifficulty = currentDifficulty + 1;
            StatisticsHelper.SetInt("MaxDifficulty", maxDifficulty);
            StatisticsHelper.SetInt("CurrentDificulty", maxDifficulty);
        }

        GameDataTouchpoint.Instance.RunStats.WonRun = true;
    }
}
