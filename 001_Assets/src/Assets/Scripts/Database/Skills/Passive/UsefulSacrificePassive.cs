/*
 * Gives failed drops a second chance: when a listed drop type fails its spawn roll, this rolls the
 * activation chance stat and, on success, spawns a currency drop at the same spot. The drop's size
 * and value range follow the current rarity and are refreshed on activation and on every rarity
 * change.
 */
using System.Collections.Generic;
using I2.Loc;
using Peldedex;
using UnityEngine;

public class UsefulSacrificePassive : PlayerPassive
{
	[SerializeField]
	private List<EDropType> _relatedDrop = new List<EDropType>();
	[SerializeField]
	private Dictionary<ERarity, Vector2Int> _currencyAmountPerRarity = new Dictionary<ERarity, Vector2Int>();
	[SerializeField]
	private DropDataInt _dropData;
	[SerializeField]
	private LocalizedString _currencyIncrease = null;
	[SerializeField]
	private LocalizedString _currencyDecrease = null;

	private const float PERCENT_100 = 100f;
	private const int CURRENCY_MEDIUM_SIZE_AMOUNT = 5;
	private const int CURRENCY_LARGE_SIZE_AMOUNT = 20;

	public override int GetProgress()
	{
		return 1;
	}
    public override void ChangeRarity(ERarity newRarity)
	{
		// Setting the same rarity again changes nothing.
		if(Rarity == newRarity)
        {
			return;
        }

		// The drop data is matched to the new rarity before the base class handles the change.
		MatchDropValueToRarity(newRarity);

		base.ChangeRarity(newRarity);
	}

	private void MatchDropValueToRarity(ERarity newRarity)
    {
		// A rarity with no entry leaves the drop data as it was.
		if(!_currencyAmountPerRarity.ContainsKey(newRarity))
        {
			return;
        }

		// Size is picked from the minimum amount: at least 20 is large, at least 5 is medium, and
		// anything else is small. For example, (8, 12) gives a medium drop worth 8 to 12.
		if(_currencyAmountPerRarity[newRarity].x >= CURRENCY_LARGE_SIZE_AMOUNT)
        {
			_dropData.DropType = EDropType.CurrencyLarge;
		}
		else if(_currencyAmountPerRarity[newRarity].x >= CURRENCY_MEDIUM_SIZE_AMOUNT)
        {
			_dropData.DropType = EDropType.CurrencyMedium;
		}
        else
        {
			_dropData.DropType = EDropType.CurrencySmall;
		}

		_dropData.SetMinValue(_currencyAmountPerRarity[newRarity].x);
		_dropData.SetMaxValue(_currencyAmountPerRarity[newRarity].y);
	}

	public override void ActivatePassive()
	{
		OnActivityChanged?.Invoke(1f);
		IsActive = true;

		if (DropSpawner.Instance != null)
		{
			DropSpawner.Instance.OnDropSpawnChanceFailed += OnSpawnFailed;
		}
		MatchDropValueToRarity(Rarity);
	}

	public override void DeactivatePassive()
	{
		IsActive = false;
		if (DropSpawner.Instance != null)
		{
			DropSpawner.Instance.OnDropSpawnChanceFailed -= OnSpawnFailed;
		}
	}

	/// <summary>
	/// Returns the boss during a boss fight, otherwise a random spawned enemy, or null when no
	/// enemies exist.
	/// </summary>
	protected Transform GetTarget()
	{
		if (BossSpawner.Instance.IsInFight)
		{
			return BossSpawner.Instance.CurrentBoss;
		}

		if (EnemySpawner.Instance.SpawnedEnemies.Count == 0)
		{
			return null;
		}

        // The integer overload of Random.Range excludes the upper bound, so the index always fits
        // the list.
        int index = Random.Range(0, EnemySpawner.Instance.SpawnedEnemies.Count);

        return EnemySpawner.Instance.SpawnedEnemies[index];
	}
	private void OnSpawnFailed(EDropType dropType, Vector2 position)
	{
		if (_relatedDrop == null || !_relatedDrop.Contains(dropType))
		{
			return;
		}
		float chance = _stats.GetBuffedStat(EWeaponStatType.ActivationChance).GetAmount();
		// The chance is a percentage; with 25, the float roll from 0 to 100 passes about a quarter
		// of the time.
		if (Random.Range(0, PERCENT_100) <= chance)
		{
			OnUse?.Invoke(null, position, Quaternion.identity);
			// Spawns through the method that skips the chance roll, using the rarity-matched drop
			// data.
			DropSpawner.Instance.SpawnWithoutChance(position, _dropData);
		}
	}

	public override string GetUpgradeDescription(ERarity newRarity, ERarity oldRarity)
	{
		string result = base.GetUpgradeDescription(newRarity, oldRarity);

		// Both rarities need an entry before the comparison can run.
		if (!_currencyAmountPerRarity.ContainsKey(newRarity) || !_currencyAmountPerRarity.ContainsKey(oldRarity))
        {
			return result;
        }

		// Ranges are compared by the squared length of (min, max): (5, 10) gives 125 and (8, 12)
		// gives 208, so that change counts as an increase. Equal values add no line.
		if (!string.IsNullOrEmpty(_currencyIncrease.mTerm) && _currencyAmountPerRarity[newRarity].sqrMagnitude > _currencyAmountPerRarity[oldRarity].sqrMagnitude)
		{
			result += StringHelper.AddColor(_currencyIncrease.ToString(), "#43d18d") + "\n";
		}
		else if (!string.IsNullOrEmpty(_currencyDecrease.mTerm) && _currencyAmountPerRarity[newRarity].sqrMagnitude < _currencyAmountPerRarity[oldRarity].sqrMagnitude)
		{
			result += StringHelper.AddColor(_currencyDecrease.ToString(), "#d73737") + "\n";
		}

		return result;
	}
}
