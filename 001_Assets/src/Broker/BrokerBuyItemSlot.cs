/*
 * Runs one buy slot of the broker shop, where the player picks a quantity of one drop type and
 * pays unit price times quantity from the Currency stat. Initialize must be called first: it
 * stores the unit price, subscribes to Currency changes and works out how many units are
 * affordable. Quantity changes come from typing in the field or from held left/right move-number
 * input while the slot is selected, and every change goes through ChangeTextfield, which clamps
 * the quantity and refreshes the total and the button states. While the quantity field has focus,
 * a configurable input action also triggers BuyItem.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Events;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using Peldedex.UI;
using TMPro;
using UnityEngine.InputSystem;
using FMODUnity;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Peldedex;
using Peldedex.Achievements;

[RequireComponent(typeof(UIButton))]
public class BrokerBuyItemSlot : MonoBehaviour
{
    [SerializeField] private Image _iconImage;
    [SerializeField] private TMP_Text _itemText;
    [SerializeField] private TMP_Text _priceText;

    [SerializeField] private Color _disabledColorGrey = Color.grey;
    [SerializeField] private Color _enabledColor = Color.white;
    [SerializeField] private Color _disabledColor = Color.red;
    [SerializeField] private EventReference _disabledInteractSFX;
    [SerializeField] private EventReference _enabledInteractSFX;

    /// <summary>
    /// Chooses which statistic BuyItem increments; a value outside the four handled cases still
    /// deducts currency but adds to no statistic.
    /// </summary>
    [SerializeField] private EDropType _linkedType;

    [SerializeField] private TMP_InputField _amountToBuyField;
    [SerializeField] private UIButton _decreaseButton;
    [SerializeField] private UIButton _increaseButton;

    [SerializeField] private Image _backImage;
    [SerializeField] private Sprite _buySpriteDefault;
    [SerializeField] private Sprite _noBuySpriteDefault;
    [SerializeField] private InputActionAsset _inputAsset;
    [Header("Buyable SpriteStates")]
    [SerializeField] SpriteState _buyableSpriteState;
    [Header("Non-Buyable SpriteStates")]
    [SerializeField] SpriteState _notBuyableSpriteState;

    [InputActionDropdown("_inputAsset")]
    [SerializeField] string _selectedAction = "";
    /// <summary>
    /// Hold-to-repeat timing: the delay between steps starts at _startingChangeTime and moves
    /// linearly to _maxChangeTime over _timeUntilMaxTime seconds of holding.
    /// </summary>
    [SerializeField] float _startingChangeTime = .5f;
    [SerializeField] float _maxChangeTime = .25f;
    [SerializeField] float _timeUntilMaxTime = 2f;

    private int _price;
    private Color _startColor = Color.white;

    /// <summary>
    /// Current quantity, kept within 1.._maxAmountToBuy by ChangeTextfield.
    /// </summary>
    private int _amountToBuy = 1;
    /// <summary>
    /// Number of affordable units, floor(currency / price), raised to 1 when none are affordable so
    /// the field can still show a quantity.
    /// </summary>
    private int _maxAmountToBuy = 1;

    private TrackedStat _currencyStat;

    private UIButton _linkedButton;
    private UIElement _linkedUIElement;

    private bool _canPurchase;

    /// <summary>
    /// Seconds the current hold has lasted, counted in Update with unscaled time and reset when
    /// changing stops.
    /// </summary>
    private float _timePressed;

    InputAction _linkedActionInternal;

    /// <summary>
    /// Handle of the running ChangeNumber loop; starting a new direction stops the old loop first,
    /// so only one runs at a time.
    /// </summary>
    Coroutine _addingNumberCoroutine;

    /// <summary>
    /// Hooks selection and text-field events once; the action lookup needs
    /// InputDistributor.Instance to exist at this point.
    /// </summary>
    private void Awake()
    {
        _linkedUIElement = GetComponent<UIElement>();
        _linkedUIElement.OnSelected.AddListener(OnButtonSelected);
        _linkedUIElement.OnDeselected.AddListener(OnButtonDeselected);
        _amountToBuyField.onValueChanged.AddListener(OnTextfieldChanged);

        _amountToBuyField.onSelect.AddListener(EnableEnterBuy);
        _amountToBuyField.onDeselect.AddListener(DisableEnterBuy);

        if (!string.IsNullOrEmpty(_selectedAction))
        {
            _linkedActionInternal = InputDistributor.Instance.GetInputAction(_selectedAction);
        }
    }

    private void OnDestroy()
    {
        if (_currencyStat != null)
        {
            _currencyStat.OnStatChanged -= UpdateVisilbity;
        }

        UnsubscribeInputDistributor();
        _linkedUIElement.OnSelected.RemoveListener(OnButtonSelected);
        _linkedUIElement.OnDeselected.RemoveListener(OnButtonDeselected);

        _amountToBuyField.onValueChanged.RemoveListener(OnTextfieldChanged);
        _amountToBuyField.onSelect.RemoveListener(EnableEnterBuy);
        _amountToBuyField.onDeselect.RemoveListener(DisableEnterBuy);

        // Also removes the buy handler from the input action, so the action no longer calls into
        // this destroyed slot.
        DisableEnterBuy("");
    }

    private void OnEnable()
    {
        // Re-adds the buy handler when the slot is re-enabled with the field still selected,
        // because OnDisable removed it.
        if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == _amountToBuyField.gameObject)
        {
            EnableEnterBuy("");
        }
    }

    private void OnDisable()
    {
        UnsubscribeInputDistributor();
        DisableEnterBuy("");
    }

    /// <summary>
    /// Move-number input drives the quantity only while this slot is selected; OnButtonDeselected
    /// removes the same four handlers.
    /// </summary>
    public void OnButtonSelected()
    {
        if (InputDistributor.Instance != null)
        {
            InputDistributor.Instance.OnMoveNumberLeftPerformed += StartDecreasingNumber;
            InputDistributor.Instance.OnMoveNumberRightPerformed += StartAddingNumber;
            InputDistributor.Instance.OnMoveNumberLeftCanceled += StopChangingNumber;
            InputDistributor.Instance.OnMoveNumberRightCanceled += StopChangingNumber;
        }
    }

    public void OnButtonDeselected()
    {
        if (_addingNumberCoroutine != null)
        {
            StopCoroutine(_addingNumberCoroutine);
        }

        UnsubscribeInputDistributor();
    }

    private void UnsubscribeInputDistributor()
    {
        if (InputDistributor.Instance != null)
        {
            InputDistributor.Instance.OnMoveNumberLeftPerformed -= StartDecreasingNumber;
            InputDistributor.Instance.OnMoveNumberRightPerformed -= StartAddingNumber;
            InputDistributor.Instance.OnMoveNumberLeftCanceled -= StopChangingNumber;
            InputDistributor.Instance.OnMoveNumberRightCanceled -= StopChangingNumber;
        }
    }

    /// <summary>
    /// Must run before use: UpdateVisilbity reads _linkedButton and divides by _price, so the price
    /// must be nonzero. Any earlier Currency handler is removed first so repeated calls don't stack
    /// handlers. ChangeTextfield(1) here still uses the old limit; UpdateVisilbity then sets the
    /// real one.
    /// </summary>
    public void Initialize(int price)
    {
        _linkedButton = GetComponent<UIButton>();

        _price = price;
        _priceText.text = price.ToString();
        if (_currencyStat != null)
        {
            _currencyStat.OnStatChanged -= UpdateVisilbity;
        }

        if (Stats.Instance.TryGetStat("Currency", out _currencyStat))
        {
            _currencyStat.OnStatChanged += UpdateVisilbity;
        }

        ChangeTextfield(1);

        UpdateVisilbity(_currencyStat.ValueReached);
    }

    private void InternalBuy(InputAction.CallbackContext obj)
    {
        BuyItem();
    }

    /// <summary>
    /// Charges _price × _amountToBuy; for example price 60 and quantity 3 deduct 180. Only one unit
    /// is checked here, but the quantity cannot exceed the floored currency/price limit from the
    /// last currency update.
    /// </summary>
    public void BuyItem()
    {
        if (_canPurchase == false)
        {
            if (!_disabledInteractSFX.IsNull)
            {
                RuntimeManager.PlayOneShot(_disabledInteractSFX);
            }
            return;
        }

        if (!_enabledInteractSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(_enabledInteractSFX);
        }

        switch (_linkedType)
        {
            case EDropType.BassExtract:
                UpdateMetaItem("BassExtract");
                break;
            case EDropType.RhythmPowder:
                UpdateMetaItem("RhythmPowder");
                break;
            case EDropType.ScreamEssence:
                UpdateMetaItem("ScreamEssence");
                break;
            case EDropType.ShreddingOil:
                UpdateMetaItem("ShreddingOil");
                break;
        }

        _currencyStat.ValueReached -= (_price * _amountToBuy);
    }

    /// <summary>
    /// Receives the new Currency value. The slot counts as buyable when at least one unit is
    /// affordable. Example: currency 250 with price 60 gives a limit of 4; currency 40 gives 0,
    /// raised to 1. The quantity is reset to 1 on every call.
    /// </summary>
    private void UpdateVisilbity(int newCurrency)
    {
        if (newCurrency < _price)
        {
            _canPurchase = false;
            _priceText.color = _disabledColor;
            _backImage.sprite = _noBuySpriteDefault;

            _linkedButton.Button.spriteState = _notBuyableSpriteState;
            _iconImage.color = _disabledColorGrey;
            _itemText.color = _disabledColorGrey;
        }
        else
        {
            _canPurchase = true;
            _priceText.color = _startColor;
            _iconImage.color = _startColor;
            _backImage.sprite = _buySpriteDefault;

            _linkedButton.Button.spriteState = _buyableSpriteState;
            _iconImage.color = _enabledColor;
            _itemText.color = _enabledColor;
        }
        _maxAmountToBuy = Mathf.FloorToInt((newCurrency / _price));
        if (_maxAmountToBuy == 0)
        {
            _maxAmountToBuy = 1;
        }

        ChangeTextfield(1);

        UpdateButtons();
    }

    private void UpdateMetaItem(string metaKey)
    {
        StatisticsHelper.AddInt(metaKey, _amountToBuy, true);
    }

    public void StartDecreasingNumber()
    {
        if (_addingNumberCoroutine != null)
        {
            StopCoroutine(_addingNumberCoroutine);
        }
        _addingNumberCoroutine = StartCoroutine(ChangeNumber(-1));
    }

    public void StartAddingNumber()
    {
        if (_addingNumberCoroutine != null)
        {
            StopCoroutine(_addingNumberCoroutine);
        }
        _addingNumberCoroutine = StartCoroutine(ChangeNumber(1));
    }

    /// <summary>
    /// Called when either move input is released; clearing the handle also stops Update from
    /// growing _timePressed.
    /// </summary>
    public void StopChangingNumber()
    {
        if (_addingNumberCoroutine != null)
        {
            StopCoroutine(_addingNumberCoroutine);
            _addingNumberCoroutine = null;
        }
        _timePressed = 0f;

        UpdateButtons();
    }

    /// <summary>
    /// Steps the quantity by amount until the next step would leave 1.._maxAmountToBuy. With the
    /// defaults the first step is immediate, then a 0.5s wait; after 1s held the wait is Lerp(0.5,
    /// 0.25, 0.5) = 0.375s. From 3 with a limit of 5 and +1 it shows 4, then 5, then stops since 6
    /// is out of range.
    /// </summary>
    public IEnumerator ChangeNumber(int amount)
    {
        int newValue = _amountToBuy + amount;
        while (newValue >= 1 && newValue <= _maxAmountToBuy)
        {
            ChangeTextfield(newValue);

            yield return new WaitForSecondsRealtime(Mathf.Lerp(_startingChangeTime, _maxChangeTime, _timePressed / _timeUntilMaxTime));

            // Re-read from _amountToBuy so a value typed into the field during the loop becomes
            // the new starting point.
            newValue = _amountToBuy + amount;
        }
        UpdateButtons();
        _addingNumberCoroutine = null;
        _timePressed = 0f;
    }

    private void UpdateButtons()
    {
        // enable both buttons, then disable the ones whose limit has been reached
        _decreaseButton.Interactable = true;
        _increaseButton.Interactable = true;

        // With a limit of 1 both checks hold and both buttons are disabled.
        if (_amountToBuy == 1)
        {
            _decreaseButton.Interactable = false;
        }
        if(_amountToBuy == _maxAmountToBuy)
        {
            _increaseButton.Interactable = false;
        }
    }

    private void Update()
    {
        // Stops adding once past _timeUntilMaxTime; Mathf.Lerp clamps its factor, so the delay
        // stays at _maxChangeTime from then on.
        if (_addingNumberCoroutine != null && _timePressed <= _timeUntilMaxTime)
        {
            _timePressed += Time.unscaledDeltaTime;
        }
    }

    /// <summary>
    /// Empty or non-numeric text leaves the field and _amountToBuy unchanged; a number is clamped
    /// and written back, so typing 99 with a limit of 4 shows 4.
    /// </summary>
    private void OnTextfieldChanged(string newAmountText)
    {
        if (!string.IsNullOrEmpty(newAmountText) && int.TryParse(newAmountText, out int newAmount))
        {
            ChangeTextfield(newAmount);
        }
    }

    /// <summary>
    /// The only place that sets _amountToBuy; it also shows the total, e.g. 3 × 60 writes 180 into
    /// _priceText, replacing the unit price written by Initialize.
    /// </summary>
    private void ChangeTextfield(int amount)
    {
        _amountToBuy = Math.Clamp(amount, 1, _maxAmountToBuy);
        _amountToBuyField.text = _amountToBuy.ToString();
        _priceText.text = (_price * _amountToBuy).ToString();

        UpdateButtons();
    }

    /// <summary>
    /// Added when the field gains focus and removed when it loses focus, so the action buys only
    /// while the quantity field is focused.
    /// </summary>
    private void EnableEnterBuy(string arg0)
    {
        if (_linkedActionInternal != null)
        {
            _linkedActionInternal.performed += InternalBuy;
        }
    }

    private void DisableEnterBuy(string arg0)
    {
        if (_linkedActionInternal != null)
        {
            _linkedActionInternal.performed -= InternalBuy;
        }
    }
}
