/*
 * Maps a UI slider's value linearly onto a global FMOD Studio parameter's range. Start stores the
 * slider's range and resolves the parameter description, at once if the master banks are loaded or
 * later through the bank loader's OnMasterBanksLoaded event. SetGlobalParameter converts a slider
 * value and writes it by parameter id. It does nothing until the description is resolved, and
 * nothing is resolved when no bank loader instance exists.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class FMODSliderParameterUpdate : MonoBehaviour
{
    [SerializeField, ParamRef]
    private string _parameterRef;

    private FMOD.Studio.PARAMETER_DESCRIPTION _parameterDescription;
    private Slider _slider;
    private float _minSliderValue;
    private float _maxSliderValue = 1f;
    private float _minParameterValue;
    private float _maxParameterValue = 1f;

    #region Unity methods
    private void Start()
    {
        _slider = GetComponent<Slider>();
        _minSliderValue = _slider.minValue;
        _maxSliderValue = _slider.maxValue;

        GetParameterDescription();
    }

    private void GetParameterDescription()
    {
        if (FMODAddressableBankLoader.Instance != null && FMODAddressableBankLoader.Instance.AreMasterBanksLoaded)
        {
            // Unsubscribes so a run triggered by the event happens once; removing a handler that
            // was never added has no effect.
            FMODAddressableBankLoader.Instance.OnMasterBanksLoaded -= GetParameterDescription;

            if (!string.IsNullOrEmpty(_parameterRef))
            {
                RuntimeManager.StudioSystem.getParameterDescriptionByName(_parameterRef, out _parameterDescription);
                _minParameterValue = _parameterDescription.minimum;
                _maxParameterValue = _parameterDescription.maximum;
            }
        }
        else if (FMODAddressableBankLoader.Instance != null)
        {
            // Retries this method when the banks finish loading.
            FMODAddressableBankLoader.Instance.OnMasterBanksLoaded += GetParameterDescription;
        }
    }

    private void OnDestroy()
    {
        if (FMODAddressableBankLoader.Instance != null)
        {
            FMODAddressableBankLoader.Instance.OnMasterBanksLoaded -= GetParameterDescription;
        }
    }
    #endregion

    #region Public methods

    public void SetGlobalParameter(float sliderValue)
    {
        if (_parameterDescription.guid.IsNull)
        {
            return;
        }

        // Linear remap between the two ranges. Slider 0..1, parameter 0..10, input 0.25 gives 0 +
        // 0.25 × 10 / 1 = 2.5.
        float parameterValue = _minParameterValue + ((sliderValue - _minSliderValue) * (_maxParameterValue - _minParameterValue) / (_maxSliderValue - _minSliderValue));
        RuntimeManager.StudioSystem.setParameterByID(_parameterDescription.id, parameterValue);
    }

    #endregion
}
