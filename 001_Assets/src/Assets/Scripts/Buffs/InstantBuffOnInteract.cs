/*
 * Applies a configured InteractionBuff to the player's stats when the linked construction is used,
 * and undoes it later if the duration is positive. OnInteract applies each change, marks it as
 * temporary and starts RemoveBuff. RemoveBuff waits out the duration, then applies the inverted
 * changes and removes the temporary markers.
 */
using System.Collections;
using Peldedex.Logs;
using UnityEngine;

[RequireComponent(typeof(InteractableConstruction))]
public class InstantBuffOnInteract : BuffOnInteract
{
    [SerializeField] private InteractionBuff _interactionBuff;

    protected Coroutine _runningRoutine;

    protected override void OnDestroy()
    {
        base.OnDestroy();
        
        if(_runningRoutine != null)
        {
            StopCoroutine(_runningRoutine);
            _runningRoutine = null;
        }
    }

    protected override IEnumerator RemoveBuff()
    {
        yield return new WaitForBeatSeconds(_interactionBuff.Duration);
        
        foreach (var buffChange in _interactionBuff.InvertedBuffChanges)
        {
            _playerStats.UpdateStaticStatBuff(buffChange.Key, buffChange.Value);

            // An inverted buff is a debuff and an inverted debuff is a buff, so a debuff here
            // means the original change was a buff, and its temporary buff marker is the one
            // removed.
            if(buffChange.Value.IsDebuff())
            {
                _playerStats.RemoveTemporaryStatBuff(buffChange.Key);
            }
            else
            {
                _playerStats.RemoveTemporaryStatDebuff(buffChange.Key);
            }
        }
        
        _runningRoutine = null;
    }

    protected override void OnInteract(Vector2Int Position)
    {
        // A duration of zero or less makes the change permanent: no temporary markers are added
        // and no removal coroutine is started.
        bool hasDuration = _interactionBuff.Duration > 0f;

        foreach (var buffChange in _interactionBuff.BuffChanges)
        {
            // Null entries are skipped with a warning; the inverted set skips null entries too, so
            // removal touches the same stats that were applied.
            if(buffChange.Value == null)
            {
                this.PostWarning("Invalid buff found on {0}", gameObject.name);
                continue;
            }
            
            _playerStats.UpdateStaticStatBuff(buffChange.Key, buffChange.Value);

            if(hasDuration)
            {
                if (buffChange.Value.IsDebuff())
                {
                    _playerStats.AddTemporaryStatDebuff(buffChange.Key);
                }
                else
                {
                    _playerStats.AddTemporaryStatBuff(buffChange.Key);
                }
            }
        }
        
        // Publishes the buff's description under the construction parameter, without the header
        // and with newlines flattened to spaces, so localized texts can show it on one line.
        GameDataTouchpoint.Instance.LocalizationParameterManager.SetParameterValue(LOCALIZATION_PARAMETER, _interactionBuff.GetDescriptionString(false).Replace("\n", " "), false);
        
        if(hasDuration)
        {
            _runningRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(RemoveBuff());
        }
    }
}
