/*
 * Grants stacking stat buffs over time while the hero keeps moving, and strips all of them when
 * the hero is damaged or stays idle past a short grace period. ActivatePassive reads the hit
 * interval stat as the spacing between stacks, builds per-stack upgrades with CalculateBuffs, and
 * subscribes to damage and movement-state events. Update counts down to each next stack and
 * applies one share of every upgrade per stack until the cap. OnMovementStateChanged starts or
 * cancels the idle grace timer that Update watches. RemoveBuffs undoes every stack with one
 * inverted upgrade per stat and restarts the interval, while GetStatsDescription builds tooltip
 * lines for each buffed stat and can preview another rarity.
 */
using System.Collections.Generic;
using FMODUnity;
using I2.Loc;
using Peldedex;
using Peldedex.Logs;
using UnityEngine;

public class TerminalVelocityPassive : StackingPlayerPassive
{
	[SerializeField]
	private int _maxApplicationCount = 10;
	[SerializeField]
	private List<ECharacterStatType> _statsToTryBuff = new List<ECharacterStatType> { ECharacterStatType.MovementSpeed };
	[SerializeField]
	private LocalizedString _displayHeader = null;
	[SerializeField]
	private float _idleTimeAllowed = 0.2f;

	[Header("SFX parameters")]
	[SerializeField]
	protected EventReference _onReachMaxSpeedSFX;

	private int _currentApplications = 0;
	/// <summary>
	/// The cap, copied from _maxApplicationCount each time CalculateBuffs runs.
	/// </summary>
	private int _maxAmountOfApplications = 0;
	/// <summary>
	/// Spacing between stacks. DeactivatePassive sets it to -1, which stops Update from stacking.
	/// </summary>
	private BeatSecondVariable _applicationInterval = new BeatSecondVariable(0, true);
	/// <summary>
	/// Countdown to the next stack. It is left negative once the cap is reached, so stacking halts
	/// until RemoveBuffs refills it.
	/// </summary>
	private float _timeToNextApplication = 0;
	/// <summary>
	/// Idle grace countdown. A value of -1 means the hero is not idle, and a positive value means
	/// the hero went idle and the stacks are about to lapse.
	/// </summary>
	private float _remainingIdleTime = 0f;
	private HeroMovement _movement = null;
	private PlayerCharacterStats _playerStats = null;
	private Dictionary<ECharacterStatType, BaseStatUpgrade> _upgrades = new Dictionary<ECharacterStatType, BaseStatUpgrade>();

	private void OnDestroy()
	{
		if (Hero.Instance != null)
		{
			Hero.Instance.HeroHealth.OnDamaged -= RemoveBuff;
			if (_movement != null)
			{
				_movement.OnMovementStateChanged -= OnMovementStateChanged;
			}
		}

		OnRarityChanged -= RarityChanged;
	}

    private void Update()
    {
        // While the grace period runs, stacking continues as normal; only after it lapses does the
        // idle check below stop progress.
        if (_remainingIdleTime > 0f)
        {
            _remainingIdleTime -= Time.deltaTime;

            if (_remainingIdleTime <= 0f)
            {
                // Clears every stack. The timer is left at or below zero, so on later idle frames
                // the branch below returns early instead.
                RemoveBuff(0, false, EStatusType.None, null);
                return;
            }
        }
        else if (_movement != null)
        {
            if (_movement.MoveState == MovementState.Idle)
            {
                return;
            }
        }

        if (_applicationInterval > 0 && _timeToNextApplication > 0)
		{
			_timeToNextApplication -= Time.deltaTime;

			// The overshoot is kept: adding the interval to the negative remainder keeps stacks on
			// schedule, so -0.02 plus 0.5 gives 0.48.
			if(_timeToNextApplication < 0)
			{
				ApplyAllBuffs();
				OnUse?.Invoke(null, Hero.Instance.transform.position, Quaternion.identity);

                _currentApplications++;
				OnStackCountChanged?.Invoke(_currentApplications);
                // At the cap the interval is not added back, so the countdown stays negative and
                // the outer check stops further stacks.
                if (_maxAmountOfApplications > _currentApplications)
				{
					_timeToNextApplication += _applicationInterval.GetSeconds();
				}
				else
				{
					if(!_onReachMaxSpeedSFX.IsNull)
					{
						RuntimeManager.PlayOneShot(_onReachMaxSpeedSFX, transform.position);
					}
				}
			}

			if (_applicationInterval != 0)
			{
				BeatSecondVariable fullCooldown = _applicationInterval.GetSeconds();

				// Reports progress through the current interval; for example, 0.2 left of 0.5
				// gives 0.6.
				OnActivityChanged?.Invoke((float)(fullCooldown - _timeToNextApplication) / (float)fullCooldown);
			}
		}
	}
	private void RarityChanged(ERarity oldRarity, ERarity newRarity)
	{
		// The interval is only refreshed while active, since DeactivatePassive leaves it at -1.
		if(_applicationInterval > 0)
		{
			_applicationInterval = new BeatSecondVariable(_stats.GetBuffedStat(EWeaponStatType.HitInterval).GetAmount(), true);
		}
		RemoveBuffs();
		CalculateBuffs();
		for (int i = 0; i < _currentApplications; i++)
		{
			ApplyAllBuffs();
		}
	}

	private void CalculateBuffs()
	{
		_maxAmountOfApplications = _maxApplicationCount;
		_upgrades.Clear();

		if(_maxApplicationCount <= 0)
		{
			Log.PostError("Terminalvelocity has no application count.");
			return;
		}

		foreach (ECharacterStatType stat in _statsToTryBuff)
		{
			EWeaponStatType weaponStatType = stat == ECharacterStatType.MovementSpeed ? EWeaponStatType.Movement : PlayerSkills.CharacterToWeaponStat(stat);

			BaseStatUpgrade statUpgrade = _stats.GetBuffedStat(weaponStatType).GetStatUpgrade();
			if (statUpgrade.BaseAmount > 0 || statUpgrade.AdditiveMultiplyAmount > 0)
			{
				if (statUpgrade.BaseAmount > 0)
				{
					// Splits the amount per stack as elsewhere: a base of 20 over 10 stacks adds 2
					// - 20 = -18, leaving 2 per stack.
					statUpgrade.UpdateAmount(EValueScalingMethod.Additive, (statUpgrade.BaseAmount / _maxApplicationCount) - statUpgrade.BaseAmount, true);
				}
				else if (statUpgrade.AdditiveMultiplyAmount > 0)
				{
					statUpgrade.UpdateAmount(EValueScalingMethod.AddedMultiplicative, (statUpgrade.AdditiveMultiplyAmount / _maxApplicationCount) - statUpgrade.AdditiveMultiplyAmount, true);
				}

				if (_upgrades.ContainsKey(stat))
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

	/// <summary>
	/// Adds one stack's worth of every per-stack upgrade to the player's stats.
	/// </summary>
	private void ApplyAllBuffs()
	{
		foreach (KeyValuePair<ECharacterStatType, BaseStatUpgrade> pair in _upgrades)
		{
			if (_playerStats != null)
			{
				_playerStats.UpdateStaticStatBuff(pair.Key, pair.Value);
			}
		}
	}

	public override void ActivatePassive()
	{
		IsActive = true;
		if (Hero.Instance != null)
		{
			Hero.Instance.HeroHealth.OnDamaged += RemoveBuff;
			_movement = Hero.Instance.HeroMovement;
			_movement.OnMovementStateChanged += OnMovementStateChanged;
			_playerStats = Hero.Instance.PlayerStats;
        }

		OnRarityChanged += RarityChanged;
		// The interval must be read before the countdown below is set from it.
		_applicationInterval = new BeatSecondVariable(_stats.GetBuffedStat(EWeaponStatType.HitInterval).GetAmount(), true);

		CalculateBuffs();

		_timeToNextApplication = _applicationInterval.GetSeconds();
		// Starts with the idle grace timer off, so Update stacks only while the movement state is
		// not idle.
		_remainingIdleTime = -1f;
	}

	private void OnMovementStateChanged(MovementState oldState, MovementState newState)
	{
		// Going idle starts the grace countdown and leaving idle cancels it; a change between two
		// non-idle states leaves it as it is.
		if(newState == MovementState.Idle)
		{
			_remainingIdleTime = _idleTimeAllowed;
		}
		else if(oldState == MovementState.Idle)
		{
			_remainingIdleTime = -1f;
		}
	}

	public override void DeactivatePassive()
	{
		IsActive = false;
		if (Hero.Instance != null)
		{
			Hero.Instance.HeroHealth.OnDamaged -= RemoveBuff;
			if(_movement != null)
			{
				_movement.OnMovementStateChanged -= OnMovementStateChanged;
			}
		}

        RemoveBuff(0, false, EStatusType.None, null);

		_timeToNextApplication = -1f;
		_applicationInterval = new BeatSecondVariable(-1, true);
		OnRarityChanged -= RarityChanged;
	}

	/// <summary>
	/// Matches the damage event's signature. The damage details are ignored, and every stack is
	/// removed.
	/// </summary>
	private void RemoveBuff(float amount, bool crit, EStatusType status, GameObject origin)
	{
		OnActivityChanged?.Invoke(0f);
		RemoveBuffs();

		_timeToNextApplication = _applicationInterval.GetSeconds();
		_currentApplications = 0;
		OnStackCountChanged?.Invoke(_currentApplications);
	}
	private void RemoveBuffs()
	{
		if (_currentApplications != 0)
		{
			foreach (KeyValuePair<ECharacterStatType, BaseStatUpgrade> upgrade in _upgrades)
			{
				BaseStatUpgrade invertedUpgrade = upgrade.Value.GetInverted();
				if (upgrade.Value.BaseAmount > 0)
				{
					// One inverted upgrade plus _currentApplications - 1 more copies undoes all
					// stacks at once; for example, 4 stacks of 2 gives -2 + 3 × -2 = -8.
					invertedUpgrade.UpdateAmount(EValueScalingMethod.Additive, (_currentApplications - 1) * invertedUpgrade.BaseAmount, true);
				}
				else if (upgrade.Value.AdditiveMultiplyAmount > 0)
				{
					invertedUpgrade.UpdateAmount(EValueScalingMethod.AddedMultiplicative, (_currentApplications - 1) * invertedUpgrade.AdditiveMultiplyAmount, true);
				}
				else if (upgrade.Value.MultiplyAmount != 1)
				{
					invertedUpgrade.UpdateAmount(EValueScalingMethod.Multiplicative, Mathf.Pow(invertedUpgrade.AdditiveMultiplyAmount, _currentApplications - 1) * invertedUpgrade.AdditiveMultiplyAmount, true);
				}

				if (_playerStats != null)
				{
					_playerStats.UpdateStaticStatBuff(upgrade.Key, invertedUpgrade);
				}
			}
		}

		// Restarts the full interval so stacking begins again from scratch.
		_timeToNextApplication = _applicationInterval.GetSeconds();
		_currentApplications = 0;
		OnStackCountChanged?.Invoke(_currentApplications);
	}

	public override string GetStatsDescription(bool applyPlayerStats = true, ERarity rarity = ERarity.Common)
	{
		string result = base.GetStatsDescription(applyPlayerStats, rarity);

		if (!string.IsNullOrEmpty(_displayHeader.mTerm))
		{
			result = StringHelper.AddColor(_displayHeader.ToString(), "#43d18d") + "\n" + result;
		}

		foreach (ECharacterStatType stat in _statsToTryBuff)
		{
			EWeaponStatType weaponStatType = stat == ECharacterStatType.MovementSpeed ? EWeaponStatType.Movement : PlayerSkills.CharacterToWeaponStat(stat);
			// Stats without a weapon-stat mapping are left out, except movement speed, which maps
			// directly.
			if (stat != ECharacterStatType.MovementSpeed && weaponStatType == EWeaponStatType.Invalid)
			{
				continue;
			}

			BaseStatUpgrade statUpgrade = _stats.GetBuffedStat(weaponStatType).GetStatUpgrade();
			// Falls back to the unbuffed stat when no buffed upgrade is available, and skips stats
			// that have neither.
			if (statUpgrade == null)
			{
				statUpgrade = _stats.GetBaseStat(weaponStatType).GetStatUpgrade();
				if(statUpgrade == null)
				{
					continue;
				}
			}

			List<Dictionary<EWeaponStatType, BaseUpgrade>> modifiedUpgrades = new List<Dictionary<EWeaponStatType, BaseUpgrade>>();
			// When previewing a rarity other than Common and the current one, each upgrade
			// source's modifications for that rarity are folded into the shown amount.
			if (rarity != ERarity.Common && rarity != Rarity)
			{
				foreach (IUpgradeStats upgradeStat in _statUpgrades)
				{
					Dictionary<EWeaponStatType, BaseUpgrade> upgradesToAdd = upgradeStat.GetModifications();
					if (upgradesToAdd != null)
					{
						modifiedUpgrades.Add(upgradesToAdd);
					}
				}
			}
			foreach (Dictionary<EWeaponStatType, BaseUpgrade> upgrade in modifiedUpgrades)
			{
				if (upgrade.ContainsKey(weaponStatType))
				{
					BaseUpgrade upgradeToUse = upgrade[weaponStatType];
					statUpgrade.UpdateAmount(upgradeToUse.ValueScalingMethod, upgradeToUse.GetLevelUpgrade(rarity).Amount, true);
				}
			}

			float amount = statUpgrade.BaseAmount;
			string postValue = string.Empty;
			// The shown value is the base amount if it is nonzero. Otherwise it is the additive
			// multiplier when the plain multiplier is 1, and the plain multiplier in any other
			// case.
			if (amount == 0)
			{
				if (statUpgrade.MultiplyAmount == 1)
				{
					amount = statUpgrade.AdditiveMultiplyAmount;
					postValue = PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.AddedMultiplicative, amount, true, weaponStatType);
                }
				else
				{
					amount = statUpgrade.MultiplyAmount;
					postValue = PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.Multiplicative, amount, true, weaponStatType);
				}
			}
			else
			{
				postValue = PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.Additive, amount, true, weaponStatType);
			}

			LocalizationParamsManager manager = GameDataTouchpoint.Instance.LocalizationParameterManager;
			// The formatted value is stored under the weapon stat's name so that the localized
			// description fetched next can substitute it.
			manager.SetParameterValue(weaponStatType.ToString(), postValue, false);
			LocalizedString description = GameDataTouchpoint.Instance.GetStringForWeaponStat(weaponStatType, true);
			result += description.ToString() + "\n";
		}

		return result;
	}

	public override int GetStackCount()
	{
		return _currentApplications;
	}
}
