/*
 * Reroll button whose cost is a base amount plus a per-use increase. Initialize or ReLink supplies
 * the callback, which receives that cost when the button is pressed. The button is interactable
 * only while the hero's reroll stat covers the cost and a callback is set. This is checked again
 * whenever that stat changes, and Unlink clears the callback without repeating the check.
 */
using Peldedex.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(UIButton))]
public class RerollButton : MonoBehaviour
{
	[SerializeField]
	private int _requiredAmountToActivate = 1;

	[SerializeField]
	private TMP_Text _text;

	private UIButton _linkedButton;

	private UnityAction<int> _onClickAction;

	private PlayerCharacterStats _playerStats;

	private int _costIncrease;

	public UIButton LinkedButton => _linkedButton;

	private void Awake()
	{
		_linkedButton = GetComponent<UIButton>();
		_linkedButton.OnPressed.AddListener(OnPressed);
		// Stays disabled until Initialize runs the first stat check.
		_linkedButton.Interactable = false;
		if (_text != null)
		{
			_text.SetText((_requiredAmountToActivate + _costIncrease).ToString(StringHelper.Culture));
		}
		_playerStats = Hero.Instance.PlayerStats;
		_playerStats.OnStatChanged += OnStatChanged;
	}

	private void OnDestroy()
	{
		_linkedButton.OnPressed.RemoveListener(OnPressed);
		if (_playerStats != null)
		{
			_playerStats.OnStatChanged -= OnStatChanged;
			_playerStats = null;
		}
	}

	public void Unlink()
	{
		_onClickAction = null;
	}

	public void ReLink(UnityAction<int> linkAction)
	{
		_onClickAction = linkAction;
	}

	private void OnPressed()
	{
		// Does nothing while unlinked.
		_onClickAction?.Invoke(_requiredAmountToActivate + _costIncrease);
	}

	public void Initialize(UnityAction<int> onClickAction, int costIncrease = 0)
	{
		_onClickAction = onClickAction;
		_costIncrease = costIncrease;
		if (_text != null)
		{
			_text.SetText((_requiredAmountToActivate + _costIncrease).ToString(StringHelper.Culture));
		}
		// Calling the stat handler directly makes interactability reflect the new cost and
		// callback at once.
		OnStatChanged(ECharacterStatType.LevelUpRerolls);
	}

	private void OnStatChanged(ECharacterStatType type)
	{
		if (type == ECharacterStatType.LevelUpRerolls)
		{
			// e.g. with a base of 1 and an increase of 2 the cost is 3, so the button is enabled
			// only while the buffed rerolls are at least 3 and a callback exists.
			_linkedButton.Interactable = _playerStats != null && _playerStats.GetBuffedStat(ECharacterStatType.LevelUpRerolls).GetAmount() >= (float)(_requiredAmountToActivate + _costIncrease) && _onClickAction != null;
			if (_text != null)
			{
				_text.SetText((_requiredAmountToActivate + _costIncrease).ToString(StringHelper.Culture));
			}
		}
	}
}
