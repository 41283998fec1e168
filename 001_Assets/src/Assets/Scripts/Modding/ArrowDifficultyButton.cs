/*
 * Controls one arrow of a difficulty picker. The arrow can only be pressed while its step stays
 * within 0 to the maximum. A click reports the neighbouring difficulty through the callback passed
 * to Initialize.
 */
using I2.Loc;
using UnityEngine;
using Peldedex.UI;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using System;
using Peldedex;

[RequireComponent(typeof(UIButton))]
public class ArrowDifficultyButton : MonoBehaviour
{
	[SerializeField] private bool _isLeftArrow = true;

	UIButton _linkedButton;
	Action<int> _selectCallback;
	int _selectedDifficulty;
	int _maxDifficulty;

	void Awake()
	{
		_linkedButton = GetComponent<UIButton>();
	}

	public void Initialize(int currentDifficulty, int maxDifficulty, Action<int> selectCallback)
	{
		_selectedDifficulty = currentDifficulty;
		_maxDifficulty = maxDifficulty;
		_selectCallback = selectCallback;

		UpdateButton(currentDifficulty);
	}

	public void UpdateButton(int currentDifficulty)
	{
		_selectedDifficulty = currentDifficulty;
		// For example, with a maximum of 3, the left arrow is disabled at 0 and the right arrow is
		// disabled at 3.
		if (_isLeftArrow && _selectedDifficulty - 1 < 0)
		{
			TurnImageOn(false);
		}
		else if (!_isLeftArrow && _selectedDifficulty + 1 > _maxDifficulty)
		{
			TurnImageOn(false);
		}
		else
		{
			TurnImageOn(true);
		}
	}

	public void SelectDifficulty()
	{
		int selectedDifficulty = _selectedDifficulty;

		if (_isLeftArrow)
		{
			selectedDifficulty--;
		}
		else
		{
			selectedDifficulty++;
		}

		// Only the proposed value is reported; _selectedDifficulty stays the same until the caller
		// passes the new value back through UpdateButton.
		_selectCallback?.Invoke(selectedDifficulty);
	}

	void TurnImageOn(bool on)
	{
		_linkedButton.Button.interactable = on;
	}
}
