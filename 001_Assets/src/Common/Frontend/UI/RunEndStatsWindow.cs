using System;
using Peldedex.UI;
using TMPro;
using UnityEngine;

public class RunEndStatsWindow : UIWindow
{
	[SerializeField]
	private TMP_Text _enemiesKilledText;

	[SerializeField]
	private TMP_Text _currencyCollectedText;

	[SerializeField]
	private TMP_Text _timeWastedText;

	[SerializeField]
	private TMP_Text _levelsEarnedText;

	[SerializeField]
	private TMP_Text _metaBassEarned;

	[SerializeField]
	private TMP_Text _metaScreamEarned;

	[SerializeField]
	private TMP_Text _metaRhythmEarned;

	[SerializeField]
	private TMP_Text _metaShreddingEarned;

	[SerializeField]
	private TMP_Text _difficultyText;

	[SerializeField]
	private TMP_Text _interactablesUsedText;

	protected override void Awake()
	{
		base.Awake();
		if (!(GameDataTouchpoint.Instance != null) || !(GameDataTouchpoint.Instance.RunStats != null))
		{
			return;
		}
		RunStatTracker runStats = GameDataTouchpoint.Instance.RunStats;
		if (!StatisticsHelper.TryGetInt("CurrentPlayerCharacter", out var value, isTracked: true))
		{
			value = 0;
		}
		string playerKey = "Player" + value;
		runStats.CollectCurrentData();
		if (_timeWastedText != null && PaceController.Instance != null)
		{
			TimeSpan timeSpan = TimeSpan.FromSeconds(PaceController.Instance.TimeSinceStart);
			_timeWastedText.text = $"{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}";
		}
		int value2 = runStats.GetValue("TotalDeathsKilled");
		value2 += runStats.GetValue("TotalMaggysKilled");
		value2 += runStats.GetValue("TotalCarlosesKilled");
		value2 += runStats.GetValue("TotalBrutusesKilled");
		value2 += runStats.GetValue("TotalFlappysKilled");
		value2 += runStats.GetValue("TotalDrumsnailsKilled");
		value2 += runStats.GetValue("TotalGuitarcasesKilled");
		value2 += runStats.GetValue("TotalImpsKilled");
		value2 += runStats.GetValue("TotalSpeggsKilled");
		value2 += runStats.GetValue("TotalBigDudesKilled");
		value2 += runStats.GetValue("TotalFishKilled");
		value2 += runStats.GetValue("TotalFlappysKilledElite");
		value2 += runStats.GetValue("TotalImpsKilledElite");
		value2 += runStats.GetValue("TotalSpeggsKilledElite");
		value2 += runStats.GetValue("TotalBigDudesKilledElite");
		UpdateEnemiesKilled(playerKey, value2);
		if (_enemiesKilledText != null)
		{
			_enemiesKilledText.text = value2.ToString();
		}
		int elitesSlain = runStats.GetValue("TotalFlappysKilledElite");
		elitesSlain += runStats.GetValue("TotalImpsKilledElite");
		elitesSlain += runStats.GetValue("TotalSpeggsKilledElite");
		elitesSlain += runStats.GetValue("TotalBigDudesKilledElite");
		UpdateElitesKilled(elitesSlain);
		int bossesKilled = runStats.GetValue("TotalDeathsKilled");
		bossesKilled += runStats.GetValue("TotalMaggysKilled");
		bossesKilled += runStats.GetValue("TotalCarlosesKilled");
		bossesKilled += runStats.GetValue("TotalBrutusesKilled");
		UpdateTierBossesKilled(runStats, bossesKilled);
		if (_levelsEarnedText != null && Hero.Instance != null && (bool)Hero.Instance.HeroXPController)
		{
			_levelsEarnedText.text = Hero.Instance.HeroXPController.CurrentLevel.ToString();
		}
		if (_currencyCollectedText != null)
		{
			_currencyCollectedText.text = runStats.GetValue("CurrencyTotal").ToString();
		}
		if (_metaBassEarned != null)
		{
			_metaBassEarned.text = runStats.GetValue("BassExtract").ToString();
		}
		if (_metaRhythmEarned != null)
		{
			_metaRhythmEarned.text = runStats.GetValue("RhythmPowder").ToString();
		}
		if (_metaScreamEarned != null)
		{
			_metaScreamEarned.text = runStats.GetValue("ScreamEssence").ToString();
		}
		if (_metaShreddingEarned != null)
		{
			_metaShreddingEarned.text = runStats.GetValue("ShreddingOil").ToString();
		}
		if (_difficultyText != null)
		{
			if (!StatisticsHelper.TryGetInt("CurrentDificulty", out var value3, isTracked: true))
			{
				value3 = 0;
			}
			if (runStats.AddedDifficulty)
			{
				value3--;
				runStats.SetFloat("FinishedDificulty", value3);
			}
			_difficultyText.text = value3.ToString();
		}
		if (_interactablesUsedText != null)
		{
			int value4 = runStats.GetValue("ConstructionsVisited");
			value4 += runStats.GetValue("AltarsVisited");
			value4 += runStats.GetValue("ShrinesVisited");
			_interactablesUsedText.text = value4.ToString();
		}
		UpdateCharacterKills(runStats, playerKey);
		UpdateStatusEffectApplications(runStats);
		UpdateTime(runStats, playerKey);
		UpdatePlayerStats(runStats, playerKey);
		if (runStats.WonRun && Hero.Instance.HeroHealth.HasHitHealthQuestTrigger)
		{
			runStats.SetFloat("HealthQuestTrigger" + playerKey, 1f);
		}
	}

	private void UpdateEnemiesKilled(string playerKey, int enemiesSlain)
	{
		StatisticsHelper.AddInt("AllEnemiesSlain", enemiesSlain, isTracked: true);
		StatisticsHelper.AddInt("AllEnemiesSlain" + playerKey, enemiesSlain, isTracked: true);
	}

	private void UpdateElitesKilled(int elitesSlain)
	{
		StatisticsHelper.AddInt("AllEnemiesSlainElite", elitesSlain, isTracked: true);
	}

	private void UpdateTierBossesKilled(RunStatTracker statTracker, int bossesKilled)
	{
		if (bossesKilled >= 1)
		{
			statTracker.SetFloat("TierOneBoss", 1f);
		}
		if (bossesKilled >= 2)
		{
			statTracker.SetFloat("TierTwoBoss", 1f);
		}
		StatisticsHelper.AddInt("AllEnemiesSlainBosses", bossesKilled, isTracked: true);
	}

	private void UpdateCharacterKills(RunStatTracker statTracker, string playerKey)
	{
		int value = statTracker.GetValue("TotalDeathsKilled");
		statTracker.AddFloat("TotalDeathsKilled" + playerKey, value);
		StatisticsHelper.AddInt("TotalDeathsKilled" + playerKey, value, isTracked: true);
	}

	private void UpdateStatusEffectApplications(RunStatTracker statTracker)
	{
		string text = "ApplicationStatus";
		UpdateStat(statTracker, text + 1);
		UpdateStat(statTracker, text + 2);
		UpdateStat(statTracker, text + 4);
		UpdateStat(statTracker, text + 8);
		UpdateStat(statTracker, text + 16);
		UpdateStat(statTracker, text + 32);
		string text2 = "StatusDamage";
		UpdateStat(statTracker, text2 + 1);
		UpdateStat(statTracker, text2 + 2);
		UpdateStat(statTracker, text2 + 4);
		UpdateStat(statTracker, text2 + 8);
		UpdateStat(statTracker, text2 + 16);
		UpdateStat(statTracker, text2 + 32);
	}

	private void UpdateTime(RunStatTracker statTracker, string playerKey)
	{
		float timeSinceStart = PaceController.Instance.TimeSinceStart;
		StatisticsHelper.AddInt("TimeWasted", (int)timeSinceStart, isTracked: true);
		string text = "TimeWasted" + playerKey;
		timeSinceStart = PaceController.Instance.TimeSinceStart;
		StatisticsHelper.AddInt(text, (int)timeSinceStart, isTracked: true);
		statTracker.SetFloat("TimeWasted", timeSinceStart);
		statTracker.SetFloat(text, timeSinceStart);
	}

	private void UpdatePlayerStats(RunStatTracker statTracker, string playerKey)
	{
		int value = statTracker.GetValue("LevelsAquired");
		StatisticsHelper.SetMaxInt("LevelsAquired" + playerKey, value, isTracked: true);
		statTracker.SetFloat("LevelsAquired" + playerKey, value);
		if (statTracker.TryGetFloat("DashesUsed", out var value2))
		{
			statTracker.SetFloat("DashesUsed" + playerKey, value2);
		}
		if (statTracker.TryGetFloat("CritsTriggered", out var value3))
		{
			statTracker.SetFloat("CritsTriggered" + playerKey, value3);
		}
		bool flag = true;
		var activeWeapons = Hero.Instance.PlayerSkills.ActiveWeapons;
		for (int i = 0; i < PlayerSkills.MAX_ACTIVE_WEAPON_AMOUNT; i++)
		{
			if (activeWeapons[i] == null)
			{
				flag = false;
				break;
			}
		}
		if (flag)
		{
			statTracker.SetFloat("FilledInventory", 1f);
			if (Hero.Instance.PlayerSkills.PassiveCount == 7)
			{
				statTracker.SetFloat("FullyFilledInventory", 1f);
			}
		}
		if (statTracker.TryGetFloat("NoHitTime", out var value4))
		{
			statTracker.SetFloat("NoHitTime" + playerKey, value4);
		}
	}

	private void UpdateStat(RunStatTracker statTracker, string stat)
	{
		if (statTracker.TryGetFloat(stat, out var value))
		{
			StatisticsHelper.AddInt(stat, (int)value, isTracked: true);
		}
	}
}
