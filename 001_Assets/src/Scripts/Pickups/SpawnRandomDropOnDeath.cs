/*
 * On death, picks one entry from a weighted list and spawns it without a further chance roll.
 * Entries that use luck have their weight multiplied by luck as a fraction of 100.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Health))]
public class SpawnRandomDropOnDeath : SpawnOnDeath
{
	[SerializeField] private List<LuckDropData> _data = new List<LuckDropData>();

	private PlayerCharacterStats _playerStats;
	private float _currentLuck;

	private const float PERCENT_CONVERSION = 0.01f;

	private void Start()
	{
		if (Hero.Instance != null)
		{
			_playerStats = Hero.Instance.PlayerStats;
			_playerStats.OnStatChanged += OnStatChanged;

			// Luck 150 becomes 1.5, so luck-based weights grow by half.
			_currentLuck = _playerStats.GetBuffedStat(ECharacterStatType.Luck).GetAmount() * PERCENT_CONVERSION;
		}
	}

	protected void OnDestroy()
	{
		if (_playerStats != null)
		{
			_playerStats.OnStatChanged -= OnStatChanged;
		}
	}

	private void OnStatChanged(ECharacterStatType type)
	{
		if (type == ECharacterStatType.Luck)
		{
			_currentLuck = _playerStats.GetBuffedStat(type).GetAmount() * PERCENT_CONVERSION;
		}
	}

	public override void SpawnDrop(GameObject lastOrigin)
	{
		if (_playerStats == null && Hero.Instance != null)
		{
			_playerStats = Hero.Instance.PlayerStats;
			_playerStats.OnStatChanged += OnStatChanged;

			_currentLuck = _playerStats.GetBuffedStat(ECharacterStatType.Luck).GetAmount() * PERCENT_CONVERSION;
		}

		DropSpawner.Instance.SpawnWithoutChance(transform.position, GetRandomDrop());
	}

	private DropData GetRandomDrop()
	{
		float totalDropRate = _data.Sum((drop) =>
		{
			return drop.UsesLuck ? _currentLuck * drop.SpawnChance : drop.SpawnChance;
		});

		// Example: weights 2 and 1, with luck 1.5 applied to the second, give a total of 3.5. A
		// roll of 2.5 passes the first entry and ends on the second. An empty list gives a total
		// of 0, and Find then returns null.
		float selectedChance = Random.Range(0f, totalDropRate);

		return _data.Find((drop) =>
		{
			selectedChance -= drop.UsesLuck ? _currentLuck * drop.SpawnChance : drop.SpawnChance;
			return selectedChance <= 0f;
		});
	}
}
