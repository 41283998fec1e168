/*
 * Keeps one quest, shows its icon, and shows or hides a shared tooltip for it at a fixed
 * serialized position on select and deselect.
 */
using UnityEngine;
using UnityEngine.UI;
using static Quest;

public class EndRunQuest : MonoBehaviour
{
    [SerializeField] private QuestTooltip _questTooltip = null;
    [SerializeField] private Image _icon = null;
    [SerializeField] private Vector2 _tooltipPosition = Vector2.zero;

    private Quest _linkedQuest = null;

    public void ShowQuest(Quest quest)
    {
        _linkedQuest = quest;
        _icon.sprite = quest.Icon;
    }

    public void SelectQuest()
    {
        // Until ShowQuest has run, the tooltip is passed null here.
        _questTooltip.ShowTooltip(_tooltipPosition, _linkedQuest);
    }

    public void DeselectQuest()
    {
        _questTooltip.HideTooltip();
    }
}
