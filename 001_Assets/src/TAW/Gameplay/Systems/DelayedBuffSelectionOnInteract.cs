/*
 * Applies a chosen option's debuff at once, shows its description and header text, then resumes
 * the game. If the debuff has a duration, a coroutine waits that long in beat seconds, undoes the
 * debuff with inverted changes and applies the buff changes. If the buff also has a duration, it
 * then runs the inherited RemoveBuff.
 */
using Peldedex.UI;
using Peldedex.UI.AddressableWindow;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DelayedBuffSelectionOnInteract : BuffSelectionOnInteract
{
    private IEnumerator SwapDebuffWithBuff(InteractionDebuffIntoBuff debuffer)
    {
        // Wait measured in beat seconds, using the same debuff duration that started this
        // coroutine.
        yield return new WaitForBeatSeconds(debuffer.DebuffDuration);

        foreach (var changes in debuffer.InvertedDebuffChanges)
        {
            // Applying the inverted values as static buffs cancels the earlier debuff before the
            // temporary-debuff mark is cleared.
            _playerStats.UpdateStaticStatBuff(changes.Key, changes.Value);
            _playerStats.RemoveTemporaryStatDebuff(changes.Key);
        }

        // Buff duration is separate from the debuff duration. At zero, the buff changes stay with
        // no temporary mark and no removal.
        var hasDuration = debuffer.Duration > 0;
        foreach (var changes in debuffer.BuffChanges)
        {
            if (changes.Value == null) continue;
            _playerStats.UpdateStaticStatBuff(changes.Key, changes.Value);
            if (hasDuration)
            {
                // Entries that are themselves debuffs get the temporary-debuff mark, not the buff
                // mark.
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

        if (hasDuration)
        {
            yield return RemoveBuff();
        }
    }

    protected override void SelectBuff(int index)
    {
        UIWindow.Back();

        // An out-of-range index resumes the game without applying anything.
        if (index >= _buffOptions.Count)
        {
            PaceController.Instance.ResumeGame();
            Peldedex.Logs.Log.PostError($"Selected invalid buff index, resuming without buff.");
            return;
        }

        _selectedBuff = _buffOptions[index];

        // Only InteractionDebuffIntoBuff options can be delayed. Any other type resumes without
        // changes.
        if (_selectedBuff is not InteractionDebuffIntoBuff debuffer)
        {
            PaceController.Instance.ResumeGame();
            Peldedex.Logs.Log.PostError($"Delayed buff interaction had an incorrect interaction buff type.");
            return;
        }

        var hasDuration = debuffer.DebuffDuration > 0;
        foreach (var changes in debuffer.DebuffChanges)
        {
            _playerStats.UpdateStaticStatBuff(changes.Key, changes.Value);
            if (hasDuration)
            {
                _playerStats.AddTemporaryStatDebuff(changes.Key);
            }
        }

        // Newlines become spaces so the description fits inline in the localized text.
        GameDataTouchpoint.Instance.LocalizationParameterManager.SetParameterValue(LOCALIZATION_PARAMETER, debuffer.GetDescriptionString().Replace("\n", " "), false);

        if (ResponseLocalize != null)
        {
            if (_buffOptions.Count > index && _buffOptions[index].DisplayHeader != null)
            {
                ResponseLocalize.SetTerm(_buffOptions[index].DisplayHeader.mTerm);
            }

            ResponseLocalize.gameObject.SetActive(true);
            ResponseLocalize.OnLocalize(true);
        }

        if (hasDuration)
        {
            // The swap only happens after a positive debuff duration; the handle is kept in
            // _runningRoutine.
            _runningRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(SwapDebuffWithBuff(debuffer));
        }

        PaceController.Instance.ResumeGame();
    }
}
