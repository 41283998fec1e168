/*
 * Pages a grid of quest slots between tabs and remembers the last tab in SaveData. Showing a tab
 * clears its notification, hides every slot, initializes the slots for quests on that tab, then
 * starts a coroutine. The coroutine walks the active quests and plays unlocks and completions on
 * this tab with delays between them. It also lights notification markers on other tabs that have
 * pending quests. It repeats after any completion, because UpdateActiveQuests may bring in new
 * quests. While it runs, tab navigation is ignored and QuestWindow.QuestAnimationsPlaying is true.
 */
using I2.Loc;
using Peldedex;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QuestTab : MonoBehaviour
{
    [Header("Visuals")]
    [SerializeField] private List<RectTransform> _tabTranforms = new List<RectTransform>();
    [SerializeField] private List<GameObject> _tabNotifications = new List<GameObject>();
    [SerializeField] private List<LocalizedString> _tabNames = new List<LocalizedString>();
    [SerializeField] private List<LocalizedString> _tabIDNames = new List<LocalizedString>();

    [SerializeField] private QuestWindow _questWindow;
    [SerializeField] private QuestDescription _questDescription;
    [SerializeField] private Localize _tabHeader;
    [SerializeField] private Localize _tabID;
    [SerializeField] private RectTransform _selection;
    [SerializeField] private int _startingTab;

    [Header("Quest slots")]    
    [SerializeField] private List<QuestSlot> _questSlots = new List<QuestSlot>();
    [SerializeField] private int _rowAmount = 7;
    [SerializeField] private float _startUpdatingDelay = 1f;
    [SerializeField] private float _tabSwitchDelay = 0.5f;
    [SerializeField] private float _unlockDelay = 0.5f;
    [SerializeField] private float _preCompleteDelay = 0.5f;
    [SerializeField] private float _completeDelay = 0.2f;

    private int _currentTab;
    private const string LAST_TAB = "LastTab";
    /// <summary>
    /// Non-null while UpdateQuestsOnTab runs. GoNext, GoPrevious and GoTab return early while it is
    /// set.
    /// </summary>
    private Coroutine _updateQuestCoroutine;

    /// <summary>
    /// A saved tab index overrides _startingTab. It is not range-checked, but ShowCurrentTab checks
    /// each list's Count before indexing.
    /// </summary>
    private void Awake()
    {
        _currentTab = _startingTab;

        if(SaveData.TryGetInt(LAST_TAB, out int savedTabIndex))
        {
            _currentTab = savedTabIndex;
        }
    }

    /// <summary>
    /// Waits one frame, then shows the saved tab with isOpening true, which uses the longer
    /// _startUpdatingDelay.
    /// </summary>
    private IEnumerator Start()
    {
        yield return null;
        ShowCurrentTab(true);
    }

    public void GoNext()
    {
        if (_updateQuestCoroutine != null)
        {
            return;
        }

        _currentTab++;
        // Wraps forward. With three tabs, index 2 becomes 3 and then 0.
        _currentTab %= _tabTranforms.Count;

        ShowCurrentTab();
    }

    public void GoPrevious()
    {
        if (_updateQuestCoroutine != null)
        {
            return;
        }

        _currentTab--;

        // Wraps backward from the first tab to the last.
        if (_currentTab < 0)
        {
            _currentTab = _tabTranforms.Count - 1;
        }

        ShowCurrentTab();
    }

    /// <summary>
    /// Takes the index as given. An index with no tab entries only skips the guarded visuals and
    /// shows the quests whose QuestTabIndex matches it.
    /// </summary>
    public void GoTab(int tab)
    {
        if (_updateQuestCoroutine != null)
        {
            return;
        }

        _currentTab = tab;
        ShowCurrentTab();
    }

    private void ShowCurrentTab(bool isOpening = false)
    {
        // Saved on every switch so the window reopens on this tab.
        SaveData.SetInt(LAST_TAB, _currentTab);

        if (_currentTab < _tabNotifications.Count)
        {
            _tabNotifications[_currentTab].SetActive(false);
        }

        if (_selection != null
            && _currentTab < _tabTranforms.Count)
        {
            _selection.position = _tabTranforms[_currentTab].position;
        }

        if (_tabHeader != null
            && _currentTab < _tabNames.Count)
        {
            _tabHeader.SetTerm(_tabNames[_currentTab].mTerm);
        }

        if (_tabID != null
            && _currentTab < _tabIDNames.Count)
        {
            _tabID.SetTerm(_tabIDNames[_currentTab].mTerm);
        }

        if (_questDescription != null)
        {
            _questDescription.UnselectQuest();
        }

        // Hide every slot first, so slots that no quest on this tab uses stay hidden.
        // QuestSlot.Initialize re-enables the used ones.
        foreach(QuestSlot questSlot in _questSlots)
        {
            questSlot.gameObject.SetActive(false);
        }

        foreach(Quest quest in QuestLoader.Instance.AllQuests)
        {
            TryInitializeQuest(quest);
        }

        _updateQuestCoroutine = StartCoroutine(UpdateQuestsOnTab(isOpening));
    }

    /// <summary>
    /// Returns false for a quest on another tab or for a placement past the end of the slot list.
    /// </summary>
    private bool TryInitializeQuest(Quest quest, bool withFX = false)
    {
        if (quest.QuestTabIndex != _currentTab)
        {
            return false;
        }
        
        int slotIndex = CalculateQuestSlotIndex(quest.QuestTabPlacement);

        if (slotIndex >= _questSlots.Count)
        {
            return false;
        }

        _questSlots[slotIndex].Initialize(quest, withFX);
        return true;
    }

    private int CalculateQuestSlotIndex(Vector2Int placement)
    {
        // Row-major index: placement (2, 3) with the default _rowAmount of 7 gives slot 2 × 7 + 3
        // = 17.
        return placement.x * _rowAmount + placement.y;
    }

    /// <summary>
    /// The waits here use scaled time, unlike the unscaled timing inside QuestSlot's sequences.
    /// </summary>
    private IEnumerator UpdateQuestsOnTab(bool isWindowOpening = false)
    {
        if (_questWindow != null)
        {
            _questWindow.QuestAnimationsPlaying = true;
        }
        
        bool hasCompletedQuest = false;
        bool isFirstUpdatedQuest = true;

        do
        {
            hasCompletedQuest = false;

            foreach(Quest quest in QuestLoader.Instance.ActiveQuests)
            {
                // Refreshes each quest's state before its unlock and completion checks.
                quest.UpdateQuest(null, null);

                if (quest.QuestTabIndex != _currentTab)
                {
                    // A quest on another tab flags that tab when it is unlocked but not yet marked
                    // unlocked, or completed but not yet rewarded. Indexes outside the
                    // notification list are ignored.
                    if (((quest.IsUnlocked() && !quest.HasUnlocked) || (quest.IsCompleted() && !quest.ReceivedReward))
                        && quest.QuestTabIndex < _tabNotifications.Count
                        && quest.QuestTabIndex >= 0)
                    {
                        _tabNotifications[quest.QuestTabIndex].SetActive(true);
                    }                    
                    continue;
                }

                if (quest.IsUnlocked() && !quest.HasUnlocked)
                {
                    // Only the first animated event waits the initial delay, by default 1 s when
                    // the window opens or 0.5 s on a tab switch.
                    if (isFirstUpdatedQuest)
                    {
                        isFirstUpdatedQuest = false;

                        float initialDelayTime = isWindowOpening ? _startUpdatingDelay : _tabSwitchDelay;
                        yield return new WaitForSeconds(initialDelayTime);
                    }

                    UnlockQuest(quest);                    
                    yield return new WaitForSeconds(_unlockDelay);
                }

                // A completion waits _preCompleteDelay unless it is the first event. A quest
                // unlocked and completed in the same pass therefore waits _unlockDelay and then
                // _preCompleteDelay.
                if (quest.IsCompleted())
                {
                    if(isFirstUpdatedQuest)
                    {
                        isFirstUpdatedQuest = false;
                        float initialDelayTime = isWindowOpening ? _startUpdatingDelay : _tabSwitchDelay;
                        yield return new WaitForSeconds(initialDelayTime);
                    }
                    else
                    {
                        yield return new WaitForSeconds(_preCompleteDelay);
                    }                    
                    
                    CompleteQuest(quest);
                    hasCompletedQuest = true;
                    yield return new WaitForSeconds(_completeDelay);
                }
            }

            // Completing quests can change the active set, so the set is rebuilt and the pass is
            // repeated. The loop ends after a pass that completes nothing.
            if (hasCompletedQuest)
            {
                QuestLoader.Instance.UpdateActiveQuests();
            }
        }
        while (hasCompletedQuest);

        if (_questWindow != null)
        {
            // Even when nothing animated, the initial delay still passes before
            // QuestAnimationsPlaying is cleared.
            if (isFirstUpdatedQuest)
            {
                isFirstUpdatedQuest = false;
                float initialDelayTime = isWindowOpening ? _startUpdatingDelay : _tabSwitchDelay;
                yield return new WaitForSeconds(initialDelayTime);
            }

            _questWindow.QuestAnimationsPlaying = false;
        }
        // Releases the navigation lock.
        _updateQuestCoroutine = null;        
    }

    /// <summary>
    /// The quest's state changes first, so the re-initialized slot sees the new state and picks the
    /// matching effect sequence.
    /// </summary>
    private void UnlockQuest(Quest quest)
    {
        quest.UnlockQuest();
        TryInitializeQuest(quest, true);
    }

    private void CompleteQuest(Quest quest)
    {
        quest.CompleteQuest();
        TryInitializeQuest(quest, true);
    }    
}
