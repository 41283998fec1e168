/*
 * Turns Input System bindings into control icons from per-device TextMesh Pro sprite assets. A
 * binding ID is resolved to its index on the action, and the control path from
 * GetBindingDisplayString is used as the sprite name. The sprite asset is chosen by control scheme
 * and, for gamepads, by gamepad scheme, either from arguments or from InputDistributor's current
 * state. Lookups that miss fall back to a sprite named "fallback" in the same asset, with a logged
 * warning. Unhandled schemes yield null.
 */
using QFSW.QC;
using Peldedex;
using Peldedex.Logs;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

[CreateAssetMenu(menuName = "Scriptable Objects/Input/ControllerIcons")]
public class ControlIcons : ScriptableObject
{
    [SerializeField] private TMP_SpriteAsset _xboxAsset;
    [SerializeField] private TMP_SpriteAsset _playstationAsset;
    [SerializeField] private TMP_SpriteAsset _switchAsset;
    [SerializeField] private TMP_SpriteAsset _steamDeckAsset;
    [SerializeField] private TMP_SpriteAsset _keyboardAsset;

    /// <summary>
    /// Every sprite asset should contain a sprite with this name so that unmatched controls still
    /// show an icon.
    /// </summary>
    private const string FALLBACK_SPRITE_NAME = "fallback";

    /// <summary>
    /// Maps a control path string to an EGamepadInput. Sticks and the dpad map both as a whole and
    /// per direction ("dpad" versus "dpad/up"), and any other string gives None.
    /// </summary>
    private EGamepadInput Deny(string controlPath)
    {
        switch (controlPath)
        {
            case "buttonSouth": return EGamepadInput.ButtonSouth;
            case "buttonNorth": return EGamepadInput.ButtonNorth;
            case "buttonEast": return EGamepadInput.ButtonEast;
            case "buttonWest": return EGamepadInput.ButtonWest;
            case "start": return EGamepadInput.StartButton;
            case "select": return EGamepadInput.SelectButton;
            case "leftTrigger": return EGamepadInput.LeftTrigger;
            case "rightTrigger": return EGamepadInput.RightTrigger;
            case "leftShoulder": return EGamepadInput.LeftShoulder;
            case "rightShoulder": return EGamepadInput.RightShoulder;
            case "dpad": return EGamepadInput.Dpad;
            case "dpad/up": return EGamepadInput.DpadUp;
            case "dpad/down": return EGamepadInput.DpadDown;
            case "dpad/left": return EGamepadInput.DpadLeft;
            case "dpad/right": return EGamepadInput.DpadRight;
            case "leftStick": return EGamepadInput.LeftStick;
            case "leftStick/up": return EGamepadInput.LeftStickUp;
            case "leftStick/down": return EGamepadInput.LeftStickDown;
            case "leftStick/left": return EGamepadInput.LeftStickLeft;
            case "leftStick/right": return EGamepadInput.LeftStickRight;
            case "rightStick": return EGamepadInput.RightStick;
            case "rightStick/up": return EGamepadInput.RightStickUp;
            case "rightStick/down": return EGamepadInput.RightStickDown;
            case "rightStick/left": return EGamepadInput.RightStickLeft;
            case "rightStick/right": return EGamepadInput.RightStickRight;
            case "leftStickPress": return EGamepadInput.LeftStickPress;
            case "rightStickPress": return EGamepadInput.RightStickPress;
        }
        return EGamepadInput.None;
    }

    /// <summary>
    /// The gamepad scheme defaults to XBox when only the control scheme is given. A gamepad scheme
    /// outside the four listed breaks out to the final null.
    /// </summary>
    public Sprite GetSpriteForInput(InputAction action, string bindingId, EControlScheme controlScheme, EGamepadScheme gamepadScheme = EGamepadScheme.XBox)
    {
        string controlName = GetControlPath(action, bindingId);

        switch (controlScheme)
        {
            case EControlScheme.Gamepad:
                switch (gamepadScheme)
                {
                    case EGamepadScheme.XBox: return GetSpriteFromAsset(_xboxAsset, controlName);
                    case EGamepadScheme.Playstation: return GetSpriteFromAsset(_playstationAsset, controlName);
                    case EGamepadScheme.Switch: return GetSpriteFromAsset(_switchAsset, controlName);
                    case EGamepadScheme.SteamDeck: return GetSpriteFromAsset(_steamDeckAsset, controlName);
                }
                break;
            case EControlScheme.KeyboardAndMouse:
                return GetSpriteFromAsset(_keyboardAsset, controlName);
        }

        return null;
    }

    /// <summary>
    /// Unlike GetSpriteForInput, this reads the scheme from InputDistributor and needs a separate
    /// binding ID per scheme, because each scheme resolves its own binding.
    /// </summary>
    public Sprite GetSpriteForActiveInput(InputAction action, string bindingKeyboardId, string bindingGamepadId)
    {
        string controlName;

        switch (InputDistributor.Instance.CurrentControlScheme)
        {
            case EControlScheme.Gamepad:
                controlName = GetControlPath(action, bindingGamepadId);

                switch (InputDistributor.Instance.CurrentGamepadScheme)
                {
                    case EGamepadScheme.XBox: return GetSpriteFromAsset(_xboxAsset, controlName);
                    case EGamepadScheme.Playstation: return GetSpriteFromAsset(_playstationAsset, controlName);
                    case EGamepadScheme.Switch: return GetSpriteFromAsset(_switchAsset, controlName);
                    case EGamepadScheme.SteamDeck: return GetSpriteFromAsset(_steamDeckAsset, controlName);
                }
                break;
            case EControlScheme.KeyboardAndMouse:
                controlName = GetControlPath(action, bindingKeyboardId);

                return GetSpriteFromAsset(_keyboardAsset, controlName);
        }

        return null;
    }

    /// <summary>
    /// Returns the asset GetSpriteForActiveInput would search, for example to assign to a TextMesh
    /// Pro text. It returns null for unhandled schemes.
    /// </summary>
    public TMP_SpriteAsset GetCurrentSpriteAsset()
    {
        switch (InputDistributor.Instance.CurrentControlScheme)
        {
            case EControlScheme.Gamepad:
                switch (InputDistributor.Instance.CurrentGamepadScheme)
                {
                    case EGamepadScheme.XBox: return _xboxAsset;
                    case EGamepadScheme.Playstation: return _playstationAsset;
                    case EGamepadScheme.Switch: return _switchAsset;
                    case EGamepadScheme.SteamDeck: return _steamDeckAsset;
                }
                break;
            case EControlScheme.KeyboardAndMouse:
                return _keyboardAsset;
        }

        return null;
    }

    /// <summary>
    /// The binding is found by comparing each binding's id as a string with bindingId. Only the
    /// control path output of GetBindingDisplayString is returned.
    /// </summary>
    public string GetControlPath(InputAction action, string bindingId)
    {
        int bindingIndex = action.bindings.IndexOf(x => x.id.ToString() == bindingId);
        string displayString = action.GetBindingDisplayString(bindingIndex, out string deviceLayoutName, out string controlPath);
        return controlPath;
    }

    /// <summary>
    /// This uses the same lookup as GetControlPath but returns the device layout output.
    /// </summary>
    public string GetDeviceLayoutName(InputAction action, string bindingId)
    {
        int bindingIndex = action.bindings.IndexOf(x => x.id.ToString() == bindingId);
        string displayString = action.GetBindingDisplayString(bindingIndex, out string deviceLayoutName, out string controlPath);
        return deviceLayoutName;
    }

    /// <summary>
    /// The binding ID is picked from the current control scheme. For other schemes bindingId keeps
    /// its initial value.
    /// </summary>
    public string GetActiveControlSchemeControlPath(InputAction action, string bindingIdKeyboard, string bindingIdGameboard)
    {
        string bindingId = "";

        switch (InputDistributor.Instance.CurrentControlScheme)
        {
            case EControlScheme.Gamepad:
                bindingId = bindingIdGameboard;
                break;
            case EControlScheme.KeyboardAndMouse:
                bindingId = bindingIdKeyboard;
                break;
        }

        int bindingIndex = action.bindings.IndexOf(x => x.id.ToString() == bindingId);

        string displayString = action.GetBindingDisplayString(bindingIndex, out string deviceLayoutName, out string controlPath);

        // With no device layout but a display string, the display string is returned instead of
        // the control path.
        if (string.IsNullOrEmpty(deviceLayoutName) && !string.IsNullOrEmpty(displayString))
        {
            return displayString;
        }

        return controlPath;
    }

    /// <summary>
    /// Indices come from GetSpriteIndexFromName, where -1 means no match. A found index is read
    /// from spriteGlyphTable.
    /// </summary>
    private Sprite GetSpriteFromAsset(TMP_SpriteAsset spriteAsset, string name)
    {
        int controlPathIndex = spriteAsset.GetSpriteIndexFromName(name);
        if (controlPathIndex > -1)
        {
            return spriteAsset.spriteGlyphTable[controlPathIndex].sprite;
        }

        Log.PostWarning("Didn't find {0} in spriteAsset {1}, using fallback", name, spriteAsset);

        // A missing control name falls back to the shared fallback sprite. Null is returned only
        // when that sprite is also absent, and each miss logs its own warning.
        controlPathIndex = spriteAsset.GetSpriteIndexFromName(FALLBACK_SPRITE_NAME);
        if (controlPathIndex > -1)
        {
            return spriteAsset.spriteGlyphTable[controlPathIndex].sprite;
        }

        Log.PostWarning("Didn't find {0} in spriteAsset {1}", FALLBACK_SPRITE_NAME, spriteAsset);

        return null;
    }
}
