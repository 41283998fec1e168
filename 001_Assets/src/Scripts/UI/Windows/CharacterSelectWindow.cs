/*
 * Shows a character picker. Awake reads the saved current character and the unlocked count,
 * highlights that entry and pauses the game. The next and previous buttons cycle the highlighted
 * index within the unlocked range. The select button saves the choice, asks the PlayerSpawner to
 * spawn it and closes the window. The selection lights, frame lights and character images are
 * parallel lists indexed by character, so each must hold an entry for every reachable index.
 * OnDestroy resumes the game and removes the button listeners added in Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharacterSelectWindow : UIWindow
{
	#region Parameters

	[SpaceAttribute] [SerializeField] private List<GameObject> _selectionLights = new();

	[SerializeField] private List<GameObject> _frameLights = new();

	[SerializeField] private List<Image> _characters = new();

	[SerializeField] private Peldedex.UI.UIButton _selectButton;
	[SerializeField] private Peldedex.UI.UIButton _nextButton;
	[SerializeField] private Peldedex.UI.UIButton _previousButton;
	[SerializeField] private Color _darkendColour = Color.gray;

	[SpaceAttribute] [SerializeField] private PlayerCharacterList _playerCharactersList;
	[SerializeField] private GameObject _characterThatCanBeLocked;
	[SerializeField] private GameObject _characterLocked;
	[SerializeField] private GameObject _iconAmy;
	[SerializeField] private GameObject _iconLocked;

	/// <summary>
	/// Index currently highlighted in the window, while _currentPlayerCharacter is the one saved
	/// and spawned.
	/// </summary>
	private int _selectedPlayerCharacter;
	private int _currentPlayerCharacter;
	private int _availableCharacters;
	private PlayerSpawner _playerSpawner;

	#endregion

	#region Functions

	protected override void Awake()
	{
		base.Awake();
		if (PaceController.Instance != null)
		{
			PaceController.Instance.PauseGame(true);
		}

		//Checking to see what character should be preselected & the amount of characters
		if (!StatisticsHelper.TryGetInt("CurrentPlayerCharacter", out _currentPlayerCharacter))
		{
			_currentPlayerCharacter = 0;
		}

		if (StatisticsHelper.TryGetInt("UnlockedPlayerCharacters", out var availableCharacters))
		{
			// A stored value outside 1 to 3 is pulled back into range, so 0 becomes 1 and 5
			// becomes 3; when nothing is stored, one unlocked character is recorded.
			_availableCharacters = Mathf.Clamp(availableCharacters, 1, 3);
		}
		else
		{
			StatisticsHelper.SetInt("UnlockedPlayerCharacters", 1);
			_availableCharacters = 1;
		}

		_selectedPlayerCharacter = _currentPlayerCharacter;

		// With fewer than three unlocked, the locked icon and locked character objects are shown
		// and their unlocked counterparts hidden.
		if (_availableCharacters != 3)
		{
			_iconLocked.SetActive(true);
			_characterLocked.SetActive(true);
			_characterThatCanBeLocked.SetActive(false);
			_iconAmy.SetActive(false);
		}

		SetupCharacter(_currentPlayerCharacter);

		_selectButton.OnPressed.AddListener(SetPlayerCharacter);
		_nextButton.OnPressed.AddListener(IncreaseIndex);
		_previousButton.OnPressed.AddListener(DecreaseIndex);

		// Selected and current are equal at this point, so the select button starts disabled until
		// another character is browsed to.
		_selectButton.Interactable = _selectedPlayerCharacter != _currentPlayerCharacter;

		_playerSpawner = FindAnyObjectByType<PlayerSpawner>();
	}

	private void OnDestroy()
	{
		PaceController.Instance.ResumeGame();
		_selectButton.OnPressed.RemoveListener(SetPlayerCharacter);
		_nextButton.OnPressed.RemoveListener(IncreaseIndex);
		_previousButton.OnPressed.RemoveListener(DecreaseIndex);
	}

	private void IncreaseIndex()
	{
		UpdateIndex(1);
	}

	private void DecreaseIndex()
	{
		UpdateIndex(-1);
	}

	private void UpdateIndex(int diff)
	{
		// Wraps around the unlocked range: with 3 unlocked, stepping +1 from 2 gives 0 and
		// stepping -1 from 0 gives 2.
		if (_selectedPlayerCharacter + diff >= _availableCharacters)
		{
			_selectedPlayerCharacter = 0;
		}
		else if (_selectedPlayerCharacter + diff < 0)
		{
			_selectedPlayerCharacter = _availableCharacters - 1;
		}
		else
		{
			_selectedPlayerCharacter += diff;
		}

		SetupCharacter(_selectedPlayerCharacter);

		// Selecting is only offered when the highlighted character differs from the current one
		// and no spawn is in progress.
		_selectButton.Interactable = _selectedPlayerCharacter != _currentPlayerCharacter && !_playerSpawner.IsSpawning;
	}

	private void SetPlayerCharacter()
	{
		if (_playerSpawner == null || _playerSpawner.IsSpawning) return;

		StatisticsHelper.SetInt("CurrentPlayerCharacter", _selectedPlayerCharacter);

		_playerSpawner.SpawnCharacter(_selectedPlayerCharacter, PrepareGame);

		_currentPlayerCharacter = _selectedPlayerCharacter;

		// Both indices now match, so this disables the button.
		_selectButton.Interactable = _selectedPlayerCharacter != _currentPlayerCharacter;

		SetupCharacter(_currentPlayerCharacter);

		UIWindow.Back();
	}

	private void PrepareGame()
	{
		GameDataTouchpoint.Instance.PrepareGame();
	}

	private void SetupCharacter(int currentIndex, bool isSelected = true)
	{
		if (isSelected)
		{
			_selectionLights[currentIndex].SetActive(true);

			DisableObjectExcept(_selectionLights, currentIndex);
		}

		_characters[currentIndex].color = Color.white;

		DarkenCharactersExcept(currentIndex);

		_frameLights[currentIndex].SetActive(true);

		DisableObjectExcept(_frameLights, currentIndex);

	}

	private void DisableObjectExcept(List<GameObject> listObjects, int exception)
	{
		for (int i = 0, l = listObjects.Count; i < l; i++)
		{
			if (i != exception)
			{
				listObjects[i].SetActive(false);
			}
		}
	}

	private void DarkenCharactersExcept(int exception)
	{
		for (int i = 0, l = _characters.Count; i < l; i++)
		{
			if (i != exception)
			{
				_characters[i].color = _darkendColour;
			}
		}
	}

	#endregion
}
