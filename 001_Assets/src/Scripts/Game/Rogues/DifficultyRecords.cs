/*
 * Turns on one record object per difficulty reached, read from the MaxDifficulty statistic (0 if
 * absent), and turns the rest off.
 */
using System.Collections.Generic;
using UnityEngine;

public class DifficultyRecords : MonoBehaviour
{
    [SerializeField] private List<GameObject> _records = new List<GameObject>();

    private void Start()
    {
        if (!StatisticsHelper.TryGetInt("MaxDifficulty", out int difficulty))
        {
            difficulty = 0;
        }

        EnableRecords(difficulty);
    }

    private void EnableRecords(int difficulty)
    {
        // If difficulty exceeds the record count nothing changes; e.g. difficulty 2 with five
        // records shows the first two and hides three.
        if (_records.Count < difficulty) return;

        for (int i = 0; i < difficulty; i++)
        {
            _records[i].SetActive(true);
        }

        for (int i = difficulty, count = _records.Count; i < count; i++)
        {
            _records[i].SetActive(false);
        }
    }
}
