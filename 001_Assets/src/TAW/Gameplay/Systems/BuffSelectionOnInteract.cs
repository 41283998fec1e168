/*
 * Interacting pauses the game and opens an addressable selection window. Once the window opens, up
 * to three distinct buffs are drawn at random from a pool into the options that the shrine window
 * shows. The chosen option's stat changes go to the player stats. If the option has a duration, a
 * coroutine waits that many beat seconds and then applies the inverted changes. Drawn options
 * leave the pool; at the next interaction they are discarded, unless the pool has run dry, in
 * which case they are put back. The game resumes after every pick, valid or not.
 */
using Peldedex.UI;
using Peldedex.UI.AddressableWindow;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class BuffSelectionOnInteract : BuffOnInteract
{
    /// <summary>
    /// Pool of buffs still available to draw from; any entry drawn as an option is removed from it.
    /// </summary>
    [SerializeField]
    private List<InteractionBuff> _interactionBuffs = new List<InteractionBuff>();

    [Space, SerializeField]
    private AssetReferenceGameObject _selectionWindow;
    [Space, SerializeField]
    private I2.Loc.Localize _responseLocalize = null;
    /// <summary>
    /// Options shown in the current window, filled by WindowOpened; SelectBuff reads it by index.
    /// </summary>
    protected List<InteractionBuff> _buffOptions = new List<InteractionBuff>();
    protected InteractionBuff _selectedBuff = null;
    /// <summary>
    /// Handle of the timed removal coroutine, kept so OnDestroy can stop it.
    /// </summary>
    protected Coroutine _runningRoutine = null;

    protected I2.Loc.Localize ResponseLocalize => _responseLocalize;
    protected List<InteractionBuff> InteractionBuffs => _interactionBuffs;

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (_runningRoutine != null)
        {
            StopCoroutine(_runningRoutine);
            _runningRoutine = null;
        }
    }

    protected override IEnumerator RemoveBuff()
    {
        // Read once before the wait, so the buff that gets reverted is the one selected when the
        // coroutine began.
        var buff = _selectedBuff;
        if (buff == null)
        {
            yield break;
        }

        yield return new WaitForBeatSeconds(buff.Duration);

        foreach (var changes in buff.InvertedBuffChanges)
        {
            _playerStats.UpdateStaticStatBuff(changes.Key, changes.Value);
            // The inverse of a buff reads as a debuff, so an inverted debuff means the original
            // was a buff and its temporary-buff marker is removed, and the other way round.
            if (changes.Value.IsDebuff())
            {
                _playerStats.RemoveTemporaryStatBuff(changes.Key);
            }
            else
            {
                _playerStats.RemoveTemporaryStatDebuff(changes.Key);
            }
        }

        _runningRoutine = null;
    }

    protected override void OnInteract(Vector2Int Position)
    {
        // Cleared so that an invalid pick later leaves no buff selected.
        _selectedBuff = null;

        // Example: with a pool of 5, the first interaction draws 3 and leaves 2. The second
        // discards those 3 and draws the last 2. The third finds the pool empty, so those 2 return
        // (in reverse order) and are offered again.
        if (_buffOptions.Count > 0)
        {
            if (_interactionBuffs == null)
            {
                _interactionBuffs = new List<InteractionBuff>();
            }

            if (_interactionBuffs.Count == 0)
            {
                for (int i = _buffOptions.Count - 1; i >= 0; i--)
                {
                    _interactionBuffs.Add(_buffOptions[i]);
                    _buffOptions.RemoveAt(i);
                }
            }
            else
            {
                _buffOptions.Clear();
            }
        }

        // With nothing to offer, return before pausing or opening a window.
        if (_interactionBuffs == null || _interactionBuffs.Count <= 0)
        {
            Peldedex.Logs.Log.PostWarning($"No buffs provided for {this}, canceling interaction.");
            return;
        }

        // Paused here; every path through SelectBuff resumes it.
        PaceController.Instance.PauseGame(true);
        UIWindow.Open(_selectionWindow, null, WindowOpened, ECanvasType.Screen, true);

        // The response text stays hidden until a buff is picked.
        if (_responseLocalize != null)
        {
            _responseLocalize.gameObject.SetActive(false);
        }
    }

    protected virtual void WindowOpened(UIWindow window)
    {
        if (window is ShrineWindow shrineWindow)
        {
            // The int Random.Range excludes its upper bound, and each draw removes its entry, so
            // options never repeat; a pool of 2 gives only 2 options.
            var firstIndex = Random.Range(0, _interactionBuffs.Count);
            _buffOptions.Add(_interactionBuffs[firstIndex]);
            _interactionBuffs.RemoveAt(firstIndex);

            if (_interactionBuffs.Count > 0)
            {
                var secondIndex = Random.Range(0, _interactionBuffs.Count);
                _buffOptions.Add(_interactionBuffs[secondIndex]);
                _interactionBuffs.RemoveAt(secondIndex);
            }

            if (_interactionBuffs.Count > 0)
            {
                var thirdIndex = Random.Range(0, _interactionBuffs.Count);
                _buffOptions.Add(_interactionBuffs[thirdIndex]);
                _interactionBuffs.RemoveAt(thirdIndex);
            }

            shrineWindow.Initialize(_linkedInteractable.InteractableName, _buffOptions, SelectBuff);
        }
    }

    protected virtual void SelectBuff(int index)
    {
        UIWindow.Back();

        // Only the upper bound is checked here.
        if (index >= _buffOptions.Count)
        {
            PaceController.Instance.ResumeGame();
            Peldedex.Logs.Log.PostError($"Selected invalid buff index, resuming without buff.");
            return;
        }

        _selectedBuff = _buffOptions[index];
        // A zero duration makes the change permanent: no temporary markers and no removal
        // coroutine.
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

        // The description is flattened to one line before it goes into the localization parameter.
        GameDataTouchpoint.Instance.LocalizationParameterManager.SetParameterValue(LOCALIZATION_PARAMETER, _selectedBuff.GetDescriptionString().Replace("\n", " "), false);

        if (_responseLocalize != null)
        {
            if (_buffOptions.Count > index && _buffOptions[index].DisplayHeader != null)
            {
                _responseLocalize.SetTerm(_buffOptions[index].DisplayHeader.mTerm);
            }

            _responseLocalize.gameObject.SetActive(true);
            _responseLocalize.OnLocalize(true);
        }

        if (hasDuration)
        {
            // Started through the helper rather than on this behaviour.
            _runningRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(RemoveBuff());
        }

        PaceController.Instance.ResumeGame();
    }
}
