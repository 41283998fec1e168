/*
 * Interaction range gated by a saved bool flag. Entering the display range reads the flag named
 * _lockKey and shows either _lockedText or the default text. Entering the interaction range is
 * ignored until that read has found the flag set.
 */
using UnityEngine;

public class UnlockableInteractableRange : InteractableRange
{
    [SerializeField] private I2.Loc.LocalizedString _lockedText = null;
    [SerializeField] private string _lockKey;

    /// <summary>
    /// This is refreshed only in OnDisplayRangeEntered, so interaction depends on the display range
    /// having been entered first.
    /// </summary>
    private bool _unlocked = false;

    protected override void OnInteractionRangeEntered(Collider2D a)
    {
        if (!_unlocked)
        {
            return;
        }

        base.OnInteractionRangeEntered(a);
    }

    protected override void OnDisplayRangeEntered(Collider2D a)
    {
        // The flag is reread on every entry, so an unlock saved during play takes effect on the
        // next approach.
        _unlocked = Peldedex.SaveData.GetBool(_lockKey);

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
