/*
 * Grants stacking stat buffs for each enemy kill, up to a cap, and sheds stacks when the hero is
 * hit or stops killing for too long. ActivatePassive subscribes to kill and damage events and
 * calls CalculateBuffs, which turns each listed stat's full upgrade into one per-stack share
 * stored in _upgrades. AddBuff applies one share per kill, and RemoveBuff applies inverted shares
 * for half the stacks. Update runs the idle countdown that each kill restarts, and it records time
 * spent at the cap in the run stats. A rarity change rebuilds the shares and reapplies the same
 * stack count.
 */
using System.Collections.Generic;
using FMODUnity;
using I2.Loc;
using Peldedex;
using Peldedex.Logs;
using UnityEngine;

public class StAngerPassive : StackingPlayerPassive
{
	[SerializeField]
	private int _maxApplicationCount = 10;
	[SerializeField]
	private List<ECharacterStatType> _statsToTryBuff = new List<ECharacterStatType> { ECharacterStatType.MovementSpeed };
	[SerializeField]
	private float _idleTimeAllowed = 0.2f;
	[SerializeField]
	private LocalizedString _displayHeader = null;

	[Header("SFX parameters")]
	[SerializeField]
	protected EventReference _onReachMaxStacksSFX;

	/// <summary>
	/// Seconds left before the kill streak lapses. It is refilled to _idleTimeAllowed on every kill
	/// and only counts down while positive.
	/// </summary>
	private float _remainingIdleTime = 0f;
	/// <summary>
	/// Stacks currently applied to the player, from 0 to _maxApplicationCount.
	/// </summary>
	private int _currentApplications = 0;
	private PlayerCharacterStats _playerStats = null;
	/// <summary>
	/// Holds one per-stack upgrade for each stat whose source upgrade had a positive base or
	/// additive multiplier amount.
	/// </summary>
	private Dictionary<ECharacterStatType, BaseStatUpgrade> _upgrades = new Dictionary<ECharacterStatType, BaseStatUpgrade>();

	private RunStatTracker _runStatTracker;

	protected override void Awake()
	{
		base.Awake();
		_runStatTracker = GameDataTouchpoint.Instance.RunStats;
	}

	private void Update()
	{
		if(_remainingIdleTime > 0f)
		{
			_remainingIdleTime -= Time.deltaTime;
			// Reports the fraction of the idle window still left; for example, 0.1 of 0.2 seconds
			// gives 0.5.
			OnActivityChanged?.Invoke(_remainingIdleTime / _idleTimeAllowed);

			if (_remainingIdleTime <= 0f)
			{
				// After the lapse the timer stays at or below zero, so stacks are shed once and
				// not again until the next kill restarts it.
				RemoveBuff(0, false, EStatusType.None, null);
				return;
			}
		}

		// Adds the seconds spent at full stacks to the run statistics.
		if(_currentApplications >= _maxApplicationCount && _runStatTracker != null)
        {
			_runStatTracker.AddFloat("StAngerMaxTime", Time.deltaTime);
		}
	}
	private void OnDestroy()
	{
		if(Hero.Instance != null)
		{
			Hero.Instance.HeroHealth.OnDamaged -= RemoveBuff;
		}

		if(EnemySpawner.Instance != null)
		{
			EnemySpawner.Instance.OnEnemyKilled -= AddBuff;
		}

		OnRarityChanged -= RarityChanged;
	}

	public override void ActivatePassive()
	{
		if (Hero.Instance != null)
		{
			Hero.Instance.HeroHealth.OnDamaged += RemoveBuff;
			_playerStats = Hero.Instance.PlayerStats;
		}

		if(EnemySpawner.Instance != null)
		{
			EnemySpawner.Instance.OnEnemyKilled += AddBuff;
		}

		CalculateBuffs();

		OnRarityChanged += RarityChanged;
		IsActive = true;
	}
	public override void DeactivatePassive()
	{
		IsActive = false;
		if(Hero.Instance != null)
		{
			Hero.Instance.HeroHealth.OnDamaged -= RemoveBuff;
		}

		if (EnemySpawner.Instance != null)
		{
			EnemySpawner.Instance.OnEnemyKilled -= AddBuff;
		}

		// Each RemoveBuff call removes half the stacks, rounded up, so the loop reaches zero: 7
		// becomes 3, then 1, then 0.
		do
		{
			RemoveBuff(0, false, EStatusType.None, null);
		}
		while (_currentApplications > 0);
		OnRarityChanged -= RarityChanged;
	}

	private void RarityChanged(ERarity oldRarity, ERarity newRarity)
    {
		// Kept so the same number of stacks can be rebuilt with the per-stack amounts of the new
		// rarity.
		int applications = _currentApplications;
		while (_currentApplications > 0)
		{
			RemoveBuff(0, false, EStatusType.None, null);
		}

		CalculateBuffs();

		for (int i = 0; i < applications; i++)
		{
			foreach (KeyValuePair<ECharacterStatType, BaseStatUpgrade> pair in _upgrades)
			{
				if (_playerStats != null)
				{
					_playerStats.UpdateStaticStatBuff(pair.Key, pair.Value);
				}
			}
		}

		// RemoveBuff lowered the count while stripping stacks, and the reapply loop does not raise
		// it, so the count is restored here.
		_currentApplications = applications;
		OnStackCountChanged?.Invoke(_currentApplications);
	}

	private void AddBuff(Enemy enemy)
	{
		// Any kill refreshes the idle window, even at the cap, which keeps the existing stacks
		// alive.
		_remainingIdleTime = _idleTimeAllowed;
		if(_currentApplications >= _maxApplicationCount)
        {
			return;
        }

		_currentApplications++;
		OnStackCountChanged?.Invoke(_currentApplications);

		if (_currentApplications == _maxApplicationCount)
		{
			if (!_onReachMaxStacksSFX.IsNull)
			{
				RuntimeManager.PlayOneShot(_onReachMaxStacksSFX, transform.position);
			}
		}

		foreach (KeyValuePair<ECharacterStatType, BaseStatUpgrade> pair in _upgrades)
		{
			if (_playerStats != null)
			{
				_playerStats.UpdateStaticStatBuff(pair.Key, pair.Value);
			}
		}

		OnActivityChanged?.Invoke(1f);
		OnUse?.Invoke(null, Hero.Instance.transform.position, Quaternion.identity);
	}

	private void CalculateBuffs()
	{
		_upgrades.Clear();

		if (_maxApplicationCount <= 0)
		{
			Log.PostError("St anger has no application count.");
			return;
		}

		foreach (ECharacterStatType stat in _statsToTryBuff)
		{
			EWeaponStatType weaponStatType = stat == ECharacterStatType.MovementSpeed ? EWeaponStatType.Movement : PlayerSkills.CharacterToWeaponStat(stat);

			BaseStatUpgrade statUpgrade = _stats.GetBuffedStat(weaponStatType).GetStatUpgrade();
			if(statUpgrade.BaseAmount > 0 || statUpgrade.AdditiveMultiplyAmount > 0)
			{
				if(statUpgrade.BaseAmount > 0)
				{
					// The delta turns the full amount into one stack's share; with a base of 20
					// and 10 stacks it adds 2 - 20 = -18, leaving 2.
					statUpgrade.UpdateAmount(EValueScalingMethod.Additive, (statUpgrade.BaseAmount / _maxApplicationCount) - statUpgrade.BaseAmount, true);
				}
				else if(statUpgrade.AdditiveMultiplyAmount > 0)
				{
					statUpgrade.UpdateAmount(EValueScalingMethod.AddedMultiplicative, (statUpgrade.AdditiveMultiplyAmount / _maxApplicationCount) - statUpgrade.AdditiveMultiplyAmount, true);
				}

				if(_upgrades.ContainsKey(stat))
				{
					_upgrades[stat] = statUpgrade;
				}
				else
				{
					_upgrades.Add(stat, statUpgrade);
				}
			}
		}
	}
	private void RemoveBuff(float damage, bool crit, EStatusType statusType, GameObject origin)
	{
		OnActivityChanged?.Invoke(0f);

		// Removes half the stacks, rounded up: 5 stacks gives 3 removed and 2 kept, 1 gives 1
		// removed, and 0 gives none.
		int finalValue = Mathf.CeilToInt(_currentApplications / 2f);

		if(_currentApplications != 0)
		{
			foreach (KeyValuePair<ECharacterStatType, BaseStatUpgrade> upgrade in _upgrades)
			{
				BaseStatUpgrade invertedUpgrade = upgrade.Value.GetInverted();
				if (upgrade.Value.BaseAmount > 0)
				{
					// Adding finalValue - 1 more copies lets one inverted upgrade undo finalValue
					// stacks; for example, -2 per stack over 3 stacks gives -2 + 2 × -2 = -6.
					invertedUpgrade.UpdateAmount(EValueScalingMethod.Additive, (finalValue - 1) * invertedUpgrade.BaseAmount, true);
				}
				else if (upgrade.Value.AdditiveMultiplyAmount > 0)
				{
					invertedUpgrade.UpdateAmount(EValueScalingMethod.AddedMultiplicative, (finalValue - 1) * invertedUpgrade.AdditiveMultiplyAmount, true);
				}
				else if (upgrade.Value.MultiplyAmount != 1)
				{
					invertedUpgrade.UpdateAmount(EValueScalingMethod.Multiplicative, Mathf.Pow(invertedUpgrade.AdditiveMultiplyAmount, finalValue - 1) * invertedUpgrade.AdditiveMultiplyAmount, true);
				}

				if (_playerStats != null)
				{
					_playerStats.UpdateStaticStatBuff(upgrade.Key, invertedUpgrade);
				}
			}
		}

		_currentApplications -= finalValue;
		OnStackCountChanged?.Invoke(_currentApplications);
	}

	public override string GetStatsDescription(bool applyPlayerStats = true, ERarity rarity = ERarity.Common)
	{
		string result = base.GetStatsDescription(applyPlayerStats, rarity);

		// The coloured header line is added in front only when a localisation term is set.
		if(!string.IsNullOrEmpty(_displayHeader.mTerm))
		{
			result = StringHelper.AddColor(_displayHeader.ToString(), "#43d18d") + "\n" + result;
		}
		return result;
	}

	public override int GetStackCount()
	{
		return _currentApplications;
	}
}
