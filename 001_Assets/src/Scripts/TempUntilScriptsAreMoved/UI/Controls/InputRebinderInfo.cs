using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;


/// <summary>
/// Shows the keyboard, mouse and gamepad icons for one action and rebinds the binding that belongs
/// to the current control scheme.
/// </summary>
public class InputRebinderInfo : MonoBehaviour
{
    [SerializeField] private InputActionAsset _inputAsset;
    [SerializeField] private Image _keyboardImage;
    [SerializeField] private Image _mouseImage;
    [SerializeField] private Image _gamepadImage;
    [SerializeField] private Sprite _blankImage;
    [SerializeField] private Sprite _changingSprite;

    [SerializeField] private bool _canChangeKeyboard = true;
    [SerializeField] private bool _canChangeGamepad = true;
    
    /// <summary>
    /// These must be binding ids in Guid format, since ResolveActionAndBinding parses them with new
    /// Guid.
    /// </summary>
    [SerializeField] private string _inputActionIDKeyboard = "";
    [SerializeField] private string _inputActionIDGamepad = "";
    [SerializeField, InputActionDropdown("_inputAsset")] private string _selectedAction = "";
    /// <summary>
    /// Real seconds to wait after a rebind ends before inputs are restored, so the pressed control
    /// is not also read as input.
    /// </summary>
    [SerializeField] private float _releaseBufferTime = .1f;

    private InputActionRebindingExtensions.RebindingOperation _rebindOperation = null;
    private InputDistributor _inputDistributor;
    private Coroutine _delayedReEnableCoroutine;
    private EInputType _previousInputType;

    private void Awake()
    {
        _inputDistributor = InputDistributor.Instance;
    }

    private void OnEnable()
    {
        // Refreshes at once because bindings or the scheme may have changed while disabled.
        UpdateControlDisplay(null);
        _inputDistributor.OnControlsChanged += UpdateControlDisplay;
    }

    private void OnDisable()
    {
        _inputDistributor.OnControlsChanged -= UpdateControlDisplay;
    }

    /// <summary> Gets the ID string from the character data based on the current control scheme </summary>
    /// <returns> either keyboard or gamepad ID </returns>
    private string GetInputActionID()
    {
        // Any other scheme yields empty, which PerformRebind treats as nothing to rebind.
        switch (InputDistributor.Instance.CurrentControlScheme)
        {
            case EControlScheme.Gamepad: return _inputActionIDGamepad;
            case EControlScheme.KeyboardAndMouse: return _inputActionIDKeyboard;
        }
        return string.Empty;
    }

    /// <summary> Rebind control after click a control </summary>
    public void PerformRebind()
    {
        bool canChange = false;
        switch (_inputDistributor.CurrentControlScheme)
        {
            case EControlScheme.Gamepad: canChange = _canChangeGamepad; break;
            case EControlScheme.KeyboardAndMouse: canChange = _canChangeKeyboard; break;
        }
        if (!canChange) { return; }

        if (GetInputActionID() == string.Empty) { return; }

        int bindingIndex;
        // An empty id makes the lookup use the id for the current scheme.
        if (!ResolveActionAndBinding(out bindingIndex, "")) { return; }

        SelectNewBinding(GetInputAction(), bindingIndex);
    }

    /// <summary> On control switched, resets input lockdown</summary>
    /// <param name="bindingIndex"> Binding index to perform interactive rebinding on </param>
    private void SelectNewBinding(InputAction action, int bindingIndex)
    {
        // We need the device matching the correct control layout which is used if the action has multiple layouts for the same device
        string inputDevice = "";
        switch (_inputDistributor.CurrentControlScheme)
        {
            case EControlScheme.KeyboardAndMouse:
                inputDevice = "<Keyboard>";
                _keyboardImage.sprite = _changingSprite;
                break;
            case EControlScheme.Gamepad:
                inputDevice = "<Gamepad>";
                _gamepadImage.sprite = _changingSprite;
                break;
        }

        // Disable all inputs as soon as rebinding starts to prevent interference with detecting new controls
        if (_delayedReEnableCoroutine == null)
        {
            // Save the previously selected input type, so that we re-enable the same things as was enabled before we did the rebind if no option has changed.
            _previousInputType = _inputDistributor.GetInputs();
            // Only the first rebind in a row saves the input type. If a re-enable is still
            // pending, the saved value is kept instead of being captured as None.
            _inputDistributor.SetInputs(EInputType.None);
        }
        else { StopCoroutine(_delayedReEnableCoroutine); }

        // Need to disable the action we are changing, since InputDistributor uses action maps
        action.Disable();

        // Perform rebinding
        _rebindOperation = action.PerformInteractiveRebinding(bindingIndex);

        // This makes sure the binding target the correct control schemes, since it is quite easy to get the wrong binding
        _rebindOperation.WithControlsHavingToMatchPath(inputDevice);

        // If you're rebinding on WASD, you can also rebind the mouse
        if (_inputDistributor.CurrentControlScheme == EControlScheme.KeyboardAndMouse)
            _rebindOperation.WithControlsHavingToMatchPath("<Mouse>");

        // Each candidate goes through CheckRebind, which completes or cancels the operation
        // itself.
        _rebindOperation.OnPotentialMatch(CheckRebind);
        _rebindOperation.OnComplete(CompleteRebind);
        _rebindOperation.OnCancel(CancelRebind);
        _rebindOperation.Start();
    }

    private void CheckRebind(InputActionRebindingExtensions.RebindingOperation rebindOperation)
    {
        // Check if the new binding is an eligible replacement
        InputControl newControl = rebindOperation.selectedControl;
        bool controlExists = false;
        InputAction inputAction = GetInputAction();
        // Only other actions in the same map are searched. Other maps and this action's own
        // bindings are not checked.
        foreach (var  action in inputAction.actionMap)
        {
            if (action == inputAction) continue;

            foreach (var  binding in action.bindings)
            {
                // effectivePath includes existing overrides, so a control that was already rebound
                // counts as taken.
                if (InputControlPath.Matches(binding.effectivePath, newControl))
                {
                    controlExists = true;
                    break;
                }
            }
        }

        // If the new binding matches another, cancel out; Otherwise complete the rebinding
        if (controlExists)
            rebindOperation.Cancel();
        else 
            rebindOperation.Complete(); 
    }

    private void CompleteRebind(InputActionRebindingExtensions.RebindingOperation rebindOperation)
    {
        UpdateControlDisplay(rebindOperation);
        // The display reads selectedControl before CleanUpRebind disposes the operation, so this
        // order must stay.
        CleanUpRebind();
        SaveRebinds();
    }

    private void CancelRebind(InputActionRebindingExtensions.RebindingOperation rebindOperation)
    {
        CleanUpRebind();
        UpdateControlDisplay(null);
    }

    private void CleanUpRebind()
    {
        // Cleanup runs once per operation, since the field is cleared at the end.
        if (_rebindOperation == null) { return; }

        _rebindOperation?.Dispose();
        _delayedReEnableCoroutine = StartCoroutine(DelayedReEnableInputType(_rebindOperation.action));
        _rebindOperation = null;
    }

    private IEnumerator DelayedReEnableInputType(InputAction inputAction)
    {
        yield return new WaitForSecondsRealtime(_releaseBufferTime);
        _inputDistributor.SetInputs(_previousInputType);
        // Clears the stored state so the next rebind captures a fresh value.
        _previousInputType = EInputType.None;
        _delayedReEnableCoroutine = null;
    }

    /// <summary> Get the binding right, since it can be quite tricky to get the right one </summary>
    /// <param name="bindingIndex"> Index in whichever array the wrong control resided in </param>
    /// <param name="inputActionId"> String ID of the binding </param>
    /// <returns> Whether the binding was varified </returns>
    public bool ResolveActionAndBinding(out int bindingIndex, string inputActionId = "")
    {
        InputAction action = GetInputAction();
        bindingIndex = -1;
        if (action == null) { return false; }

        // Throws for a string not in Guid format. A non-empty inputActionId overrides the scheme
        // id. Returns false with index -1 if the action or binding is missing.
        System.Guid bindingId = new(GetInputActionID());
        if (inputActionId != "") { bindingId = new(inputActionId); }
        bindingIndex = action.bindings.IndexOf(x => x.id == bindingId);
        if (bindingIndex == -1) { return false; }
        return true;
    }

    public void ResetToDefault()
    {
        InputAction action = GetInputAction();
        // Each id must resolve. A failing one returns before SaveRebinds, so an earlier removal
        // stays unsaved.
        if (!ResolveActionAndBinding(out int bindingIndex, _inputActionIDKeyboard))
            return;

        action.RemoveBindingOverride(bindingIndex);

        if (!ResolveActionAndBinding(out bindingIndex, _inputActionIDGamepad))
            return;

        action.RemoveBindingOverride(bindingIndex);

        SaveRebinds();
        UpdateControlDisplay(null);
    }

    /// <summary> Get the input action </summary>
    /// <returns> current action </returns>
    private InputAction GetInputAction()
    {
        InputActionAsset inputAsset = _inputDistributor.InputActionAsset;
        InputAction action = null;
        if (inputAsset != null)
            action = inputAsset.FindAction(_selectedAction);
        return action;
    }

    /// <summary> Saves the current rebinds </summary>
    private void SaveRebinds()
    {
        _inputDistributor.UpdateRebindSettings();
    }

    /// <summary> Passes the event input to display on pause </summary>
    /// <param name="newScheme"> The new scheme to display </param>
    private void UpdateControlDisplay(EControlScheme newScheme)
    {
        // The scheme argument is ignored, and every control change triggers a full refresh.
        UpdateControlDisplay(null);
    }

    /// <summary> Updates the control display icons </summary>
    /// <param name="rebindOperation"> The operation of the rebind to display </param>
    private void UpdateControlDisplay(InputActionRebindingExtensions.RebindingOperation rebindOperation = null)
    {
        EGamepadScheme gamepadScheme = _inputDistributor.CurrentGamepadScheme;
        // Without a known gamepad scheme, XBox icons are shown.
        if (gamepadScheme == EGamepadScheme.None)
            gamepadScheme = EGamepadScheme.XBox;

        if (rebindOperation == null)
        {
            if (_canChangeKeyboard)
            {
                // The keyboard id may be bound to a mouse control. Only one of the two icons is
                // shown, and the other is blanked.
                if (_inputDistributor.ControlIcons.GetDeviceLayoutName(GetInputAction(), _inputActionIDKeyboard) == "Mouse")
                {
                    _mouseImage.sprite = _inputDistributor.ControlIcons.GetSpriteForInput(GetInputAction(), _inputActionIDKeyboard, EControlScheme.KeyboardAndMouse, EGamepadScheme.XBox); ;
                    _keyboardImage.sprite = _blankImage;
                }
                else
                {
                    _mouseImage.sprite = _blankImage;
                    _keyboardImage.sprite = _inputDistributor.ControlIcons.GetSpriteForInput(GetInputAction(), _inputActionIDKeyboard, EControlScheme.KeyboardAndMouse, EGamepadScheme.XBox); ;
                }
            }
            if (_canChangeGamepad)
                _gamepadImage.sprite = _inputDistributor.ControlIcons.GetSpriteForInput(GetInputAction(), _inputActionIDGamepad, EControlScheme.Gamepad, gamepadScheme);
        }
        // if the operation rebind isn't mull we're completing or cancelling it
        else
        {
            // we grab the name of the device we're binding to
            switch (rebindOperation.selectedControl.device)
            {
                case Keyboard _:
                    if (_canChangeKeyboard)
                    {
                        _keyboardImage.sprite = _inputDistributor.ControlIcons.GetSpriteForInput(GetInputAction(), _inputActionIDKeyboard, EControlScheme.KeyboardAndMouse, EGamepadScheme.XBox);
                        _mouseImage.sprite = _blankImage;
                    }
                    break;
                case Mouse _:
                    if (_canChangeKeyboard)
                    {
                        _keyboardImage.sprite = _blankImage;
                        _mouseImage.sprite = _inputDistributor.ControlIcons.GetSpriteForInput(GetInputAction(), _inputActionIDKeyboard, EControlScheme.KeyboardAndMouse, EGamepadScheme.XBox);
                    }
                    break;
                case Gamepad _:
                    if (_canChangeGamepad)
                        _gamepadImage.sprite = _inputDistributor.ControlIcons.GetSpriteForInput(GetInputAction(), _inputActionIDGamepad, EControlScheme.Gamepad, gamepadScheme);
                    break;
            };
        }
    }
}
