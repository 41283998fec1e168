/*
 * Runs one broker slot that sells a single resource type for currency. Initialize sets the unit
 * price, finds the tracked stat for the slot's drop type and listens for its changes.
 * UpdateVisilbity then switches the slot between its sellable and unsellable look and sets
 * _canPurchase. The chosen quantity lives in _amountToSell, and every path that changes it (typed
 * text, held left/right input, stat updates) goes through ChangeTextfield, which clamps it, writes
 * the field and total price and refreshes the step buttons. SellItem credits currency and deducts
 * the stat; it runs from the button or, while the field is focused, from the configured input
 * action.
 */
using Peldedex.Achievements;
using Peldedex.UI;
using System;
using System.Collections;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

[RequireComponent(typeof(UIButton))]
public class BrokerSellItemSlot : MonoBehaviour
{
	[SerializeField] private Image _iconImage;
	[SerializeField] private TMP_Text _itemText;
	[SerializeField] private TMP_Text _priceText;
	[SerializeField] private EventReference _disabledInteractSFX;
	[SerializeField] private EventReference _enabledInteractSFX;
	[SerializeField] private EDropType _linkedType;
	[SerializeField] private Color _disabledColorGrey = Color.grey;
	[SerializeField] private Color _enabledColor = Color.white;
	[SerializeField] private Color _disabledColor = Color.red;

	[SerializeField] private TMP_InputField _amountToSellField;
	[SerializeField] private UIButton _decreaseButton;
	[SerializeField] private UIButton _increaseButton;
	/// <summary>
	/// These three values shape the hold-to-repeat delay. The first step waits _startingChangeTime,
	/// and the wait shrinks linearly toward _maxChangeTime as the hold reaches _timeUntilMaxTime
	/// seconds of unscaled time.
	/// </summary>
	[SerializeField] private float _startingChangeTime = 0.5f;
	[SerializeField] private float _maxChangeTime = 0.25f;
	[SerializeField] private float _timeUntilMaxTime = 2f;

	[SerializeField] private Image _backImage;
	[SerializeField] private Sprite _sellSpriteDefault;
	[SerializeField] private Sprite _noSellSpriteDefault;

	[SerializeField] private InputActionAsset _inputAsset;
	[SerializeField, InputActionDropdown(nameof(_inputAsset))]
	private string _selectedAction = "";

	[Header("Sellable SpriteStates")] 
	[SerializeField] private SpriteState _sellableSpriteState;
	[Header("Non-Sellable SpriteStates")] 
	[SerializeField] private SpriteState _notSellableSpriteState;

	private Color _startColor = Color.white;

	private int _price;
	private TrackedStat _metaStat;
	private UIButton _linkedButton;
	private UIElement _linkedUIElement;
	/// <summary>
	/// Set only by UpdateVisilbity, and true whenever the stat's value is non-zero.
	/// </summary>
	private bool _canPurchase;
	private int _amountToSell = 1;
	/// <summary>
	/// Seconds the current hold has lasted. Update grows it while a step coroutine runs, and it is
	/// reset when the hold ends.
	/// </summary>
	private float _timePressed = 0f;

	private InputAction _linkedActionInternal;

	private Coroutine _addingNumberCoroutine;

	private void Awake()
	{
		_linkedUIElement = GetComponent<UIElement>();
		_linkedUIElement.OnSelected.AddListener(OnButtonSelected);
		_linkedUIElement.OnDeselected.AddListener(OnButtonDeselected);

		_amountToSellField.onValueChanged.AddListener(OnTextfieldChanged);
		_amountToSellField.text = _amountToSell.ToString();
		_amountToSellField.onSelect.AddListener(EnableEnterBuy);
		_amountToSellField.onDeselect.AddListener(DisableEnterBuy);

		// The sell action is resolved once, here. With an empty selection it stays null, and
		// EnableEnterBuy and DisableEnterBuy then do nothing.
		if (!string.IsNullOrEmpty(_selectedAction))
		{
			_linkedActionInternal = InputDistributor.Instance.GetInputAction(_selectedAction);
		}
	}

	private void OnDestroy()
	{
		if (_metaStat != null)
		{
			_metaStat.OnStatChanged -= UpdateVisilbity;
		}
		
		UnsubscribeInputDistributor();
		_linkedUIElement.OnSelected.RemoveListener(OnButtonSelected);
		_linkedUIElement.OnDeselected.RemoveListener(OnButtonDeselected);

		_amountToSellField.onValueChanged.RemoveListener(OnTextfieldChanged);
		_amountToSellField.onSelect.RemoveListener(EnableEnterBuy);
		_amountToSellField.onDeselect.RemoveListener(DisableEnterBuy);
		
		DisableEnterBuy("");
	}

	private void OnEnable()
	{
		// A field that is already focused when the slot is re-enabled gets no new onSelect, so the
		// sell action that OnDisable detached is re-attached here.
		if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == _amountToSellField.gameObject)
		{
			EnableEnterBuy("");
		}
	}

	private void OnDisable()
	{
		UnsubscribeInputDistributor();
		DisableEnterBuy("");
	}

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
		if(_addingNumberCoroutine != null)
			StopCoroutine(_addingNumberCoroutine);
		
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
	/// Must run before the stat can change, because UpdateVisilbity uses the _linkedButton fetched
	/// here. A repeated call first detaches from the previous stat, so the handler is never
	/// attached twice.
	/// </summary>
	public void Initialize(int price)
	{
		_linkedButton = GetComponent<UIButton>();
		_price = price;
		_priceText.text = price.ToString();
		
		if (_metaStat != null)
		{
			_metaStat.OnStatChanged -= UpdateVisilbity;
		}
		
		if (Stats.Instance.TryGetStat(GetDropKey(), out _metaStat))
		{
			_metaStat.OnStatChanged += UpdateVisilbity;
		}
		
		// When no stat is found, the slot is treated as holding zero and is shown as unsellable.
		int valueReached = _metaStat != null ? _metaStat.ValueReached : 0;
		UpdateVisilbity(valueReached);
		ChangeTextfield(valueReached, true);
	}
	
	private void InternalSell(InputAction.CallbackContext obj)
	{
		SellItem();
	}
	
	public void SellItem()
	{
		if (!_canPurchase)
		{
			if(!_disabledInteractSFX.IsNull)
				RuntimeManager.PlayOneShot(_disabledInteractSFX);
				
			return;
		}

		if(!_enabledInteractSFX.IsNull)
			RuntimeManager.PlayOneShot(_enabledInteractSFX);
		
		// Currency is credited before the stat is lowered and before the forced refresh resets
		// _amountToSell to 1. Example: price 5, amount 3 and stat 10 give +15 currency, a stat of
		// 7 and the field back at 1.
		UpdateCurrencyItem();
		
		_metaStat.ValueReached -= _amountToSell;
		ChangeTextfield(_metaStat.ValueReached, true);
	}

	/// <summary>
	/// Zero makes the slot unsellable and any other value makes it sellable. It always ends with a
	/// forced ChangeTextfield, so every stat change resets the amount to 1.
	/// </summary>
	private void UpdateVisilbity(int metaAmount)
	{
		if (metaAmount == 0)
		{
			_canPurchase = false;
			_priceText.color = _disabledColor;
			
			_backImage.sprite = _noSellSpriteDefault;
			_linkedButton.Button.spriteState = _notSellableSpriteState;

			_iconImage.color = _disabledColorGrey;
			_itemText.color = _disabledColorGrey;
		}
		else
		{
			_canPurchase = true;
			_priceText.color = _startColor;
			
			_backImage.sprite = _sellSpriteDefault;
			_linkedButton.Button.spriteState = _sellableSpriteState;

			_iconImage.color = _enabledColor;
			_itemText.color = _enabledColor;
		}
		
		ChangeTextfield(metaAmount, true);
	}

	private void UpdateCurrencyItem()
	{
		StatisticsHelper.AddInt("Currency", _price * _amountToSell, true);
	}

	/// <summary>
	/// Only the four sellable resources map to stat keys; any other type yields an empty key.
	/// </summary>
	private string GetDropKey()
	{
		return _linkedType switch
		{
			EDropType.BassExtract => "BassExtract",
			EDropType.RhythmPowder => "RhythmPowder",
			EDropType.ScreamEssence => "ScreamEssence",
			EDropType.ShreddingOil => "ShreddingOil",
			_ => string.Empty,
		};
	}

	public void StartDecreasingNumber()
	{
		if(_addingNumberCoroutine != null)
			StopCoroutine(_addingNumberCoroutine);
		_addingNumberCoroutine = StartCoroutine(ChangeNumber(-1));
	}

	public void StartAddingNumber()
	{
		if(_addingNumberCoroutine != null)
			StopCoroutine(_addingNumberCoroutine);
		_addingNumberCoroutine = StartCoroutine(ChangeNumber(1));
	}

	public void StopChangingNumber()
	{
		if (_addingNumberCoroutine != null)
		{
			StopCoroutine(_addingNumberCoroutine);
			_addingNumberCoroutine = null;
		}

		_timePressed = 0f;
	}

	/// <summary>
	/// Steps the amount until the next step would fall below 1 or exceed the stat's value, then
	/// clears the handle and the hold time. With the default settings each wait is 0.5 s at the
	/// start, 0.375 s after 1 s held and 0.25 s from 2 s on. newAmount is recomputed from
	/// _amountToSell each pass, so a value typed mid-hold continues from there.
	/// </summary>
	public IEnumerator ChangeNumber(int amount)
	{
		int newAmount = _amountToSell + amount;
		while(newAmount >= 1 && _metaStat != null && newAmount <= _metaStat.ValueReached)
		{
			ChangeTextfield(newAmount);		
			yield return new WaitForSecondsRealtime(Mathf.Lerp(_startingChangeTime, _maxChangeTime, _timePressed / _timeUntilMaxTime));
			newAmount = _amountToSell + amount;
		}
		
		_addingNumberCoroutine = null;
		_timePressed = 0f;
	}

	/// <summary>
	/// Decrease is off at 1. Increase is off after a forced reset that has reached the passed
	/// amount (stat 1 gives 1 ≥ 1, stat 0 gives 1 ≥ 0). Otherwise it is off once the amount has hit
	/// the stat's value.
	/// </summary>
	private void UpdateButtons(int amount, bool forceOne)
	{
		_decreaseButton.Interactable = true;
		_increaseButton.Interactable = true;
				
		if(_amountToSell == 1)
			_decreaseButton.Interactable = false;
				
		if((forceOne && _amountToSell >= amount) || (!forceOne && _metaStat != null && _amountToSell >= _metaStat.ValueReached))
			_increaseButton.Interactable = false;
	}

	/// <summary>
	/// Hold time stops growing just past _timeUntilMaxTime; Mathf.Lerp clamps its factor to 1 in
	/// any case.
	/// </summary>
	private void Update()
	{
		if(_addingNumberCoroutine != null && _timePressed <= _timeUntilMaxTime)
			_timePressed += Time.unscaledDeltaTime;
	}

	/// <summary>
	/// Empty or non-numeric input is ignored. A parsed value is clamped by ChangeTextfield, which
	/// rewrites the field: typing 50 with a stat of 12 shows 12.
	/// </summary>
	private void OnTextfieldChanged(string newAmountText)
	{
		if (!string.IsNullOrEmpty(newAmountText) && int.TryParse(newAmountText, out int newAmount))
		{
			ChangeTextfield(newAmount);
		}
	}

	/// <summary>
	/// Clamps to 1..stat value. A forced call, a missing or zero stat, or an amount of 0 each give
	/// 1. Examples with a stat of 8: 10 becomes 8 and -3 becomes 1. The price text shows unit price
	/// times amount.
	/// </summary>
	private void ChangeTextfield(int amount, bool forceOne = false)
	{
		if (_metaStat != null && _metaStat.ValueReached > 0 && amount != 0 && !forceOne)
		{
			_amountToSell = Math.Clamp(amount, 1, _metaStat.ValueReached);
		}
		else
		{
			_amountToSell = 1;
		}

		_amountToSellField.text = _amountToSell.ToString();
		_priceText.text = (_price * _amountToSell).ToString();

		UpdateButtons(amount, forceOne);
	}

	private void EnableEnterBuy(string arg0)
	{
		if (_linkedActionInternal != null)
		{
			_linkedActionInternal.performed += InternalSell;
		}
	}

	private void DisableEnterBuy(string arg0)
	{
		if (_linkedActionInternal != null)
		{
			_linkedActionInternal.performed -= InternalSell;
		}
	}
}
