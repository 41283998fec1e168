/*
 * Shows unlock announcements in the hub one at a time, each only once. TryShowMessages scans four
 * sources in a fixed order: plain save-flag unlocks, the two-character unlock, per-character
 * thresholds, then sin bits. It picks the first entry not yet marked as displayed, sets its
 * localized term, marks it in SaveData and starts WaitForTweenDone. That coroutine shows the
 * panel, waits for its tween and a pause, hides it and calls TryShowMessages again, so pending
 * messages chain until none remain, while _tweenerWaitRoutine keeps two chains from running at
 * once.
 */
using I2.Loc;
using Peldedex;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HubUnlockDisplay : MonoBehaviour
{
    /// <summary>
    /// UnlockSaveKey is read only for the plain unlock list; UnlockedInt is a character-count
    /// threshold in the character list and a bit index in the sin list.
    /// </summary>
    [Serializable]
    private class HubUnlockDisplayInformation
    {
        public string UnlockSaveKey;
        public string UnlockDisplayedSaveKey;
        public int UnlockedInt;
        public LocalizedString UnlockedString = null;
    }

    [SerializeField] private HubUIController _uiController;
    [SerializeField] private GameObject _unlockDisplay;
    [SerializeField] private Localize _textLocalizer;

    [SerializeField] private UIMoveTween _tweener;

    [SerializeField] private float _delayBeforeNextDisplay = 0.5f;

    [SerializeField] private List<HubUnlockDisplayInformation> _unlockDisplayInfo;

    [SerializeField] private HubUnlockDisplayInformation _characterUnlockDisplayInfo;

    [SerializeField] private List<HubUnlockDisplayInformation> _characterSpecificDisplayInfo;
    /// <summary>
    /// Index-aligned with _characterSpecificDisplayInfo: entry i supplies the Name parameter for
    /// info i, so this list needs at least as many entries.
    /// </summary>
    [SerializeField] private List<LocalizedString> _characterSpecificStrings;

    [SerializeField] private List<HubUnlockDisplayInformation> _sinUnlockSpecificDisplayInfo;
    /// <summary>
    /// Index-aligned with _sinUnlockSpecificDisplayInfo in the same way.
    /// </summary>
    [SerializeField] private List<LocalizedString> _sinSpecificStrings;

    private Coroutine _tweenerWaitRoutine;

    private const string LOCALIZATION_NAME_PARAMETER = "Name";

    private LocalizationParamsManager _paramsManager;

    private void Start()
    {
        _paramsManager = GameDataTouchpoint.Instance.LocalizationParameterManager;
        _unlockDisplay.SetActive(false);
        TryShowMessages();
    }

    public void TryShowMessages()
    {
        // A message is already on screen; its coroutine calls back here when it finishes.
        if (_tweenerWaitRoutine != null) return;

        foreach (HubUnlockDisplayInformation displayInfo in _unlockDisplayInfo)
        {
            if (!SaveData.GetBool(displayInfo.UnlockDisplayedSaveKey) && SaveData.GetBool(displayInfo.UnlockSaveKey))
            {
                _textLocalizer.SetTerm(displayInfo.UnlockedString.mTerm);
                // Marked as shown before the panel appears, so it will not repeat even if the
                // display is interrupted.
                SaveData.SetBool(displayInfo.UnlockDisplayedSaveKey, true);

                _tweenerWaitRoutine = StartCoroutine(WaitForTweenDone());
                return;
            }
        }

        // Fires once the UnlockedPlayerCharacters statistic reaches 2.
        if (!SaveData.GetBool(_characterUnlockDisplayInfo.UnlockDisplayedSaveKey) && StatisticsHelper.TryGetInt("UnlockedPlayerCharacters", out int charactersUnlocked) && charactersUnlocked >= 2)
        {
            _textLocalizer.SetTerm(_characterUnlockDisplayInfo.UnlockedString.mTerm);
            SaveData.SetBool(_characterUnlockDisplayInfo.UnlockDisplayedSaveKey, true);

            _tweenerWaitRoutine = StartCoroutine(WaitForTweenDone());
            return;
        }

        for (int i = 0, count = _characterSpecificDisplayInfo.Count; i < count; i++)
        {
            HubUnlockDisplayInformation displayInfo = _characterSpecificDisplayInfo[i];
            if (!SaveData.GetBool(displayInfo.UnlockDisplayedSaveKey) && StatisticsHelper.TryGetInt("UnlockedPlayerCharacters", out int unlockedAmount) && unlockedAmount >= displayInfo.UnlockedInt)
            {
                // The Name parameter is set on the shared LocalizationParamsManager before the
                // term, so the term's text resolves with this character's name.
                _paramsManager.SetParameterValue(LOCALIZATION_NAME_PARAMETER, _characterSpecificStrings[i]);
                _textLocalizer.SetTerm(displayInfo.UnlockedString.mTerm);
                SaveData.SetBool(displayInfo.UnlockDisplayedSaveKey, true);

                _tweenerWaitRoutine = StartCoroutine(WaitForTweenDone());
                return;
            }
        }

        for (int i = 0, count = _sinUnlockSpecificDisplayInfo.Count; i < count; i++)
        {
            HubUnlockDisplayInformation displayInfo = _sinUnlockSpecificDisplayInfo[i];
            // UnlockedSins is a bit mask; e.g. UnlockedInt 3 tests mask 8, so a stored value of 10
            // (binary 1010) passes while 4 does not.
            if (!SaveData.GetBool(displayInfo.UnlockDisplayedSaveKey) && StatisticsHelper.TryGetInt("UnlockedSins", out int value) && (value & (1 << displayInfo.UnlockedInt)) != 0)
            {
                _paramsManager.SetParameterValue(LOCALIZATION_NAME_PARAMETER, _sinSpecificStrings[i]);
                _textLocalizer.SetTerm(displayInfo.UnlockedString.mTerm);
                SaveData.SetBool(displayInfo.UnlockDisplayedSaveKey, true);

                _tweenerWaitRoutine = StartCoroutine(WaitForTweenDone());
                return;
            }
        }
    }

    private IEnumerator WaitForTweenDone()
    {
        QuestTab questTab = FindAnyObjectByType<QuestTab>();
        if (questTab != null)
        {
            // Unity's == reports true once the quest tab is destroyed, so the message waits until
            // that tab is gone.
            yield return new WaitUntil(() => questTab == null);
        }

        _unlockDisplay.SetActive(true);
        // One frame passes after activation before IsTweening is polled.
        yield return null;
        yield return new WaitWhile(() => _tweener.IsTweening());
        yield return new WaitForSecondsRealtime(_delayBeforeNextDisplay);

        // Cleared before the recursive call so the guard at the top of TryShowMessages lets the
        // next message through.
        _tweenerWaitRoutine = null;
        _unlockDisplay.SetActive(false);
        TryShowMessages();
    }
}
