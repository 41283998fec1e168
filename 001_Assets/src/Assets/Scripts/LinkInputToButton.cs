/*
 * Lets a named input action click the UIButton on the same GameObject. While enabled, it
 * subscribes to the action that InputDistributor returns for _selectedAction. Each performed
 * callback starts a coroutine that waits for the end of the frame and then sends a synthetic
 * pointer click to the button. With _shouldOnlyClickOnce set, the button is then made
 * non-interactable.
 */
using System.Collections;
using Peldedex.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(UIButton))]
public class LinkInputToButton : MonoBehaviour
{
    [SerializeField]
    [InputActionDropdown("_inputAsset")]
    private string _selectedAction = "";

    [SerializeField]
    private bool _shouldOnlyClickOnce;

    [SerializeField]
    private InputActionAsset _inputAsset;

    private InputAction _linkedActionInternal;

    private UIButton _linkedButton;

    private void Awake()
    {
        _linkedButton = GetComponent<UIButton>();
    }

    private void OnEnable()
    {
        // An empty action name leaves the component inert, and the action is looked up again on
        // every enable.
        if (!string.IsNullOrEmpty(_selectedAction))
        {
            _linkedActionInternal = InputDistributor.Instance.GetInputAction(_selectedAction);
            if (_linkedActionInternal != null)
            {
                _linkedActionInternal.performed += Click;
            }
        }
    }

    private void OnDisable()
    {
        if (_linkedActionInternal != null)
        {
            _linkedActionInternal.performed -= Click;
        }
    }

    private void OnDestroy()
    {
        if (_linkedActionInternal != null)
        {
            _linkedActionInternal.performed -= Click;
        }
    }

    private void Click(InputAction.CallbackContext obj)
    {
        StartCoroutine(DelayedClick());
    }

    private IEnumerator DelayedClick()
    {
        yield return new WaitForEndOfFrame();
        _linkedButton.Button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
        if (_shouldOnlyClickOnce)
        {
            _linkedButton.Interactable = false;
        }
    }
}
