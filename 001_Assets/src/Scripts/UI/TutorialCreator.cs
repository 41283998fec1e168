/*
 * Opens a tutorial window on the chosen canvas and gives it the header and a slice of the page
 * list. If a completion statistic already reads above zero, it only reports that the tutorial
 * stopped. StartTutorial picks the pages and asks UIWindow.Open for the window. WindowOpened then
 * gives that window its content and the TutorialClosed callback. TutorialClosed clears
 * CurrentWindow and raises OnTutorialStop.
 */
using System.Collections.Generic;
using I2.Loc;
using Peldedex.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
///     Opens a tutorial window with (a range of) its pages, once if it is linked to a completion statistic
/// </summary>
public class TutorialCreator : MonoBehaviour
{
    #region Parameters

    [SerializeField] private AssetReferenceGameObject _tutorialWindowReference;
    [SerializeField] private ECanvasType _canvasType = ECanvasType.Main;
    [SerializeField] private bool _hideOtherWindows = false;
    [Space]
    [SerializeField] private LocalizedString _header;
    [SerializeField] private List<TutorialPage> _pages = new List<TutorialPage>();
    [Space]
    [SerializeField, Tooltip("Statistic set once this tutorial was completed, it is not shown again after that. Empty to always show it")]
    private string _completedStatisticKey = "";

    public delegate void OnTutorialStopEvent();
    public OnTutorialStopEvent OnTutorialStop;

    public TutorialWindow CurrentWindow { get; private set; }

    /// <summary>
    /// Filled by StartTutorial before the window is requested, so WindowOpened can pass it on.
    /// </summary>
    private List<TutorialPage> _pagesToShow;

    #endregion

    #region Functions

    public void StartTutorial()
    {
        StartTutorial(0, _pages.Count - 1);
    }

    /// <summary>Shows the pages from the first to the last index, both included</summary>
    public void StartTutorial(int firstPage, int lastPage)
    {
        if (!string.IsNullOrEmpty(_completedStatisticKey) && StatisticsHelper.TryGetInt(_completedStatisticKey, out int completed) && completed > 0)
        {
            OnTutorialStop?.Invoke();
            return;
        }

        // Both ends are clamped into the list, and the last never falls below the first: with five
        // pages, (2, 10) becomes pages 2 to 4, and (3, 1) becomes page 3 alone.
        firstPage = Mathf.Clamp(firstPage, 0, _pages.Count - 1);
        lastPage = Mathf.Clamp(lastPage, firstPage, _pages.Count - 1);
        _pagesToShow = _pages.GetRange(firstPage, lastPage - firstPage + 1);

        // WindowOpened goes in the before-opened callback slot, since the opened slot here is
        // null.
        UIWindow.Open(_tutorialWindowReference, null, WindowOpened, _canvasType, _hideOtherWindows);
    }

    private void WindowOpened(UIWindow window)
    {
        if (window is TutorialWindow tutorialWindow)
        {
            CurrentWindow = tutorialWindow;
            CurrentWindow.Initialize(_header, _pagesToShow, TutorialClosed);
        }
    }

    private void TutorialClosed()
    {
        CurrentWindow = null;
        OnTutorialStop?.Invoke();
    }

    #endregion
}
