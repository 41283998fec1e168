/*
 * Fills the panel's shared content object with either a quest or a locked placeholder and shows
 * it; UnselectQuest only hides it.
 */
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;

/// <summary>Shows the selected quest of the board: its name, description, progress and rewards.</summary>
public class QuestDescription : MonoBehaviour
{
    [SerializeField] private GameObject _content;
    [SerializeField] private Localize _questName;
    [SerializeField] private Localize _questDescription;
    [SerializeField] private TMP_Text _progressText;
    [SerializeField] private GameObject _completedVisual;
    [SerializeField] private List<QuestReward> _rewardSlots = new List<QuestReward>();

    [Header("Locked")]
    [SerializeField] private LocalizedString _lockedName;
    [SerializeField] private LocalizedString _lockedDescription;

    public void ShowQuest(Quest quest, bool isCompleted)
    {
        _questName.SetTerm(quest.Name.mTerm);
        _questDescription.SetTerm(quest.Description.mTerm);
        // Progress is capped at the goal, so 12 of 10 shows as "10/10".
        _progressText.text = Mathf.Min(quest.CurrentAmount, quest.NumberToReach).ToString() + "/" + quest.NumberToReach.ToString();
        _progressText.gameObject.SetActive(true);
        // The completed mark shows when the caller says so, or when the quest is completed and
        // rewarded.
        _completedVisual.SetActive(isCompleted || quest.IsCompletedAndRewarded());

        // Slots past the quest's reward count are hidden, and rewards beyond the number of slots
        // are not shown.
        for (int i = 0; i < _rewardSlots.Count; i++)
        {
            if (i < quest.Rewards.Count)
            {
                _rewardSlots[i].ShowQuestReward(quest.Rewards[i]);
                _rewardSlots[i].gameObject.SetActive(true);
            }
            else
            {
                _rewardSlots[i].gameObject.SetActive(false);
            }
        }

        _content.SetActive(true);
    }

    public void ShowLocked()
    {
        // A locked quest shows only the placeholder name and description, with no progress,
        // completion mark or rewards.
        _questName.SetTerm(_lockedName.mTerm);
        _questDescription.SetTerm(_lockedDescription.mTerm);
        _progressText.gameObject.SetActive(false);
        _completedVisual.SetActive(false);

        foreach (QuestReward rewardSlot in _rewardSlots)
        {
            rewardSlot.gameObject.SetActive(false);
        }

        _content.SetActive(true);
    }

    public void UnselectQuest()
    {
        _content.SetActive(false);
    }
}
