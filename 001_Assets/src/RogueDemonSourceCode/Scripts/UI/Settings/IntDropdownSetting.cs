/*
 * Two-way binding between an int setting and a dropdown's selected index. A change on either side
 * is written to the other, and the equality checks stop the echo from looping back.
 */
using Peldedex.UserSettings;
using TMPro;
using UnityEngine;

public class IntDropdownSetting : MonoBehaviour
{
    [SerializeField] protected IntScriptableEvent _linkedSetting = null;
    [SerializeField] protected TMP_Dropdown _dropdown = null;
    
    protected void Start()
    {
        // Falls back to a dropdown on this object; with no setting or no dropdown, nothing is
        // bound.
        if (_linkedSetting == null || (_dropdown == null && !TryGetComponent(out _dropdown)))
            return;
        
        _linkedSetting.OnSettingUpdated += ModifyToggleAfterSettingValueChange;
        _dropdown.onValueChanged.AddListener(ModifySettingAfterToggleValueChange);
        
        // Shows the stored value without raising onValueChanged, so start-up writes nothing back
        // to the setting.
        _dropdown.SetValueWithoutNotify(_linkedSetting.CurrentValue);
    }

    private void OnDestroy()
    {
        if(_linkedSetting != null) _linkedSetting.OnSettingUpdated -= ModifyToggleAfterSettingValueChange;
        
        if(_dropdown != null) _dropdown.onValueChanged.RemoveListener(ModifySettingAfterToggleValueChange);
    }

    private void ModifySettingAfterToggleValueChange(int newValue)
    {
        if(newValue == _linkedSetting.CurrentValue)
            return;

        _linkedSetting.CurrentValue = newValue;
    }

    private void ModifyToggleAfterSettingValueChange(int newValue)
    {
        if(newValue == _dropdown.value)
            return;
        
        _dropdown.value = newValue;
    }
}
