/*
 * Runs the level-up choice screen. Initialize gives each SkillInformationDisplay one LevelChoice,
 * hides the displays left over, wires both reroll buttons, and fills the header from a sin's data
 * or from the current player character. A picked option reaches the caller's callback by index
 * through OnChoiceSelected, and GetLevelChoice maps that index back to the stored list. A weapon
 * choice tagged as an ability shows its pattern in the PatternDisplay while selected. Lock and
 * UnLock detach and reattach the reroll actions and switch option effects off and on.
 */
using System.Collections.Generic;
using I2.Loc;
using Peldedex.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LevelUpWindow : UIWindow
{
	[Header("SelectionOptions")]
	[SerializeField]
	private List<SkillInformationDisplay> _optionDisplays = new List<SkillInformationDisplay>();

	[SerializeField]
	private RerollButton _rerollButton;

	[SerializeField]
	private RerollButton _rerollSinButton;

	[Header("RerollOption")]
	[SerializeField]
	private Color _disabledColor = Color.grey;

	[SerializeField]
	private List<TMP_Text> _rerollTexts = new List<TMP_Text>();

	[SerializeField]
	private List<Image> _rerollIcons = new List<Image>();

	[SerializeField]
	private List<TMP_Text> _rerollSinTexts = new List<TMP_Text>();

	[SerializeField]
	private List<Image> _rerollSinIcons = new List<Image>();

	[Header("SinHeader")]
	[SerializeField]
	private Localize _sinName;

	[SerializeField]
	private Localize _sinJob;

	[SerializeField]
	private PlayerCharacterList _playerCharacterList;

	[Header("Pattern")]
	[SerializeField]
	private PatternDisplay _patternDisplay;

	[SerializeField]
	private bool _alwaysOn;

	/// <summary>
	/// Replaced by Initialize with the caller's list; GetLevelChoice reads from it by index.
	/// </summary>
	private List<LevelChoice> _levelChoices = new List<LevelChoice>();

	private UnityAction<int> _choiceSelected;

	/// <summary>
	/// Both reroll actions are kept so UnLock can relink the buttons with the same actions
	/// Initialize gave them after Lock unlinked them.
	/// </summary>
	private UnityAction<int> _rerollAction;

	private UnityAction<int> _rerollSinAction;

	/// <summary>
	/// Holds only the latest hover delegate; each TrySubscribeHover overwrites it, while listeners
	/// already added keep their own reference.
	/// </summary>
	private UnityAction _selectAction;

	public void Lock()
	{
		if (_rerollButton != null)
		{
			_rerollButton.Unlink();
		}
		if (_rerollSinButton != null)
		{
			_rerollSinButton.Unlink();
		}
		foreach (SkillInformationDisplay optionDisplay in _optionDisplays)
		{
			optionDisplay.SetFXAllowed(enabled: false);
		}
	}

	/// <summary>
	/// Reopening the window always relinks the reroll actions and re-enables effects, so a Lock
	/// made before hiding does not carry over.
	/// </summary>
	public override void Unhide(UIWindow window)
	{
		base.Unhide(window);
		UnLock();
	}

	public void UnLock()
	{
		if (_rerollButton != null)
		{
			_rerollButton.ReLink(_rerollAction);
		}
		if (_rerollSinButton != null)
		{
			_rerollSinButton.ReLink(_rerollSinAction);
		}
		foreach (SkillInformationDisplay optionDisplay in _optionDisplays)
		{
			optionDisplay.SetFXAllowed(enabled: true);
		}
	}

	public void Initialize(List<LevelChoice> choices, UnityAction<int> onChoiceSelectedCallback = null, UnityAction<int> rerollSelection = null, UnityAction<int> rerollSinSelection = null, int costIncrease = 0, ESin sin = ESin.Invalid)
	{
		// Hides any pattern left from an earlier selection before the options are rebuilt.
		OnAbilityDeselected();
		for (int i = 0; i < choices.Count; i++)
		{
			// Choices beyond the number of displays are skipped; e.g. 4 choices with 3 displays
			// show the first three, though _levelChoices still stores all 4.
			if (_optionDisplays.Count <= i)
			{
				continue;
			}
			// Clears listeners from an earlier Initialize so repeated calls don't stack hover
			// handlers on the same element.
			UnsubscribeAll(_optionDisplays[i].gameObject);
			LevelChoice choice = choices[i];
			_optionDisplays[i].Initialize(choice);
			// Only new-weapon and weapon-upgrade choices can get a pattern hover; other choice
			// types get none.
			switch (choice)
			{
			case NewWeaponChoice newWeaponChoice:
				TrySubscribeHover(newWeaponChoice.Weapon.heroWeapon, _optionDisplays[i].gameObject);
				break;
			case WeaponUpgradeChoice weaponUpgradeChoice:
				TrySubscribeHover(weaponUpgradeChoice.Weapon, _optionDisplays[i].gameObject);
				break;
			}
		}
		// Hides displays past the choice count; e.g. 2 choices and 3 displays hides display index
		// 2.
		for (int j = choices.Count; j < _optionDisplays.Count; j++)
		{
			_optionDisplays[j].gameObject.SetActive(value: false);
		}
		_choiceSelected = onChoiceSelectedCallback;
		_levelChoices = choices;
		// Each reroll action is stored only when its button exists, so UnLock relinks only buttons
		// that are present.
		if (_rerollButton != null)
		{
			_rerollAction = rerollSelection;
			_rerollButton.Initialize(rerollSelection, costIncrease);
		}
		if (_rerollSinButton != null)
		{
			_rerollSinAction = rerollSinSelection;
			_rerollSinButton.Initialize(rerollSinSelection, costIncrease);
		}
		// A non-zero sin takes the header terms from that sin's data; otherwise the header shows
		// the current player character and both reroll buttons are disabled.
		if (sin != 0)
		{
			SinSCO sCOForSin = GameDataTouchpoint.Instance.GetSCOForSin(sin);
			if (_sinJob != null)
			{
				_sinJob.SetTerm(sCOForSin.SinJob.mTerm);
			}
			if (_sinName != null)
			{
				_sinName.SetTerm(sCOForSin.SinName.mTerm);
			}
		}
		else
		{
			// Falls back to character index 0 when no current character is recorded; the index
			// goes straight into PlayerCharactersInfo.
			if (!StatisticsHelper.TryGetInt("CurrentPlayerCharacter", out var value, isTracked: true))
			{
				value = 0;
			}
			if (_sinJob != null)
			{
				_sinJob.SetTerm(_playerCharacterList.PlayerCharactersInfo[value].CharacterJob.mTerm);
			}
			if (_sinName != null)
			{
				_sinName.SetTerm(_playerCharacterList.PlayerCharactersInfo[value].CharacterName.mTerm);
			}
			DisableButtons();
		}
		// With a single sin in the pool, the sin reroll is disabled whichever branch ran above.
		if (GameDataTouchpoint.Instance.GameData.SinPool.Count == 1)
		{
			DisableRerollSinButton();
		}
	}

	public LevelChoice GetLevelChoice(int choiceIndex)
	{
		if (_levelChoices.Count <= choiceIndex)
		{
			return null;
		}
		return _levelChoices[choiceIndex];
	}

	/// <summary>
	/// Does nothing when Initialize received no callback.
	/// </summary>
	public void OnChoiceSelected(int index)
	{
		_choiceSelected?.Invoke(index);
	}

	private void DisableButtons()
	{
		DisableRerollButton();
		DisableRerollSinButton();
	}

	/// <summary>
	/// Disables interaction on the button and tints each listed text and icon with _disabledColor.
	/// </summary>
	private void DisableRerollButton()
	{
		if (_rerollButton != null)
		{
			_rerollButton.LinkedButton.Interactable = false;
		}
		foreach (TMP_Text rerollText in _rerollTexts)
		{
			rerollText.color = _disabledColor;
		}
		foreach (Image rerollIcon in _rerollIcons)
		{
			rerollIcon.color = _disabledColor;
		}
	}

	private void DisableRerollSinButton()
	{
		if (_rerollSinButton != null)
		{
			_rerollSinButton.LinkedButton.Interactable = false;
		}
		foreach (TMP_Text rerollSinText in _rerollSinTexts)
		{
			rerollSinText.color = _disabledColor;
		}
		foreach (Image rerollSinIcon in _rerollSinIcons)
		{
			rerollSinIcon.color = _disabledColor;
		}
	}

	private void TrySubscribeHover(PlayerActive playerActive, GameObject choiceButton)
	{
		// Only weapons carrying the Ability flag get a pattern, and only when the option object
		// has a UIElement. With _alwaysOn the pattern is drawn at once instead of on select, and
		// no select or deselect listeners are added.
		if (playerActive.WeaponTags.HasFlag(EPlayerWeaponTags.Ability) && choiceButton.TryGetComponent<UIElement>(out var result))
		{
			_selectAction = delegate
			{
				OnAbilitySelected(playerActive);
			};
			if (!_alwaysOn)
			{
				result.OnSelected.AddListener(_selectAction);
				result.OnDeselected.AddListener(OnAbilityDeselected);
			}
			else
			{
				_patternDisplay.InitializePattern(playerActive);
			}
		}
	}

	private void OnAbilitySelected(PlayerActive playerActive)
	{
		if (_patternDisplay != null)
		{
			_patternDisplay.InitializePattern(playerActive);
		}
	}

	private void OnAbilityDeselected()
	{
		if (_patternDisplay != null)
		{
			// Deselecting hides the whole pattern display object rather than clearing its content.
			_patternDisplay.gameObject.SetActive(value: false);
		}
	}

	/// <summary>
	/// Removes all runtime-added listeners on the element's select and deselect events, including
	/// any added outside this class.
	/// </summary>
	private void UnsubscribeAll(GameObject choiceButton)
	{
		if (choiceButton.TryGetComponent<UIElement>(out var result))
		{
			result.OnSelected.RemoveAllListeners();
			result.OnDeselected.RemoveAllListeners();
		}
	}
}
