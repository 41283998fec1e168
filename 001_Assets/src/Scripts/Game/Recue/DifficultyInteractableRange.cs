/*
 * Hub interactable that stays locked until the MaxDifficulty statistic is at least 1; while locked
 * it shows a locked message instead of its usual text and ignores the interaction range.
 */
using UnityEngine;
using I2.Loc;

public class DifficultyInteractableRange : InteractableRange
{
    [SerializeField] private LocalizedString _lockedText = null;

    private bool _unlocked = false;

    /// <summary>
    /// _unlocked is set only on display-range entry, so entering the interaction range before any
    /// display entry is ignored.
    /// </summary>
    protected override void OnInteractionRangeEntered(Collider2D collider)
    {
        if (!_unlocked) return;

        base.OnInteractionRangeEntered(collider);
    }

    protected override void OnDisplayRangeEntered(Collider2D collider)
    {
        if (StatisticsHelper.TryGetInt("MaxDifficulty", out int difficulties) && difficulties >= 1)
        {
            _unlocked = true;
        }
        else
        {
            _unlocked = false;
        }

        if (!_unlocked)
        {
            _textOnOwnedCanvas.SetText(_lockedText);
        }
        else
        {
            _textOnOwnedCanvas.ResetText();
        }

        if (_textOnOwnedCanvas != null)
        {
            _textOnOwnedCanvas.SetActive(true);
            _textOnOwnedCanvas.FadeIn();
        }
    }
}
