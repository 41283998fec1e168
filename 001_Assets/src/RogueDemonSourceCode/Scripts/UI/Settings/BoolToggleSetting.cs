/*
 * Keeps a Toggle and a bool setting in step both ways, starting the toggle from the setting's
 * current value.
 */
using Peldedex.UserSettings;
using UnityEngine;
using UnityEngine.UI;

// Joins a toggle to its bool setting, as IntDropdownSetting joins a dropdown.
public class BoolToggleSetting : MonoBehaviour
{
    [SerializeField] protected BoolScriptableEvent _linkedSetting = null;
    [SerializeField] protected Toggle _toggle = null;
    
    protected void Start()
    {
        // Nothing is wired up without a setting, or without a toggle that is assigned or found on
        // this object.
        if (_linkedSetting == null || (_toggle == null && !TryGetComponent(out _toggle)))
            return;
        
        _linkedSetting.OnSettingUpdated += ModifyToggleAfterSettingValueChange;
        _toggle.onValueChanged.AddListener(ModifySettingAfterToggleValueChange);
        
        // Set without notifying, so the starting value isn't written back to the setting.
        _toggle.SetIsOnWithoutNotify(_linkedSetting.CurrentValue);
    }

    private void OnDestroy()
    {
        if(_linkedSetting != null) _linkedSetting.OnSettingUpdated -= ModifyToggleAfterSettingValueChange;
        
        if(_toggle != null) _toggle.onValueChanged.RemoveListener(ModifySettingAfterToggleValueChange);
    }

    private void ModifySettingAfterToggleValueChange(bool newValue)
    {
        // Each side returns early when the value already matches, which stops the two listeners
        // from calling each other in a loop.
        if(newValue == _linkedSetting.CurrentValue)
            return;

        _linkedSetting.CurrentValue = newValue;
    }

    private void ModifyToggleAfterSettingValueChange(bool newValue)
    {
        if(newValue == _toggle.isOn)
            return;
        
        _toggle.isOn = newValue;
    }
}
