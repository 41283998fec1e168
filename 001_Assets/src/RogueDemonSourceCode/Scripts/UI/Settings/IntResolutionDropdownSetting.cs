/*
 * Binds a resolution setting, stored as a single int, to a dropdown of the screen's distinct
 * resolutions. The list is built once at Start and its order defines the dropdown indices, so
 * index and encoded value are converted through it in both directions. A value with no matching
 * entry, or an index past the end of the list, goes to FallbackResolutionChange. That method picks
 * 1920 x 1080 if it is listed and otherwise the first listed resolution.
 */
using System;
using System.Collections.Generic;
using Peldedex.UserSettings;
using TMPro;
using UnityEngine;

public class IntResolutionDropdownSetting : MonoBehaviour
{
    [SerializeField] protected IntScriptableEvent _linkedSetting = null;
    [SerializeField] protected TMP_Dropdown _dropdown = null;

    /// <summary>
    /// The encoding is width * WIDTH_MODIFIER + height, so 1920 x 1080 becomes 19201080, the
    /// fallback value below.
    /// </summary>
    public const int WIDTH_MODIFIER = 10000;
    public const int DEFAULT_FALLBACK_RESOLUTION = 19201080;
    
    private List<Resolution> _resolutions = new();

    private void Start()
    {
        if (_linkedSetting == null || (_dropdown == null && !TryGetComponent(out _dropdown)))
            return;
        
        _resolutions = GetUniqueResolutions();
        AddResolutionsToDropdown();
        
        _linkedSetting.OnSettingUpdated += ModifyDropdownAfterSettingChanged;
        _dropdown.onValueChanged.AddListener(ModifySettingAfterDropdownValueChange);

        // Selects the stored resolution without notifying; an unlisted value gives index -1 here.
        _dropdown.SetValueWithoutNotify(ConvertResolutionIntToIndex(_linkedSetting.CurrentValue));
    }

    private void AddResolutionsToDropdown()
    {
        var options = new List<string>();

        foreach (Resolution resolution in _resolutions)
        {
            // Option order matches _resolutions, so a dropdown index can be used directly as a
            // list index.
            options.Add(new(string.Format("{0} x {1}", resolution.width, resolution.height)));
        }  

        _dropdown.AddOptions(options);
    }
    
    private List<Resolution> GetUniqueResolutions()
    {
        List<Resolution> uniqueResolutions = new List<Resolution>();

        foreach (var resolution in Screen.resolutions)
        {
            // Copying only width and height makes entries that differ only in refresh rate compare
            // equal, so each size appears once.
            Resolution formattedResolution = new()
            {
                width = resolution.width,
                height = resolution.height
            };

            if (!uniqueResolutions.Contains(formattedResolution))
            {
                uniqueResolutions.Add(formattedResolution);
            }
        }

        return uniqueResolutions;
    }

    private void OnDestroy()
    {
        if(_linkedSetting != null) _linkedSetting.OnSettingUpdated -= ModifyDropdownAfterSettingChanged;
        if(_dropdown != null) _dropdown.onValueChanged.RemoveListener(ModifySettingAfterDropdownValueChange);
    }

    private void ModifySettingAfterDropdownValueChange(int newValue)
    {
        int valueToApply = ConvertIndexToResolutionInt(newValue);

        if (valueToApply < 0)
        {
            FallbackResolutionChange();
            return;
        }
        
        if(valueToApply == _linkedSetting.CurrentValue)
            return;

        _linkedSetting.CurrentValue = valueToApply;
    }

    private void ModifyDropdownAfterSettingChanged(int newValue)
    {
        int valueToApply = ConvertResolutionIntToIndex(newValue);
        if (valueToApply >= 0)
        {
            _dropdown.value = valueToApply;
            return;
        }
        
        FallbackResolutionChange();
    }

    private void FallbackResolutionChange()
    {
        // When the list is empty, it is rebuilt, and the options are also rebuilt if the dropdown
        // has none.
        if (_resolutions.Count == 0)
        {
            _resolutions = GetUniqueResolutions();

            if (_dropdown.options.Count == 0)
            {
                AddResolutionsToDropdown();
            }
        }
        
        // Uses 1920 x 1080 when it is listed, otherwise the first listed entry; with an empty list
        // nothing changes.
        if (ConvertResolutionIntToIndex(DEFAULT_FALLBACK_RESOLUTION) < 0)
        {
            if (_resolutions.Count > 0)
            {
                _linkedSetting.CurrentValue = ConvertIndexToResolutionInt(0);
                
                _dropdown.SetValueWithoutNotify(ConvertResolutionIntToIndex(_linkedSetting.CurrentValue));
            }
        }
        else
        {
            _linkedSetting.CurrentValue = DEFAULT_FALLBACK_RESOLUTION;
            
            _dropdown.SetValueWithoutNotify(ConvertResolutionIntToIndex(_linkedSetting.CurrentValue));
        }
    }

    private int ConvertIndexToResolutionInt(int index)
    {
        // Returns -1 when the index is beyond the end of the list.
        if (_resolutions.Count > index)
        {
            Resolution savedRes = _resolutions[index];

            return (savedRes.width * WIDTH_MODIFIER) + savedRes.height;
        }

        return -1;
    }
    
    private int ConvertResolutionIntToIndex(int givenResolution)
    {
        // Returns -1 when no listed resolution encodes to the given value.
        return _resolutions.FindIndex(resolution =>
        {
            return (resolution.width * WIDTH_MODIFIER) + resolution.height == givenResolution;
        });
    }
}
