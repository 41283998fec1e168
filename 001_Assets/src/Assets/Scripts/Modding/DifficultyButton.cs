/*
 * Runs one numbered difficulty button. Initialize sets its image from the current difficulty and
 * stores the click, hover and deselect callbacks. It locks the button when its number exceeds the
 * allowed maximum by hiding the number, showing the locked text and disabling the button.
 * UpdateButton lights every button at or below the current difficulty; the one equal to it reports
 * a hover a frame later, and each other button reports a deselect.
 */
using I2.Loc;
using UnityEngine;
using Peldedex.UI;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using UnityEngine.Events;
using System.Collections;
using System;

[RequireComponent(typeof(UIButton))]
public class DifficultyButton : MonoBehaviour
{
	[SerializeField] private LocalizedString _name = null;
	[SerializeField] private LocalizedString _description = null;
	[SerializeField] private LocalizedString _lockedString = null;

	[SerializeField] private Image _buttonImage;
	[SerializeField] private Sprite _offImage;
	[SerializeField] private Sprite _onImage;
	[SerializeField] private TMP_Text _numberText;
	[SerializeField] private Localize _localizedText;

	[SerializeField, Range(1, 20)] private int _linkedDifficulty = 1;

	[SerializeField] private UnityEvent _onHover;
	[SerializeField] private UnityEvent _onUnhover;

	UIButton _linkedButton;
	Action<int> _clickCallback;
	Action<LocalizedString, LocalizedString, int> _hoverCallback;
	Action _deselectCallback;

	void Awake()
	{
		_linkedButton = GetComponent<UIButton>();
	}

	public void Initialize(int currentDifficulty, int maxDifficulty, Action<int> selectCallback, Action<LocalizedString, LocalizedString, int> hoverCallback = null, Action deselectCallback = null)
	{
		UpdateButton(currentDifficulty);

		if (_linkedDifficulty > maxDifficulty)
		{
			if(_numberText != null)
				_numberText.gameObject.SetActive(false);

			if(_localizedText != null)
				_localizedText.SetTerm(_lockedString.mTerm);

			_linkedButton.Button.interactable = false;
		}

		_clickCallback = selectCallback;
		_hoverCallback = hoverCallback;
		_deselectCallback = deselectCallback;
	}

	public void UpdateButton(int currentDifficulty)
	{
		// Example with current 3: buttons 1 to 3 show the on sprite, button 3 schedules its hover,
		// and every other button invokes the deselect callback.
		if (_linkedDifficulty <= currentDifficulty)
		{
			TurnImageOn(true);
			
			if(_linkedDifficulty == currentDifficulty)
				StartCoroutine(DelayedSelect());
		}
		else
		{
			TurnImageOn(false);
		}

		if (_linkedDifficulty != currentDifficulty)
		{
			DeselectDifficulty();
		}
	}
	
	private IEnumerator DelayedSelect()
	{
		// Waiting for the end of the frame lets the hover land after the deselect calls that other
		// buttons make during the same frame's update.
		yield return new WaitForEndOfFrame();
		
		HoverDifficulty();
	}

	public void ClickDifficulty()
	{
		_clickCallback?.Invoke(_linkedDifficulty);
	}

	public void HoverDifficulty()
	{
		_hoverCallback?.Invoke(_name, _description, _linkedDifficulty);
		_onHover?.Invoke();
	}

	public void DeselectDifficulty()
	{
		_deselectCallback?.Invoke();
		_onUnhover?.Invoke();
	}

	void TurnImageOn(bool on)
	{
		_buttonImage.sprite = on ? _onImage : _offImage;
	}
}
