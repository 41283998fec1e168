/*
 * On death, picks at most one entry from a weighted list and spawns it without a further chance
 * roll. An entry gets a bonus stat added to its chance when its drop type matches the stored
 * character index, and is then scaled by a luck multiplier if it uses luck. Player stats are
 * fetched in Start, or on the first death if Start could not, and the multiplier is recomputed
 * whenever luck changes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Health))]
public class SpawnMetaDropOnDeath : SpawnOnDeath
{
	[SerializeField] private List<LuckDropData> _data = new List<LuckDropData>();

	private PlayerCharacterStats _playerStats;
	private float _currentLuck;
	private float _chanceMultiplier = 1f;

	private const float FULL_AMOUNT = 1f;
	private const float PERCENT_CONVERSION = 0.01f;
	private const float PERCENT_100 = 100f;
	private const float LUCK_MODIFIER = 0.3f;

	private void Start()
	{
		if (Hero.Instance != null)
		{
			_playerStats = Hero.Instance.PlayerStats;
			_playerStats.OnStatChanged += OnStatChanged;

			_currentLuck = _playerStats.GetBuffedStat(ECharacterStatType.Luck).GetAmount();
			// Luck 100 gives 1.0 and luck 150 gives 1 + 50 * 0.01 * 0.3 = 1.15; luck below 100
			// lowers the multiplier.
			_chanceMultiplier = FULL_AMOUNT + (_currentLuck - PERCENT_100) * PERCENT_CONVERSION * LUCK_MODIFIER;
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
			_currentLuck = _playerStats.GetBuffedStat(type).GetAmount();
			_chanceMultiplier = FULL_AMOUNT + (_currentLuck - PERCENT_100) * PERCENT_CONVERSION * LUCK_MODIFIER;
		}
	}

	public override void SpawnDrop(GameObject lastOrigin)
	{
		if (_playerStats == null && Hero.Instance != null)
		{
			_playerStats = Hero.Instance.PlayerStats;
			_playerStats.OnStatChanged += OnStatChanged;

			_currentLuck = _playerStats.GetBuffedStat(ECharacterStatType.Luck).GetAmount();
			_chanceMultiplier = FULL_AMOUNT + (_currentLuck - PERCENT_100) * PERCENT_CONVERSION * LUCK_MODIFIER;
		}

		DropData drop = GetMetaDrop();

		if (drop != null)
		{
			DropSpawner.Instance.SpawnWithoutChance(transform.position, drop);
		}
	}

	private DropData GetMetaDrop()
	{
		int currentPlayerIndex;
		if (!StatisticsHelper.TryGetInt("CurrentPlayerCharacter", out currentPlayerIndex))
		{
			// Index 0 is used when no character index is stored.
			currentPlayerIndex = 0;
		}
		float extraRate = _playerStats.GetBuffedStat(ECharacterStatType.PreferredMetaDropRateBonus).GetAmount();

        // The same adjustment is repeated in the Find below, and the two must match or the
        // selection drifts from the computed total.
        float totalDropRate = _data.Sum((drop) =>
        {
            float spawnChance = drop.SpawnChance;
            switch (drop.DropType)
            {
                case EDropType.BassExtract: if (currentPlayerIndex == 2) { spawnChance += extraRate; } break;
                case EDropType.ScreamEssence: if (currentPlayerIndex == 1) { spawnChance += extraRate; } break;
                case EDropType.ShreddingOil: if (currentPlayerIndex == 0) { spawnChance += extraRate; } break;
            }

            if (drop.UsesLuck)
			{
				spawnChance *= _chanceMultiplier;
			}

			return spawnChance;
		});

		//This is here in case the sum of the drop chances is lower than 1, preventing odd results with the calculation below
		float remainder = FULL_AMOUNT - totalDropRate;

        float selectedChance = Random.Range(0f, FULL_AMOUNT);
		// Shifting by the remainder maps the roll into [total - 1, total], and anything at or
		// below zero means no drop. With a total of 0.4, a roll of 0.5 becomes -0.1 and returns
		// null, while 0.7 becomes 0.3. When the total exceeds 1, the shifted roll is always
		// positive, so this check never skips the drop.
		selectedChance -= remainder;
        if (selectedChance <= 0f)
        {
            return null;
        }

        return _data.Find((drop) =>
		{
            float spawnChance = drop.SpawnChance;
            switch (drop.DropType)
            {
                case EDropType.BassExtract: if (currentPlayerIndex == 2) { spawnChance += extraRate; } break;
                case EDropType.ScreamEssence: if (currentPlayerIndex == 1) { spawnChance += extraRate; } break;
                case EDropType.ShreddingOil: if (currentPlayerIndex == 0) { spawnChance += extraRate; } break;
            }

            if (drop.UsesLuck)
			{
				spawnChance *= _chanceMultiplier;
			}

			// Subtracts each adjusted chance in list order and returns the first entry that brings
			// the shifted roll to zero or below.
			selectedChance -= spawnChance;
			return selectedChance <= 0;
		});
	}
}
