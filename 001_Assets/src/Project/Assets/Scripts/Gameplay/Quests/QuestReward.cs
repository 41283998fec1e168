/*
 * Shows a reward's icon sprite and its AmountToUnlock value as text in two UI elements assigned in
 * the inspector.
 */
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestReward : SerializedMonoBehaviour
{
    [SerializeField] private Image _icon;
    [SerializeField] private TMP_Text _amount;

    public void ShowQuestReward(Reward reward)
    {
        _icon.sprite = reward.Icon;
        _amount.text = reward.AmountToUnlock.ToString();
    }
}
