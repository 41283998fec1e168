using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Peldedex.UI
{
    /// <summary>
    ///     Raises events when the event system selects or deselects this element
    /// </summary>
    public class UIElement : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        public UnityEvent OnSelected = new UnityEvent();
        public UnityEvent OnDeselected = new UnityEvent();

        public void OnSelect(BaseEventData eventData)
        {
            OnSelected?.Invoke();
        }

        public void OnDeselect(BaseEventData eventData)
        {
            OnDeselected?.Invoke();
        }
    }
}
