/*
 * Base behaviour for hub objects driven by two trigger colliders. The description collider fades a
 * text label in and out; the interaction collider shows an input icon and subscribes Interact to
 * the player's interact input. Interact forwards to a UnityEvent configured in the Inspector.
 * Subclasses override the range handlers to add conditions before calling the base version, and
 * subscriptions made in Awake are removed in OnDestroy.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;

public class InteractableRange : MonoBehaviour
{
    [SerializeField] protected FadeInAndOutUIText _textOnOwnedCanvas;
    [SerializeField] private FadeInAndOutImage _inputIcon;
    [SerializeField] private UnityEvent _interact;

    [Header("Colliders")]
    [SerializeField] private EventCollider _interactionCollider;
    [SerializeField] private EventCollider _descriptionCollider;

    protected virtual void Awake()
    {
        if (_interactionCollider != null)
        {
            // Either collider may be left unassigned; that range then does nothing.
            _interactionCollider.OnTriggerEnter += OnInteractionRangeEntered;
            _interactionCollider.OnTriggerExit += OnInteractionRangeExited;
        }

        if (_descriptionCollider != null)
        {
            _descriptionCollider.OnTriggerEnter += OnDisplayRangeEntered;
            _descriptionCollider.OnTriggerExit += OnDisplayRangeExited;
        }
    }

    protected virtual void Start()
    {
        if (_inputIcon != null)
        {
            // Icon and label start hidden until a range is entered.
            _inputIcon.Hide();
        }
        if (_textOnOwnedCanvas != null)
        {
            _textOnOwnedCanvas.Hide();
        }
    }

    protected virtual void OnDestroy()
    {
        if (InputDistributor.Instance != null)
        {
            // Also drops the input subscription in case the object is destroyed while the player
            // is still in range.
            InputDistributor.Instance.OnPlayerInteractPerformed -= Interact;
        }

        if (_interactionCollider != null)
        {
            _interactionCollider.OnTriggerEnter -= OnInteractionRangeEntered;
            _interactionCollider.OnTriggerExit -= OnInteractionRangeExited;
        }

        if (_descriptionCollider != null)
        {
            _descriptionCollider.OnTriggerEnter -= OnDisplayRangeEntered;
            _descriptionCollider.OnTriggerExit -= OnDisplayRangeExited;
        }
    }

    protected virtual void OnInteractionRangeEntered(Collider2D _)
    {
        if (InputDistributor.Instance != null)
        {
            // Removing first keeps a single subscription if enter fires twice without an exit.
            InputDistributor.Instance.OnPlayerInteractPerformed -= Interact;
            InputDistributor.Instance.OnPlayerInteractPerformed += Interact;
        }

        if (_inputIcon != null)
        {
            _inputIcon.SetActive(true);
            _inputIcon.FadeIn();
        }
    }

    protected virtual void OnInteractionRangeExited(Collider2D _)
    {
        if (InputDistributor.Instance != null)
        {
            InputDistributor.Instance.OnPlayerInteractPerformed -= Interact;
        }

        if (_inputIcon != null)
        {
            _inputIcon.FadeOutAndHide();
        }
    }

    protected virtual void Interact()
    {
        // Input is ignored while paused or when no PaceController exists.
        if (PaceController.Instance == null || PaceController.Instance.IsPaused)
        {
            return;
        }

        _interact?.Invoke();
    }

    protected virtual void OnDisplayRangeEntered(Collider2D _)
    {
        if (_textOnOwnedCanvas != null)
        {
            _textOnOwnedCanvas.SetActive(true);
            _textOnOwnedCanvas.ResetText();
            _textOnOwnedCanvas.FadeIn();
        }
    }

    protected virtual void OnDisplayRangeExited(Collider2D _)
    {
        if (_textOnOwnedCanvas != null)
        {
            // The label is faded out and destroyed rather than only hidden.
            _textOnOwnedCanvas.FadeOutAndDestroy();
        }
    }
}
