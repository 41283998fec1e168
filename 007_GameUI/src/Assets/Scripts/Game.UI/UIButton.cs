/*
 * Forwards the clicks of a Unity Button to its own OnPressed event, subscribing in Awake and
 * unsubscribing in OnDestroy.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Peldedex.UI
{
    /// <summary>
    ///     Relays the presses of the linked unity button
    /// </summary>
    public class UIButton : MonoBehaviour
    {
        public UnityEvent OnPressed = new UnityEvent();

        [SerializeField] private Button _button;

        public Button Button
        {
            get
            {
                // Looked up on this object when not assigned, so Awake works either way.
                if (_button == null)
                {
                    _button = GetComponent<Button>();
                }

                return _button;
            }
        }

        public bool Interactable
        {
            set => Button.interactable = value;
        }

        protected virtual void Awake()
        {
            Button.onClick.AddListener(ButtonPressed);
        }

        protected virtual void OnDestroy()
        {
            Button.onClick.RemoveListener(ButtonPressed);
        }

        /// <summary>
        /// Subclasses override this to change what a press does; the base only raises OnPressed.
        /// </summary>
        protected virtual void ButtonPressed()
        {
            OnPressed?.Invoke();
        }
    }
}
