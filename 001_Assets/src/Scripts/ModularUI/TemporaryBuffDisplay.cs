/*
 * Shows a target object while a chosen stat is buffed, or debuffed when the flag is set, and hides
 * it when that effect ends. Start hides the target, waits until the hero and its stats exist, then
 * subscribes to the matching pair of events; OnDestroy removes the same pair if those objects
 * still exist.
 */
using System.Collections;
using UnityEngine;

public class TemporaryBuffDisplay : MonoBehaviour
{
    [SerializeField]
    private bool _listenToDebuffsInstead;

    [SerializeField]
    private GameObject _enableDisableTarget;

    [SerializeField]
    private ECharacterStatType _statToListenTo;

    /// <summary>
    /// A coroutine, so subscription can wait across frames for the hero to be created.
    /// </summary>
    private IEnumerator Start()
    {
        _enableDisableTarget.SetActive(false);
        yield return new WaitUntil(() =>
        {
            return Hero.Instance != null && Hero.Instance.PlayerStats != null;
        });
        if (_listenToDebuffsInstead)
        {
            SubscribeToDebuffEvents();
        }
        else
        {
            SubscribeToBuffEvents();
        }
    }

    private void SubscribeToBuffEvents()
    {
        PlayerCharacterStats stats = Hero.Instance.PlayerStats;
        stats.OnStatBuffed += EnableDisplay;
        stats.OnStatBuffEnded += DisableDisplay;
    }

    private void SubscribeToDebuffEvents()
    {
        PlayerCharacterStats stats = Hero.Instance.PlayerStats;
        stats.OnStatDebuffed += EnableDisplay;
        stats.OnStatDebuffEnded += DisableDisplay;
    }

    private void UnsubscribeFromBuffEvents()
    {
        PlayerCharacterStats stats = Hero.Instance.PlayerStats;
        stats.OnStatBuffed -= EnableDisplay;
        stats.OnStatBuffEnded -= DisableDisplay;
    }

    private void UnsubscribeFromDebuffEvents()
    {
        PlayerCharacterStats stats = Hero.Instance.PlayerStats;
        stats.OnStatDebuffed -= EnableDisplay;
        stats.OnStatDebuffEnded -= DisableDisplay;
    }

    /// <summary>
    /// The events carry the stat type for every stat, so each handler ignores types other than the
    /// configured one.
    /// </summary>
    private void DisableDisplay(ECharacterStatType type)
    {
        if (_statToListenTo == type)
        {
            _enableDisableTarget.SetActive(false);
        }
    }

    private void EnableDisplay(ECharacterStatType type)
    {
        if (_statToListenTo == type)
        {
            _enableDisableTarget.SetActive(true);
        }
    }

    private void OnDestroy()
    {
        // With the hero or its stats already gone, there is nothing to unsubscribe from.
        if (Hero.Instance == null || Hero.Instance.PlayerStats == null)
        {
            return;
        }

        if (_listenToDebuffsInstead)
        {
            UnsubscribeFromDebuffEvents();
        }
        else
        {
            UnsubscribeFromBuffEvents();
        }
    }
}
