/*
 * Lets the player browse difficulty levels 0 to 20 and save one to the statistics store. Awake
 * loads the saved current level and the highest level reached, then draws the window once. The
 * left and right buttons call ChangeDifficulty, which steps the hovered level and redraws through
 * UpdateDifficulty. The select button calls SetDifficulty, which saves the hovered level and
 * closes the window. The hovered level is the only value that changes while the window is open,
 * the highest level is read once in Awake, and a configured input action returns the view to level
 * 0 without saving.
 */
using FMODUnity;
using I2.Loc;
using Peldedex.UI;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class DifficultyWindow : UIWindow
{
    #region Inspector Declarations

    [Header("Buttons")]
    #region Buttons
    [SerializeField] private UIButton _leftButton = null;
    [SerializeField] private UIButton _rightButton = null;
    [SerializeField] private UIButton _selectButton = null;
    #endregion Buttons

    [Header("Info")]
    #region Info
    [SerializeField] private List<LocalizedString> _difficultyNames = new();
    [SerializeField] private List<LocalizedString> _difficultyDescription = new();
    /// <summary>
    /// Currency shown per difficulty step: the displayed amount is the level times this value, so
    /// level 3 with the default 10 shows 30.
    /// </summary>
    [SerializeField] private float _currencyBonus = 10;
    #endregion Info

    [Header("Left Difficulty")]
    #region Left Difficulty
    [SerializeField] private GameObject _leftDifficulty = null;
    [SerializeField] private TMP_Text _leftDifficultyNumber = null;
    [SerializeField] private GameObject _leftLock = null;
    #endregion Left Difficulty

    [Header("Middle Difficulty")]
    #region Middle Difficulty
    [SerializeField] private GameObject _middleDifficulty = null;
    [SerializeField] private TMP_Text _middleDifficultyNumber = null;
    [SerializeField] private GameObject _middleLock = null;
    #endregion Middle Difficulty

    [Header("Right Difficulty")]
    #region Right Difficulty
    [SerializeField] private GameObject _rightDifficulty = null;
    [SerializeField] private TMP_Text _rightDifficultyNumber = null;
    [SerializeField] private GameObject _rightLock = null;
    #endregion Right Difficulty

    #region Localization

    [SerializeField] Localize _name = null;
    [SerializeField] Localize _description = null;
    [SerializeField] Localize _currency = null;
    #endregion Localization

    [Header("Reset")]
    #region Reset
    [SerializeField] InputActionAsset _inputAsset = null;
    [InputActionDropdown("_inputAsset")]
    [SerializeField] private string _resetDifficultyButton = "";

    #endregion Reset

    [Header("FX")]
    #region FX

    // VFX
    [SerializeField] private Transform _vfxParent = null;
    [SerializeField] private PoolableObjectReference _changeVFX = null;

    // SFX
    [SerializeField] private EventReference _onChangeSFX = default;


    // VFX
    [Space]
    [SerializeField] private PoolableObjectReference _selectedVFX = null;

    // SFX
    [SerializeField] private EventReference _OnSelectedSFX = default;
    #endregion FX

    /// <summary>
    /// Kept so that OnDestroy can unsubscribe the same action that Awake subscribed to.
    /// </summary>
    private InputAction _linkedActionInternal = null;

    int _currentDifficulty;
    int _maxDifficulty;

    /// <summary>
    /// Level shown in the middle slot; ChangeDifficulty steps from it and SetDifficulty saves it.
    /// It stays 0 until the first UpdateDifficulty call in Awake sets it.
    /// </summary>
    int _hoveredDifficulty;


    private LocalizationParamsManager _paramsManager;
    private const string LOCALIZATION_AMOUNT_PARAMETER = "Amount";
    #endregion Inspector Declarations

    protected override void Awake()
    {
        base.Awake();

        _paramsManager = GameDataTouchpoint.Instance.LocalizationParameterManager;

        // Get current and max difficulty reached
        if (!StatisticsHelper.TryGetInt("CurrentDificulty", out _currentDifficulty))
        {
            // A missing statistic opens the window at level 0.
            _currentDifficulty = 0;
        }

        if (!StatisticsHelper.TryGetInt("MaxDifficulty", out _maxDifficulty))
        {
            // With no saved maximum, only level 0 counts as unlocked in the checks below.
            _maxDifficulty = 0;
        }

        // Update UI
        UpdateDifficulty(_currentDifficulty);

        // Setup Inputs
        if (!string.IsNullOrEmpty(_resetDifficultyButton))
        {
            _linkedActionInternal = InputDistributor.Instance.GetInputAction(_resetDifficultyButton);
            if (_linkedActionInternal != null)
            {
                // Bound once here; OnDestroy removes it through _linkedActionInternal.
                _linkedActionInternal.performed += ResetDifficulty;
            }
        }
    }

    private void OnDestroy()
    {
        if (_linkedActionInternal != null)
        {
            _linkedActionInternal.performed -= ResetDifficulty;
        }
    }

    public void ChangeDifficulty(int amount)
    {
        // Levels are clamped to 0..20, the same bounds UpdateDifficulty uses to hide the side
        // slots, so a hovered level of 20 with amount +1 stays 20.
        int newDifficulty = Mathf.Clamp(_hoveredDifficulty + amount, 0, 20);

        // Redraws only when the level actually changes, so pressing past either end plays no
        // change effects.
        if (Math.Abs(_hoveredDifficulty - newDifficulty) > 0)
        {
            UpdateDifficulty(newDifficulty);
        }
    }

    private void UpdateDifficulty(int newDifficulty)
    {
        #region Descriptions
        // Name
        if (newDifficulty >= 0 && newDifficulty < _difficultyNames.Count && newDifficulty <= _maxDifficulty)
        {
            // A name shows only for a level that has an entry in the list and is unlocked; any
            // other level hides the name object, so the list is never read out of range.
            _name.SetTerm(_difficultyNames[newDifficulty].mTerm);
            _name.gameObject.SetActive(true);
        }
        else
        {
            _name.gameObject.SetActive(false);
        }

        // Description
        if (newDifficulty >= 0 && newDifficulty < _difficultyDescription.Count && newDifficulty <= _maxDifficulty)
        {
            _description.SetTerm(_difficultyDescription[newDifficulty].mTerm);
            _description.gameObject.SetActive(true);
        }
        else
        {
            _description.gameObject.SetActive(false);
        }

        #endregion Descriptions
        #region Update Params
        // Amount
        _paramsManager.SetParameterValue(LOCALIZATION_AMOUNT_PARAMETER, (newDifficulty * _currencyBonus).ToString());
        // Refreshes the currency text so that it picks up the Amount parameter set just above.
        _currency.OnLocalize();
        #endregion Update Params
        #region Buttons
        // Left Button and difficulty
        if (newDifficulty == 0) // No left button it cant go below 0
        {
            // Level 0 has no lower neighbour, so the left slot is hidden and the left button is
            // disabled.
            _leftDifficulty.SetActive(false);
            _leftButton.Interactable = false;
        }
        else
        {
            _leftButton.Interactable = true;

            int newLeftDifficulty = newDifficulty - 1;
            // The left neighbour shows a lock only when it is above the highest level reached.
            if (newLeftDifficulty <= _maxDifficulty) //Unlocked case
            {
                _leftLock.SetActive(false);
            }
            else // locked case
            {
                _leftLock.SetActive(true);
            }
            _leftDifficultyNumber.text = (newLeftDifficulty).ToString();
            _leftDifficulty.SetActive(true);
        }


        // Right button and difficulty
        if (newDifficulty == 20) // No right button it cant go above 20
        {
            _rightButton.Interactable = false;
            _rightDifficulty.SetActive(false);
        }
        else
        {
            _rightButton.Interactable = true;

            int newRightDifficulty = newDifficulty + 1;
            if (newRightDifficulty <= _maxDifficulty) //Unlocked case
            {
                _rightLock.SetActive(false);
            }
            else // locked case
            {
                // A locked right neighbour also disables the right button, so stepping with the
                // buttons stops at the highest level reached, while the next locked level is still
                // shown as a number.
                _rightButton.Interactable = false;
                _rightLock.SetActive(true);
            }

            _rightDifficultyNumber.text = (newRightDifficulty).ToString();
            _rightDifficulty.SetActive(true);
        }

        // Middle Difficulty - Lock
        if (newDifficulty <= _maxDifficulty) //Unlocked case
        {
            _middleLock.SetActive(false);
        }
        else // locked case
        {
            _middleLock.SetActive(true);
        }
        #endregion Buttons
        #region FX
        // FX Change difficulty
        if (_changeVFX != null)
        {
            // Change effects play on every redraw, including the first one from Awake and a reset.
            PooledObjects.Instance.AcquireObject(_changeVFX, new VFXContext(gameObject, Vector3.zero, Quaternion.identity, Vector3.one, _vfxParent), VFXSpawned);
        }

        if (!_onChangeSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(_onChangeSFX);
        }
        #endregion FX

        // The hovered level is stored last, because every check above works from newDifficulty
        // rather than the previous value.
        _middleDifficultyNumber.text = newDifficulty.ToString();
        _hoveredDifficulty = newDifficulty;
    }

    public void ResetDifficulty(InputAction.CallbackContext context)
    {
        // Redraws at level 0 only; nothing is saved until SetDifficulty runs.
        UpdateDifficulty(0);
    }

    public void SetDifficulty()
    {
        // Saves whatever level is hovered, under the same key that Awake reads.
        StatisticsHelper.SetInt("CurrentDificulty", _hoveredDifficulty);

        // FX Select difficulty
        if (_selectedVFX != null)
        {
            PooledObjects.Instance.AcquireObject(_selectedVFX, new VFXContext(gameObject, Vector3.zero, Quaternion.identity, Vector3.one, _vfxParent), VFXSpawned);
        }

        if (!_OnSelectedSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(_OnSelectedSFX);
        }

        Back();
    }

    private void VFXSpawned(ManuallyInitialized manuallyInitialized)
    {
        if (manuallyInitialized.TryGetComponent<VFXObject>(out VFXObject spawnedObject))
        {
            if (spawnedObject.Loops)
            {
                // A looping effect spawned for a change or selection has SoftDestroy called on it
                // right away; non-looping effects are left to play.
                spawnedObject.SoftDestroy();
            }
        }
    }
}
