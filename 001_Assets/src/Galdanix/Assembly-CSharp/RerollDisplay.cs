/*
 * Shows the hero's buffed level-up reroll count as text. The text is set once in Start and
 * refreshed whenever the stats report a change to that stat.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TMP_Text))]
public class RerollDisplay : MonoBehaviour
{
	private TMP_Text _text;

	private PlayerCharacterStats _playerStats;

	private void Start()
	{
		_text = GetComponent<TMP_Text>();
		_playerStats = Hero.Instance.PlayerStats;
		_playerStats.OnStatChanged += OnStatChanged;
		_text.SetText(_playerStats.GetBuffedStat(ECharacterStatType.LevelUpRerolls).GetAmount().ToString());
	}

	private void OnDestroy()
	{
		if (_playerStats != null)
		{
			_playerStats.OnStatChanged -= OnStatChanged;
		}
	}

	private void OnStatChanged(ECharacterStatType type)
	{
		// Changes to other stat types are ignored.
		if (type == ECharacterStatType.LevelUpRerolls && _text != null)
		{
			_text.SetText(_playerStats.GetBuffedStat(ECharacterStatType.LevelUpRerolls).GetAmount().ToString());
		}
	}
}
