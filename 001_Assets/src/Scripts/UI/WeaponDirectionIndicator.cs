/*
 * Turns this object to point along the player's aim, and shows its pointer only when auto-aim is
 * off and either a gamepad is in use or the always-show setting is on. Start reads both settings
 * before the first control-scheme check, and every later setting or scheme change reruns that same
 * check, which sets the flag Update relies on. With a gamepad the stick vector is itself the
 * direction; with a mouse the direction is the cursor's world point minus this object's position.
 */
using UnityEngine;
using Peldedex.UserSettings;
using UnityEngine.UI;

public class WeaponDirectionIndicator : MonoBehaviour
{
    [SerializeField] private GameObject _pointer;
    [SerializeField] private SettingsScriptableEvent<bool> _showAlwaysEvent;
    [SerializeField] private SettingsScriptableEvent<bool> _autoAimEvent;

    /// <summary>
    /// Mirrors the pointer's active state; Update rotates the object only while this is true.
    /// </summary>
    private bool _shouldUpdatePosition;
    private MainCamera _mainCamera;
    private InputDistributor _inputDistributor;

    private bool _showAlways;
    private bool _autoAim;

    private void Start()
    {
        if(_showAlwaysEvent != null)
        {
            _showAlways = _showAlwaysEvent.CurrentValue;
            _showAlwaysEvent.OnSettingUpdated += ShowAlwaysChanged;
        }

        if(_autoAimEvent != null)
        {
            _autoAim = _autoAimEvent.CurrentValue;
            _autoAimEvent.OnSettingUpdated += AutoAimChanged;
        }

        // Without an InputDistributor the visibility check never runs, so the pointer keeps its
        // authored state and Update never rotates.
        if(InputDistributor.Instance != null)
        {
            _inputDistributor = InputDistributor.Instance;
            _inputDistributor.OnControlsChanged += OnControllsChanged;
            OnControllsChanged(_inputDistributor.CurrentControlScheme);
        }
        _mainCamera = MainCamera.Instance;
    }

    private void AutoAimChanged(bool autoAim)
    {
        _autoAim = autoAim;

        OnControllsChanged(_inputDistributor.CurrentControlScheme);
    }

    private void ShowAlwaysChanged(bool shouldShow)
    {
        _showAlways = shouldShow;
        
        OnControllsChanged(_inputDistributor.CurrentControlScheme);
    }

    private void Update()
    {
        if (_shouldUpdatePosition && _inputDistributor != null && _mainCamera != null)
        {
            if (_inputDistributor.CurrentControlScheme == EControlScheme.Gamepad)
            {
                // Normalizing a stick vector of (0.3, 0.4) gives (0.6, 0.8), so only the direction
                // matters, not how far the stick is pushed.
                Vector2 gamepadPos = _inputDistributor.GetPointerPosition(false).normalized;

                // LookRotation with forward fixed to +Z turns the object's up axis toward the
                // direction, which is a rotation in the screen plane.
                transform.rotation = Quaternion.LookRotation(Vector3.forward, gamepadPos);
            }
            else
            {
                // Subtracting this object's position makes the direction relative to the
                // indicator; assigning to a Vector2 drops z.
                Vector2 mousePos = _mainCamera.ScreenToWorldPoint(_inputDistributor.GetPointerPosition(true)) - transform.position;

                transform.rotation = Quaternion.LookRotation(Vector3.forward, mousePos.normalized);
            }
        }
    }

    private void OnDestroy()
    {
        if (_inputDistributor != null)
        {
            _inputDistributor.OnControlsChanged -= OnControllsChanged;
        }

        if (_showAlwaysEvent != null)
        {
            _showAlwaysEvent.OnSettingUpdated -= ShowAlwaysChanged;
        }

        if (_autoAimEvent != null)
        {
            _autoAimEvent.OnSettingUpdated -= AutoAimChanged;
        }
    }

    private void OnControllsChanged(EControlScheme newScheme)
    {
        // Auto-aim overrides both other conditions: while it is on, the pointer stays hidden even
        // on a gamepad.
        if (_autoAim == false && (newScheme == EControlScheme.Gamepad || _showAlways))
        {
            ActivateIndicator();
        }
        else
        {
            DeactivateIndicator();
        }
    }

    private void ActivateIndicator()
    {
        _shouldUpdatePosition = true;
        _pointer.SetActive(_shouldUpdatePosition);
    }

    private void DeactivateIndicator()
    {
        _shouldUpdatePosition = false;
        _pointer.SetActive(_shouldUpdatePosition);
    }
}
