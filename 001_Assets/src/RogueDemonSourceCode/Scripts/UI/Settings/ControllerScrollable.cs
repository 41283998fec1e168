/*
 * Keeps the selected UI element inside this scroll view visible while a gamepad user navigates,
 * scrolling so the selection sits at the viewport's centre. It checks once at Start, then on every
 * frame in which the gamepad is the active scheme and navigation is happening.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ControllerScrollable : MonoBehaviour
{
    private ScrollRect _scrollRect = null;
    private Selectable[] _selectables = null;
    private InputDistributor _inputDistributor = null;
    
    private void Start()
    {
        _scrollRect = GetComponent<ScrollRect>();
        _selectables = GetComponentsInChildren<Selectable>();
        
        TryScrollToSelection();

        _inputDistributor = InputDistributor.Instance;
    }

    private void Update()
    {
        if (_inputDistributor && _inputDistributor.CurrentControlScheme == EControlScheme.Gamepad &&
            _inputDistributor.IsNavigating)
        {
            TryScrollToSelection();
        }
    }

    private void TryScrollToSelection()
    {
        // Without an event system there is no selection to follow.
        if (EventSystem.current == null)
            return;
        
        GameObject gameObject = EventSystem.current.currentSelectedGameObject;

        // Stops when nothing is selected, when the selection lies outside this scroll view, or
        // when it has no RectTransform.
        if (gameObject == false || gameObject.transform.IsChildOf(transform) == false
                                || !gameObject.TryGetComponent(out RectTransform rectTransform))
            return;
        
        _scrollRect.ScrollToCenter(rectTransform);
        
        int index = System.Array.IndexOf(_selectables, rectTransform);
        if (index < 0)
            return;
        
        _scrollRect.verticalNormalizedPosition = 1.0f - (float)index / Mathf.Max(_selectables.Length - 2, 1);
    }
}
