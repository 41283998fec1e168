/*
 * Turns pointer press and release on this UI element into two UnityEvents set in the Inspector,
 * one fired on press and one on release.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
///     Just holds events
/// </summary>
public class HoldButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField]
    private UnityEvent _onStartHold;
    [SerializeField]
    private UnityEvent _onStopHold;

    public void OnPointerDown(PointerEventData eventData)
    {
        _onStartHold?.Invoke();
    }

    public void OnPointerUp(PointerEventData pointerEventData)
    {
        _onStopHold?.Invoke();
    }
}
