/*
 * Pages through a list of tutorial pages inside a UIWindow, showing each page's localized
 * description, an optional sprite and an "n / total" counter. Initialize must run before the
 * buttons are used, because it supplies the pages, the start index and the close callback. Next
 * and previous move _currentPage and refresh the display, and moving past the last page closes the
 * window instead. A page's OnOpen fires when Initialize or NextSlide shows it, and its OnClose
 * fires only when NextSlide leaves it.
 */
#region

using System.Collections.Generic;
using I2.Loc;
using Peldedex.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

#endregion

public class TutorialWindow : UIWindow
{
    [SerializeField] protected UIButton _nextButton;
    [SerializeField] protected UIButton _previousButton;
    [SerializeField] protected UIButton _closeButton;
    [Space]
    [SerializeField] protected Localize _headerDisplay;
    [SerializeField] protected Localize _descriptionDisplay;
    [Space]
    [SerializeField] protected TMP_Text _pageDisplay;
    [SerializeField] protected Image _imageDisplay;

    protected List<TutorialPage> _tutorialPages = new List<TutorialPage>();
    protected int _currentPage;

    protected UnityAction _onTutorialClosed;

    protected override void Awake()
    {
        base.Awake();

        _nextButton.OnPressed.AddListener(NextSlide);
        _previousButton.OnPressed.AddListener(PreviousSlide);

        // The close button runs both the base Close and the stored callback through OnClose.
        _closeButton.OnPressed.AddListener(Close);
        _closeButton.OnPressed.AddListener(OnClose);
    }

    public virtual void Initialize(LocalizedString headerString, List<TutorialPage> tutorialPages, UnityAction onTutorialClosed = null, int startPage = 0)
    {
        _headerDisplay.SetTerm(headerString.mTerm);
        _tutorialPages = tutorialPages;
        _currentPage = startPage;
        _onTutorialClosed = onTutorialClosed;

        // A start index past the end leaves the current text and image unchanged and fires no
        // OnOpen.
        if (startPage < _tutorialPages.Count)
        {
            _descriptionDisplay.SetTerm(_tutorialPages[_currentPage].Description.mTerm);
            _pageDisplay.text = (_currentPage + 1) + " / " + _tutorialPages.Count;

            if (_imageDisplay != null)
            {
                _imageDisplay.sprite = _tutorialPages[_currentPage].Sprite;
            }

            _tutorialPages[_currentPage].OnOpen?.Invoke();
        }

        // Next stays visible on the last page (with 3 pages at index 2, 3 <= 3 is true), so
        // pressing it there takes the closing branch of NextSlide.
        _nextButton.gameObject.SetActive(_currentPage + 1 <= _tutorialPages.Count);
        _previousButton.gameObject.SetActive(_currentPage - 1 >= 0);
    }

    /// <summary>
    /// Mirrors the four listener registrations made in Awake.
    /// </summary>
    protected virtual void OnDestroy()
    {
        _nextButton.OnPressed.RemoveListener(NextSlide);
        _previousButton.OnPressed.RemoveListener(PreviousSlide);

        _closeButton.OnPressed.RemoveListener(Close);
        _closeButton.OnPressed.RemoveListener(OnClose);
    }

    protected virtual void NextSlide()
    {
        // The current page's OnClose runs before the index moves, including when leaving the last
        // page.
        _tutorialPages[_currentPage].OnClose?.Invoke();

        _currentPage++;
        if (_currentPage >= 0 && _currentPage < _tutorialPages.Count)
        {
            _descriptionDisplay.SetTerm(_tutorialPages[_currentPage].Description.mTerm);
            _pageDisplay.text = (_currentPage + 1) + " / " + _tutorialPages.Count;

            if (_imageDisplay != null)
            {
                _imageDisplay.sprite = _tutorialPages[_currentPage].Sprite;
            }

            _tutorialPages[_currentPage].OnOpen?.Invoke();

            _nextButton.gameObject.SetActive(_currentPage + 1 <= _tutorialPages.Count);
            _previousButton.gameObject.SetActive(_currentPage - 1 >= 0);
        }
        else
        {
            // This branch runs when stepping past the final page. For example, with 3 pages, index
            // 2 becomes 3 and fails the range check, so the window goes back and reports closure.
            Back();
            OnClose();
        }
    }

    protected virtual void OnClose()
    {
        _onTutorialClosed?.Invoke();
    }

    protected virtual void PreviousSlide()
    {
        // Unlike NextSlide, going back fires no page OnClose or OnOpen callbacks.
        _currentPage--;
        if (_currentPage >= 0 && _currentPage < _tutorialPages.Count)
        {
            _descriptionDisplay.SetTerm(_tutorialPages[_currentPage].Description.mTerm);

            if (_imageDisplay != null)
            {
                _imageDisplay.sprite = _tutorialPages[_currentPage].Sprite;
            }

            _pageDisplay.text = (_currentPage + 1) + " / " + _tutorialPages.Count;

            _nextButton.gameObject.SetActive(_currentPage + 1 < _tutorialPages.Count);
            _previousButton.gameObject.SetActive(_currentPage - 1 >= 0);
        }
    }
}
