using System.Collections.Generic;
using Peldedex.Logs;
using UnityEngine;

/// <summary>
/// Persistent holder of every quest of the board, and of the ones currently worked on (unlocked, not yet rewarded).
/// </summary>
public class QuestLoader : MonoBehaviour
{
    [SerializeField] private List<Quest> _allQuests = new List<Quest>();

    private List<Quest> _activeQuests = new List<Quest>();

    public static QuestLoader Instance { get; private set; }
    public List<Quest> AllQuests => _allQuests;
    public List<Quest> ActiveQuests => _activeQuests;

    private void Awake()
    {
        if (Instance != null)
        {
            this.PostWarning("QuestLoader instance already existed, destroying the latter.");
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        foreach (Quest quest in _allQuests)
        {
            quest.Initialize(_allQuests);
        }
    }

    // The save data is loaded during the boot objects' Awake.
    private void Start()
    {
        UpdateActiveQuests();
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public Quest GetQuest(int id)
    {
        return _allQuests.Find(quest => quest.Id == id);
    }

    public void UpdateActiveQuests()
    {
        _activeQuests.Clear();

        foreach (Quest quest in _allQuests)
        {
            if (quest.IsUnlocked() && !quest.ReceivedReward)
            {
                _activeQuests.Add(quest);
            }
        }
    }
}
