using UnityEngine;

/// <summary>A floating panel describing a quest, e.g. for the quests shown at the end of a run.</summary>
public class QuestTooltip : MonoBehaviour
{
    [SerializeField] private RectTransform _tooltipTransform = null;
    [SerializeField] private QuestDescription _questDescription = null;

    public void ShowTooltip(Vector2 position, Quest quest)
    {
        _tooltipTransform.anchoredPosition = position;
        _questDescription.ShowQuest(quest, quest.IsCompleted());
        _tooltipTransform.gameObject.SetActive(true);
    }

    public void HideTooltip()
    {
        _tooltipTransform.gameObject.SetActive(false);
        _questDescription.UnselectQuest();
    }
}
