/*
 * Routes input from one Unity Input System asset to the rest of the game through a single instance
 * that survives scene loads. Awake finds the actions and action maps by the names chosen in the
 * inspector and reads the starting control scheme. Start loads the saved binding overrides and
 * subscribes private handlers, and each handler re-raises its action as a plain delegate that
 * other objects hook into. Callers choose which action maps are live with AddInputs, RemoveInputs
 * and SetInputs, which also keep a flag set of the map types they enabled. For gamepads, the point
 * action is treated as an aim direction: Update eases it toward the last non-zero stick value, and
 * it is offset by the hero's screen position so it can stand in for a mouse position.
 */
using FMODUnity;
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Switch;
using UnityEngine.InputSystem.XInput;
using UnityEngine.InputSystem.DualShock;
using Peldedex.UserSettings;
using Peldedex.Logs;
using UnityEngine.InputSystem.Interactions;

public class InputDistributor : MonoBehaviour
{
    /// <summary>
    /// Every action and map below is looked up in this asset by name with throwIfNotFound set to
    /// false, so a name that does not match yields null. Start then subscribes to each action
    /// without a null check, so every chosen name must exist in the asset.
    /// </summary>
    [SerializeField] private InputActionAsset _inputActionAsset;

    /// <summary>
    /// Its device-lost and controls-changed callbacks drive the scheme tracking. If it is left
    /// empty, an error is logged and the scheme stays None.
    /// </summary>
    [SerializeField] private PlayerInput _input;
    [SerializeField] private ControlIcons _controlIcons;

    /// <summary>
    /// Holds the binding overrides as JSON. Start reads it, and UpdateRebindSettings writes it.
    /// </summary>
    [SerializeField] private SettingsScriptableEvent<string> _rebindSetting;

    /// <summary>
    /// Action names picked in the inspector. Awake resolves them once into the InputAction fields
    /// below.
    /// </summary>
    [SerializeField, InputActionDropdown("_inputActionAsset")] private string _playerMoveActionString = "";
    [SerializeField, InputActionDropdown("_inputActionAsset")] private string _playerDashActionString = "";
    [SerializeField, InputActionDropdown("_inputActionAsset")] private string _playerPointActionString = "";
    [SerializeField, InputActionDropdown("_inputActionAsset")] private string _playerInteractActionString = "";
    [SerializeField, InputActionDropdown("_inputActionAsset")] private string _playerAutoAimActionString = "";
    [SerializeField, InputActionDropdown("_inputActionAsset")] private string _globalTabActionString = "";
    [SerializeField, InputActionDropdown("_inputActionAsset")] private string _globalPauseActionString = "";
    [SerializeField, InputActionDropdown("_inputActionAsset")] private string _uiMoveLeftActionString = "";
    [SerializeField, InputActionDropdown("_inputActionAsset")] private string _uiMoveRightActionString = "";
    [SerializeField, InputActionDropdown("_inputActionAsset")] private string _uiMoveNumberLeftActionString = "";
    [SerializeField, InputActionDropdown("_inputActionAsset")] private string _uiMoveNumberRightActionString = "";
    [SerializeField, InputActionDropdown("_inputActionAsset")] private string _uiOpenChestActionString = "";
    [SerializeField, InputActionDropdown("_inputActionAsset")] private string _uiNavigateActionString = "";


    /// <summary>
    /// Map names resolved in Awake. EnableInput and DisableInput pair them with EInputType.Player,
    /// UI, Global and TutorialUI.
    /// </summary>
    [SerializeField, InputActionMapDropdown("_inputActionAsset")] private string _playerActionMapString = "";
    [SerializeField, InputActionMapDropdown("_inputActionAsset")] private string _uiActionMapString = "";
    [SerializeField, InputActionMapDropdown("_inputActionAsset")] private string _globalActionMapString = "";
    [SerializeField, InputActionMapDropdown("_inputActionAsset")] private string _tutorialActionMapString = "";

    private InputAction _playerMoveAction;
    private InputAction _playerDashAction;
    private InputAction _playerPointAction;
    private InputAction _playerInteractAction;
    private InputAction _playerAutoAimAction;
    private InputAction _globalTabAction;
    private InputAction _globalPauseAction;
    private InputAction _uiMoveLeftAction;
    private InputAction _uiMoveRightAction;
    private InputAction _uiMoveNumberLeftAction;
    private InputAction _uiMoveNumberRightAction;
    private InputAction _uiOpenChestAction;
    private InputAction _uiNavigateAction;

    private InputActionMap _playerActionMap;
    private InputActionMap _uiActionMap;
    private InputActionMap _globalActionMap;
    private InputActionMap _tutorialActionMap;

    /// <summary>
    /// Turning speed for gamepad aim easing, in degrees per second. The minimum applies to a tiny
    /// angle gap and the maximum to a full 180° turn, with linear blending between them.
    /// </summary>
    [SerializeField] private float _minControllerAimSpeed = 720.0f;
    [SerializeField] private float _maxControllerAimSpeed = 1440.0f;

    /// <summary>
    /// Latest non-zero gamepad point value, which is the target the eased aim turns toward. It
    /// starts pointing right, so aim has a direction before any stick input arrives.
    /// </summary>
    private Vector2 _lastValidControllerInput = Vector2.right;
    /// <summary>
    /// Eased aim vector that Update moves toward _lastValidControllerInput. Only its direction is
    /// eased; its length is copied from the target on every step.
    /// </summary>
    private Vector2 _currentControllerAim = Vector2.right;

    public delegate void ControlSchemeEvent(EControlScheme newScheme);
    public delegate void EmptyInputEvent();
    public delegate void GamepadSchemeEvent(EGamepadScheme newScheme);
    public delegate void InputFloatValueEvent(float f);
    public delegate void InputVector2ValueEvent(Vector2 vec);
    public delegate void InputIntValueEvent(int i);

    /// <summary>
    /// Set by the first instance to run Awake. Any later instance destroys itself.
    /// </summary>
    public static InputDistributor Instance { get; private set; }

    /// <summary>
    /// Marks a duplicate that destroyed itself in Awake, so its OnDestroy skips unsubscribing from
    /// actions it never looked up.
    /// </summary>
    private bool _instantlyDestroyed = false;

    public InputActionAsset InputActionAsset { get => _inputActionAsset; }

    public ControlIcons ControlIcons { get => _controlIcons; }

    /// <summary>
    /// Records what AddInputs, RemoveInputs and SetInputs were asked to enable. It is not read back
    /// from the maps themselves.
    /// </summary>
    private EInputType _currentInputTypes;

    private EControlScheme _currentControlScheme;
    public EControlScheme CurrentControlScheme => _currentControlScheme;

    private EGamepadScheme _currentGamepadScheme;
    public EGamepadScheme CurrentGamepadScheme => _currentGamepadScheme;

    public bool HideControllerButtons { get; set; } = false;

    /// <summary>
    /// True while the UI navigate action is started or performed and not yet canceled.
    /// </summary>
    public bool IsNavigating => _uiNavigateAction.inProgress;

    public bool AlternateFire { get; set; } = false;
    public bool AlternateSecondaryFire { get; set; } = false;

    /// <summary>
    /// These are public delegate fields, not events, so listeners should use +=. Assigning with =
    /// replaces every other listener.
    /// </summary>
    public ControlSchemeEvent OnControlsChanged;
    public GamepadSchemeEvent OnGamepadChanged;

    public InputVector2ValueEvent OnPlayerMovePerformed;
    public EmptyInputEvent OnPlayerMoveCanceled;
    public EmptyInputEvent OnPlayerDashPerformed;
    public EmptyInputEvent OnPlayerDashCanceled;
    public EmptyInputEvent OnPlayerFirePerformed;
    public EmptyInputEvent OnPlayerFireCanceled;
    public EmptyInputEvent OnPlayerSecondaryFirePerformed;
    public EmptyInputEvent OnPlayerSecondaryFireCanceled;
    public EmptyInputEvent OnPlayerInteractPerformed;
    public EmptyInputEvent OnPlayerInteractCanceled;
    public EmptyInputEvent OnPlayerAutoAimPerformed;
    public EmptyInputEvent OnPlayerAutoAimCanceled;
    public EmptyInputEvent OnPlayerKickPerformed;
    public EmptyInputEvent OnPlayerKickCanceled;
    public EmptyInputEvent OnPlayerDropBombPerformed;
    public EmptyInputEvent OnPlayerDropBombCanceled;
    public EmptyInputEvent OnPlayerInventoryPerformed;
    public EmptyInputEvent OnPlayerInventoryCanceled;
    public InputIntValueEvent OnPlayerSlotSelectPerformed;
    public EmptyInputEvent OnPlayerCycleQuickAccesPerformed;
    public InputVector2ValueEvent OnPlayerLookPerformed;
    public EmptyInputEvent OnPlayerLookCanceled;
    public InputVector2ValueEvent OnPlayerPointPerformed;

    public EmptyInputEvent OnPausePerformed;
    public EmptyInputEvent OnTabPerformed;

    public EmptyInputEvent OnGamepadDeviceLost;

    public EmptyInputEvent OnMoveLeftPerformed;
    public EmptyInputEvent OnMoveRightPerformed;
    public EmptyInputEvent OnMoveNumberLeftPerformed;
    public EmptyInputEvent OnMoveNumberRightPerformed;
    public EmptyInputEvent OnMoveNumberLeftCanceled;
    public EmptyInputEvent OnMoveNumberRightCanceled;

    public EmptyInputEvent OnChestMashPerformed;

    public EmptyInputEvent OnRebindPerformed;

    public EmptyInputEvent OnPlayerFirePerformedAlternative;
    public EmptyInputEvent OnPlayerFireCanceledAlternative;
    public EmptyInputEvent OnPlayerSecondaryFirePerformedAlternative;
    public EmptyInputEvent OnPlayerSecondaryFireCanceledAlternative;

    /// <summary>
    /// These must match the control scheme names in the input asset exactly, because
    /// ConvertControlStringToEnum compares raw strings. MOUSE_SCHEME has no case there and would
    /// map to None.
    /// </summary>
    public const string GAMEPAD_SCHEME = "Gamepad";
    public const string KEYBOARD_SCHEME = "Keyboard&Mouse";
    public const string MOUSE_SCHEME = "Mouse";

    // Pass in false if using the pointer position of the ui (mouse pointer doesnt need to be converted btw)
    public Vector2 GetPointerPosition(bool withPlayer = true)
    {
        // For a mouse, this raw screen position is the result.
        Vector2 pos = _playerPointAction.ReadValue<Vector2>();
        // The gamepad path runs only when the point action's last active control is on a gamepad
        // and a hero exists. The stick gives a direction, so the eased aim is used and, if
        // withPlayer is set, shifted to the hero's screen position. Example: aim (100, 0) with the
        // hero at screen (640, 360) gives (740, 360).
        if (_playerPointAction.activeControl != null && _playerPointAction.activeControl.device is Gamepad && Hero.Instance != null)
        {
            pos = _currentControllerAim;
            // If the eased vector is zero, the target direction is used instead.
            if (pos == Vector2.zero)
            {
                pos = _lastValidControllerInput;
            }

            if(withPlayer)
                pos += (Vector2)MainCamera.Instance.Camera.WorldToScreenPoint(Hero.Instance.transform.position);
        }
        return pos;
    }

    private void Update()
    {
        // Easing runs only with a gamepad in game or tutorial scenes. Elsewhere
        // _currentControllerAim keeps its last value.
        if (_currentControlScheme == EControlScheme.Gamepad)
        {
            if (SceneLoader.SceneType == ESceneType.Gamescene || SceneLoader.SceneType == ESceneType.Tutorial)
            {
                EaseControllerAim();
            }
        }
    }

    private void EaseControllerAim()
    {
        // Once the target is reached, nothing is recomputed until PlayerPointPerformed stores a
        // new target.
        if (_currentControllerAim == _lastValidControllerInput) return;

        // Both vectors are turned into angles in degrees so the turn can be limited per frame.
        float currentAngle = Mathf.Atan2(_currentControllerAim.y, _currentControllerAim.x) * Mathf.Rad2Deg;
        float targetAngle = Mathf.Atan2(_lastValidControllerInput.y, _lastValidControllerInput.x) * Mathf.Rad2Deg;

        // DeltaAngle gives the signed shortest turn in the range -180..180. Going from 170° to
        // -170° is therefore a 20° turn, not 340°.
        float angleDifference = Mathf.DeltaAngle(currentAngle, targetAngle);

        // Larger gaps turn faster. With the defaults of 720 and 1440, a 90° gap gives 1080°/s,
        // which is 18° per frame at 60 fps.
        float speed = Mathf.Lerp(_minControllerAimSpeed, _maxControllerAimSpeed, Mathf.Abs(angleDifference) / 180.0f);

        // MoveTowardsAngle stops exactly at the target, so the aim never overshoots.
        float steppedAngle = Mathf.MoveTowardsAngle(currentAngle, targetAngle, speed * Time.deltaTime);

        _currentControllerAim = new Vector2(Mathf.Cos(steppedAngle * Mathf.Deg2Rad), Mathf.Sin(steppedAngle * Mathf.Deg2Rad));

        // The length jumps straight to the target's stick deflection. For example, a target of (0,
        // 0.5) gives a length of 0.5 at the stepped angle.
        _currentControllerAim *= _lastValidControllerInput.magnitude;
    }

    private void Awake()
    {
        // Boilerplate
        if (Instance == null)
        {
            Instance = this;
            // Only the surviving instance persists across scene loads, so all listeners share one
            // distributor.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // The flag is set before Destroy because Unity still calls OnDestroy on this object.
            _instantlyDestroyed = true;
            Destroy(gameObject);
            return;
        }

        // Getting the broadcasting objects
        if (_input != null)
        {
            // These two callbacks keep _currentControlScheme and _currentGamepadScheme current
            // after startup.
            _input.onDeviceLost += DeviceLost;
            _input.onControlsChanged += ControlsChanged;
        }
        else
        {
            Log.PostError("No PlayerInput provided");
        }

        // Getting the necessary actions and action maps
        _playerPointAction = _inputActionAsset.FindAction(_playerPointActionString, false);

        _playerMoveAction = _inputActionAsset.FindAction(_playerMoveActionString, false);

        _playerDashAction = _inputActionAsset.FindAction(_playerDashActionString, false);

        _playerInteractAction = _inputActionAsset.FindAction(_playerInteractActionString, false);

        _playerAutoAimAction = _inputActionAsset.FindAction(_playerAutoAimActionString, false);

        _globalTabAction = _inputActionAsset.FindAction(_globalTabActionString, false);

        _globalPauseAction = _inputActionAsset.FindAction(_globalPauseActionString, false);

        _uiMoveLeftAction = _inputActionAsset.FindAction(_uiMoveLeftActionString, false);

        _uiMoveRightAction = _inputActionAsset.FindAction(_uiMoveRightActionString, false);

        _uiMoveNumberLeftAction = _inputActionAsset.FindAction(_uiMoveNumberLeftActionString, false);

        _uiMoveNumberRightAction = _inputActionAsset.FindAction(_uiMoveNumberRightActionString, false);

        _uiOpenChestAction = _inputActionAsset.FindAction(_uiOpenChestActionString, false);

        _uiNavigateAction = _inputActionAsset.FindAction(_uiNavigateActionString, false);

        // The maps are resolved like the actions; a missing name leaves null, and EnableInput or
        // DisableInput would then fail for that type.
        _playerActionMap = _inputActionAsset.FindActionMap(_playerActionMapString, false);

        _uiActionMap = _inputActionAsset.FindActionMap(_uiActionMapString, false);

        _globalActionMap = _inputActionAsset.FindActionMap(_globalActionMapString, false);

        _tutorialActionMap = _inputActionAsset.FindActionMap(_tutorialActionMapString, false);

        // The starting scheme comes from PlayerInput. Without _input it stays None, because
        // ControlsChanged is never subscribed.
        _currentControlScheme = _input ? ConvertControlStringToEnum(_input.currentControlScheme) : EControlScheme.None;
        // The gamepad family is filled in at once rather than waiting for the first
        // controls-changed callback.
        if (_currentControlScheme == EControlScheme.Gamepad) SetGamepadScheme(_input);
    }

    /// <summary>
    /// Exact string match against the constants. Any other name, such as "Mouse", logs a warning
    /// and returns None.
    /// </summary>
    private EControlScheme ConvertControlStringToEnum(string controlScheme)
    {
        switch (controlScheme)
        {
            case GAMEPAD_SCHEME:
                return EControlScheme.Gamepad;
            case KEYBOARD_SCHEME:
                return EControlScheme.KeyboardAndMouse;
            default:
                Log.PostWarning("The control scheme " + controlScheme + " is not accounted for in this switch case!");
                return EControlScheme.None;
        }
    }

    /// <summary>
    /// Enables the one map that matches a single type. None and any value not listed, including
    /// combinations of flags, do nothing.
    /// </summary>
    private void EnableInput(EInputType typeToEnable)
    {
        switch (typeToEnable)
        {
            case EInputType.None:
                return;
            case EInputType.Player:
                _playerActionMap.Enable();
                return;
            case EInputType.UI:
                _uiActionMap.Enable();
                return;
            case EInputType.Global:
                _globalActionMap.Enable();
                return;
            case EInputType.TutorialUI:
                _tutorialActionMap.Enable();
                return;
            default:
                return;
        }
    }


    /// <summary>
    /// Mirror of EnableInput that disables the matching map instead.
    /// </summary>
    private void DisableInput(EInputType typeToDisable)
    {
        switch (typeToDisable)
        {
            case EInputType.None:
                return;
            case EInputType.Player:
                _playerActionMap.Disable();
                return;
            case EInputType.UI:
                _uiActionMap.Disable();
                return; 
            case EInputType.Global:
                _globalActionMap.Disable();
                return;
            case EInputType.TutorialUI:
                _tutorialActionMap.Disable();;
                return;
            default:
                return;
        }
    }


    /// <summary>
    /// Walks every defined EInputType value and enables each one whose flag is in inputTypes, then
    /// adds it to the record. Maps not named are left as they are.
    /// </summary>
    public void AddInputs(EInputType inputTypes)
    {
        foreach (EInputType typeToEnable in Enum.GetValues(typeof(EInputType)))
        {
            if (inputTypes.HasFlag(typeToEnable))
            {
                EnableInput(typeToEnable);

                _currentInputTypes |= typeToEnable;
            }
        }
    }

    /// <summary>
    /// Inverse of AddInputs: it disables each named map and clears its bit, leaving all other maps
    /// untouched.
    /// </summary>
    public void RemoveInputs(EInputType inputTypes)
    {
        foreach (EInputType typeToDisable in Enum.GetValues(typeof(EInputType)))
        {
            if (inputTypes.HasFlag(typeToDisable))
            {
                DisableInput(typeToDisable);

                _currentInputTypes &= ~typeToDisable;
            }
        }
    }

    /// <summary>
    /// Unlike AddInputs, every defined value is either enabled or disabled, so any map not in
    /// inputTypes is switched off. Example: SetInputs(Player | Global) enables those two and
    /// disables UI and TutorialUI; the record is then replaced whole.
    /// </summary>
    public void SetInputs(EInputType inputTypes)
    {
        foreach (EInputType typeToEnable in Enum.GetValues(typeof(EInputType)))
        {
            if (inputTypes.HasFlag(typeToEnable))
            {
                EnableInput(typeToEnable);
            }
            else
            {
                DisableInput(typeToEnable);
            }
        }

        _currentInputTypes = inputTypes;
    }

    /// <summary>
    /// Returns the recorded set, not a live query of the maps.
    /// </summary>
    public EInputType GetInputs()
    {
        return _currentInputTypes;
    }

    /// <summary>
    /// Serializes all current overrides on the asset into the setting, so Start's ApplyRebind
    /// restores them next time. OnRebindPerformed fires afterwards, so listeners can refresh their
    /// displayed bindings.
    /// </summary>
    public void UpdateRebindSettings()
    {
        string rebinds = _inputActionAsset.SaveBindingOverridesAsJson();
        _rebindSetting.CurrentValue = rebinds;

        OnRebindPerformed?.Invoke();
    }

    /// <summary>
    /// Looks the action up by name on each call. It returns null if there is no asset or the name
    /// is not found.
    /// </summary>
    public InputAction GetInputAction(string selectedAction)
    {
        if (_inputActionAsset != null)
            return _inputActionAsset.FindAction(selectedAction, false);
        else
            return null;
    }

    private void Start()
    {
        // Overrides are loaded before the handlers are attached, so bindings already match the
        // saved rebinds.
        ApplyRebind(_rebindSetting.CurrentValue);

        // Each handler below only re-raises a delegate: performed carries the press or value, and
        // canceled marks the release.
        _playerPointAction.performed += PlayerPointPerformed;
        _playerPointAction.canceled += PlayerPointCanceled;

        _playerMoveAction.performed += PlayerMovePerformed;
        _playerMoveAction.canceled += PlayerMoveCanceled;

        _playerDashAction.performed += PlayerDashPerformed;
        _playerDashAction.canceled += PlayerDashCanceled;

        _playerInteractAction.performed += PlayerInteractPerformed;
        _playerInteractAction.canceled += PlayerInteractCanceled;

        _playerAutoAimAction.performed += PlayerAutoAimPerformed;
        _playerAutoAimAction.canceled += PlayerAutoAimCanceled;

        _globalTabAction.performed += GlobalTabPerformed;

        _globalPauseAction.performed += GlobalPausePerformed;

        _uiMoveLeftAction.performed += MoveLeftPerformed;

        _uiMoveRightAction.performed += MoveRightPerformed;

        // The number-move actions report both performed and canceled, so listeners can tell when
        // the press ends.
        _uiMoveNumberLeftAction.performed += MoveNumberLeftPerformed;

        _uiMoveNumberRightAction.performed += MoveNumberRightPerformed;

        _uiMoveNumberLeftAction.canceled += MoveNumberLeftCanceled;

        _uiMoveNumberRightAction.canceled += MoveNumberRightCanceled;

        _uiOpenChestAction.performed += ChestMashPerformed;
    }

    private void OnDestroy()
    {
        // A duplicate never looked up its actions, so unsubscribing here would dereference null
        // fields.
        if (_instantlyDestroyed) return;

        // Unsubscribing to action maps
        _playerPointAction.performed -= PlayerPointPerformed;
        _playerPointAction.canceled -= PlayerPointCanceled;

        _playerMoveAction.performed -= PlayerMovePerformed;
        _playerMoveAction.canceled -= PlayerMoveCanceled;

        _playerDashAction.performed -= PlayerDashPerformed;
        _playerDashAction.canceled -= PlayerDashCanceled;

        _playerInteractAction.performed -= PlayerInteractPerformed;
        _playerInteractAction.canceled -= PlayerInteractCanceled;

        _playerAutoAimAction.performed -= PlayerAutoAimPerformed;
        _playerAutoAimAction.canceled -= PlayerAutoAimCanceled;

        _globalTabAction.performed -= GlobalTabPerformed;

        _globalPauseAction.performed -= GlobalPausePerformed;

        _uiMoveLeftAction.performed -= MoveLeftPerformed;

        _uiMoveRightAction.performed -= MoveRightPerformed;

        _uiOpenChestAction.performed -= ChestMashPerformed;

        // Guarded the same way as the subscription in Awake.
        if (_input != null)
        {
            _input.onDeviceLost -= DeviceLost;
            _input.onControlsChanged -= ControlsChanged;
        }
    }

    private void DeviceLost(PlayerInput input)
    {
        // Device loss is reported only while the gamepad scheme is active.
        if (_currentControlScheme == EControlScheme.Gamepad)
        {
            OnGamepadDeviceLost?.Invoke();
        }
    }

    private void ControlsChanged(PlayerInput input)
    {
        // Listeners are notified only when the enum value changes. Two unmapped schemes both give
        // None and raise nothing. Moving from one gamepad to another keeps the scheme Gamepad, so
        // the family is not re-read on this path.
        EControlScheme newScheme = ConvertControlStringToEnum(input.currentControlScheme);

        if (newScheme != _currentControlScheme)
        {
            _currentControlScheme = newScheme;

            if (_currentControlScheme == EControlScheme.Gamepad)
            {
                SetGamepadScheme(input);
            }
            else
            {
                // The family is cleared without raising OnGamepadChanged; listeners learn of the
                // change through OnControlsChanged below.
                _currentGamepadScheme = EGamepadScheme.None;
            }

            OnControlsChanged?.Invoke(newScheme);
        }
    }

    private void SetGamepadScheme(PlayerInput input)
    {
        // The old value is kept so OnGamepadChanged fires only on a real change.
        EGamepadScheme oldScheme = _currentGamepadScheme;

        if (input.devices.Count != 0)
        {
            // Only the first paired device is checked. A gamepad that is none of these three types
            // leaves the previous family unchanged.
            if (input.devices[0] is DualShockGamepad)
            {
                _currentGamepadScheme = EGamepadScheme.Playstation;
            }
            else if (input.devices[0] is XInputController)
            {
                _currentGamepadScheme = EGamepadScheme.XBox;
            }
            else if (input.devices[0] is SwitchProControllerHID)
            {
                _currentGamepadScheme = EGamepadScheme.Switch;
            }

            // When Steam reports a Steam Deck, that result overrides whatever the device type
            // check found.
            if (SteamManager.Initialized && Steamworks.SteamUtils.IsSteamRunningOnSteamDeck())
            {
                _currentGamepadScheme = EGamepadScheme.SteamDeck;
            }
        }
        else
        {
            // With no paired devices, the family is cleared.
            _currentGamepadScheme = EGamepadScheme.None;
        }

        if (_currentGamepadScheme != oldScheme)
        {
            OnGamepadChanged?.Invoke(_currentGamepadScheme);
        }
    }

    #region PublicInvocation

    private void PlayerPointPerformed(InputAction.CallbackContext context)
    {
        // Same rule as GetPointerPosition, but for the callback value. A non-zero gamepad value
        // becomes the new aim target, and zero (stick released) reuses the last target so the look
        // direction holds. The value sent is the raw target, not the eased aim, and it is always
        // offset by the hero's screen position.
        Vector2 value = context.ReadValue<Vector2>();

        if (_playerPointAction.activeControl != null && _playerPointAction.activeControl.device is Gamepad && Hero.Instance != null)
        {
            if (value == Vector2.zero)
                value = _lastValidControllerInput;
            else
                _lastValidControllerInput = value;

            value += (Vector2)MainCamera.Instance.Camera.WorldToScreenPoint(Hero.Instance.transform.position);
        }

        // Point input is raised as OnPlayerLookPerformed, not OnPlayerPointPerformed.
        OnPlayerLookPerformed?.Invoke(value);
    }

    private void PlayerPointCanceled(InputAction.CallbackContext a)
    {
        OnPlayerLookCanceled?.Invoke();
    }

    private void PlayerDashPerformed(InputAction.CallbackContext a)
    {
        OnPlayerDashPerformed?.Invoke();
    }

    private void PlayerDashCanceled(InputAction.CallbackContext a)
    {
        OnPlayerDashCanceled?.Invoke();
    }

    private void PlayerInteractPerformed(InputAction.CallbackContext a)
    {
        OnPlayerInteractPerformed?.Invoke();
    }

    private void PlayerInteractCanceled(InputAction.CallbackContext a)
    {
        OnPlayerInteractCanceled?.Invoke();
    }

    private void PlayerAutoAimPerformed(InputAction.CallbackContext a)
    {
        OnPlayerAutoAimPerformed?.Invoke();
    }

    private void PlayerAutoAimCanceled(InputAction.CallbackContext a)
    {
        OnPlayerAutoAimCanceled?.Invoke();
    }

    private void PlayerMoveCanceled(InputAction.CallbackContext a)
    {
        OnPlayerMoveCanceled?.Invoke();
    }

    private void PlayerMovePerformed(InputAction.CallbackContext context)
    {
        // Move is the only player handler that forwards a value, the stick or key vector read from
        // the context.
        OnPlayerMovePerformed?.Invoke(context.ReadValue<Vector2>());
    }

    private void GlobalTabPerformed(InputAction.CallbackContext a)
    {
        OnTabPerformed?.Invoke();
    }

    private void GlobalPausePerformed(InputAction.CallbackContext a)
    {
        OnPausePerformed?.Invoke();
    }

    private void MoveLeftPerformed(InputAction.CallbackContext a)
    {
        OnMoveLeftPerformed?.Invoke();
    }

    private void MoveRightPerformed(InputAction.CallbackContext a)
    {
        OnMoveRightPerformed?.Invoke();
    }

    private void ChestMashPerformed(InputAction.CallbackContext a)
    {
        OnChestMashPerformed?.Invoke();
    }

    private void ApplyRebind(string overrideRebinds)
    {
        // Applies the JSON stored by UpdateRebindSettings to the whole asset, so every action
        // picks up the saved bindings.
        _inputActionAsset.LoadBindingOverridesFromJson(overrideRebinds);
    }

    private void MoveNumberLeftPerformed(InputAction.CallbackContext obj)
    {
        // The number-move handlers forward the press with no value; the direction is given by
        // which delegate fires.
        OnMoveNumberLeftPerformed?.Invoke();
    }

    private void MoveNumberRightPerformed(InputAction.CallbackContext obj)
    {
        OnMoveNumberRightPerformed?.Invoke();
    }

    private void MoveNumberLeftCanceled(InputAction.CallbackContext obj)
    {
        OnMoveNumberLeftCanceled?.Invoke();
    }

    private void MoveNumberRightCanceled(InputAction.CallbackContext obj)
    {
        OnMoveNumberRightCanceled?.Invoke();
    }
    #endregion
}
