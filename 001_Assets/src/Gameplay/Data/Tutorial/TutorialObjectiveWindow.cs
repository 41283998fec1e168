/*
 * Runs a tutorial window whose pages advance only when ObjectiveComplete is called, because the
 * next and previous buttons and the page counter are hidden after Awake and again after
 * Initialize. Each advance runs the current page's OnClose, then shows the next page's description
 * term, sprite and counter and runs its OnOpen. Advancing past the last page goes back from the
 * Tutorial canvas and closes the window.
 */
using System.Collections.Generic;
using I2.Loc;
using Peldedex.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class TutorialObjectiveWindow : TutorialWindow
{
  public const string OBJECTIVE_PARAMETER_KEY = "Objective";

  public Localize DescriptionDisplay => _descriptionDisplay;
  public Localize HeaderDisplay => _headerDisplay;

  protected override void Awake()
  {
    base.Awake();
    _nextButton.gameObject.SetActive(false);
    _previousButton.gameObject.SetActive(false);
    _pageDisplay.gameObject.SetActive(false);
  }

  public override void Initialize(LocalizedString headerString, List<TutorialPage> tutorialPages, UnityAction onTutorialClosed = null, int startPage = 0)
  {
    base.Initialize(headerString, tutorialPages, onTutorialClosed, startPage);
    // Hidden again after base.Initialize, so paging controls stay hidden whatever state that setup
    // leaves them in.
    _nextButton.gameObject.SetActive(false);
    _previousButton.gameObject.SetActive(false);
    _pageDisplay.gameObject.SetActive(false);
  }

  protected override void NextSlide()
  {
    _tutorialPages[_currentPage].OnClose?.Invoke();
    _currentPage++;

    // With 3 pages, the third completion moves the index to 3, fails this check, and closes the
    // window.
    if (_currentPage >= 0 && _currentPage < _tutorialPages.Count)
    {
      _descriptionDisplay.SetTerm(_tutorialPages[_currentPage].Description.mTerm);
      _pageDisplay.text = (_currentPage + 1) + " / " + _tutorialPages.Count;

      if (_imageDisplay != null)
      {
        _imageDisplay.sprite = _tutorialPages[_currentPage].Sprite;
      }

      _tutorialPages[_currentPage].OnOpen?.Invoke();
    }
    else
    {
      UIWindow.Back(ECanvasType.Tutorial);
      OnClose();
    }
  }

  protected override void PreviousSlide()
  {
    // Going below page 0 only skips the display update and leaves the index negative.
    _currentPage--;

    if (_currentPage >= 0 && _currentPage < _tutorialPages.Count)
    {
      _descriptionDisplay.SetTerm(_tutorialPages[_currentPage].Description.mTerm);
      if (_imageDisplay != null)
      {
        _imageDisplay.sprite = _tutorialPages[_currentPage].Sprite;
      }

      _pageDisplay.text = (_currentPage + 1) + " / " + _tutorialPages.Count;
    }
  }

  public void ObjectiveComplete()
  {
    NextSlide();
  }
}
