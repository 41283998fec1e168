/*
 * Keeps a Slider and an int setting in step both ways, starting the slider from the setting's
 * current value.
 */
using Peldedex.UserSettings;
using UnityEngine;
using UnityEngine.UI;

// Joins a slider (0..100) to its int setting, as IntDropdownSetting joins a dropdown.
public class IntSliderSetting : MonoBehaviour
{
    [SerializeField] protected IntScriptableEvent _linkedSetting = null;
    [SerializeField] protected Slider _slider = null;
    
    protected void Start()
    {
        // Nothing is wired up without a setting, or without a slider that is assigned or found on
        // this object.
        if (_linkedSetting == null || (_slider == null && !TryGetComponent(out _slider)))
            return;
        
        _linkedSetting.OnSettingUpdated += ModifySliderAfterSettingValueChange;
        _slider.onValueChanged.AddListener(ModifySettingAfterSliderValueChange);
        
        _slider.SetValueWithoutNotify(_linkedSetting.CurrentValue);
    }

    private void OnDestroy()
    {
        if(_linkedSetting != null) _linkedSetting.OnSettingUpdated -= ModifySliderAfterSettingValueChange;
        
        if(_slider != null) _slider.onValueChanged.RemoveListener(ModifySettingAfterSliderValueChange);
    }

    private void ModifySettingAfterSliderValueChange(float newValue)
    {
        // Slider values are rounded to the nearest int, so 49.6 stores 50, and a value that rounds
        // to the current one writes nothing.
        if(Mathf.RoundToInt(newValue) == _linkedSetting.CurrentValue)
            return;

        _linkedSetting.CurrentValue = Mathf.RoundToInt(newValue);
    }

    private void ModifySliderAfterSettingValueChange(int newValue)
    {
        // Matching values return early, which keeps the two listeners from feeding each other.
        if(newValue == _slider.value)
            return;
        
        _slider.value = newValue;
    }
}
