/*
 * A selection variant that always offers two options: one random entry from the pool other than
 * its last, plus the pool's last entry. Options are copied and nothing is removed from the pool,
 * so the base OnInteract clears these options before each new window. The pick is applied as in
 * the base class. The response text uses the timed modification string and the selected buff's own
 * header.
 */
using UnityEngine;
using Peldedex.UI;

public class ChanceBuffSelectionOnInteract : BuffSelectionOnInteract
{
    protected override void WindowOpened(UIWindow window)
    {
        if (window is ShrineWindow shrineWindow)
        {
            // The upper bound excludes the last entry. With a one-entry pool, Range(0, 0) gives 0,
            // so both options are the same buff.
            _buffOptions.Add(InteractionBuffs[Random.Range(0, InteractionBuffs.Count - 1)]);
            _buffOptions.Add(InteractionBuffs[InteractionBuffs.Count - 1]);

            shrineWindow.Initialize(_linkedInteractable.InteractableName, _buffOptions, SelectBuff);
        }
    }

    protected override void SelectBuff(int index)
    {
        UIWindow.Back();

        if (index >= _buffOptions.Count)
        {
            PaceController.Instance.ResumeGame();
            Peldedex.Logs.Log.PostError($"Selected invalid buff index, resuming without buff.");
            return;
        }

        _selectedBuff = _buffOptions[index];
        var hasDuration = _selectedBuff.Duration > 0;
        foreach (var changes in _selectedBuff.BuffChanges)
        {
            if (changes.Value == null) continue;
            _playerStats.UpdateStaticStatBuff(changes.Key, changes.Value);
            if (hasDuration)
            {
                if (changes.Value.IsDebuff())
                {
                    _playerStats.AddTemporaryStatDebuff(changes.Key);
                }
                else
                {
                    _playerStats.AddTemporaryStatBuff(changes.Key);
                }
            }
        }

        // Uses the timed modification string rather than the full description used by the base
        // class.
        GameDataTouchpoint.Instance.LocalizationParameterManager.SetParameterValue(LOCALIZATION_PARAMETER, _selectedBuff.GetTimedModificationString().Replace("\n", " "), false);

        if (ResponseLocalize != null)
        {
            // The header comes from the selected buff, which is the same entry the base reads by
            // index.
            if (_selectedBuff.DisplayHeader != null)
            {
                ResponseLocalize.SetTerm(_selectedBuff.DisplayHeader.mTerm);
            }

            ResponseLocalize.gameObject.SetActive(true);
            ResponseLocalize.OnLocalize(true);
        }

        if (hasDuration)
        {
            _runningRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(RemoveBuff());
        }

        PaceController.Instance.ResumeGame();
    }
}
