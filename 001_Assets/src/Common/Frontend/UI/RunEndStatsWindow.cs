/*
 * Builds the end-of-run summary in Awake and, in the same pass, adds the run's numbers to
 * persistent statistics. Per-run values come from the RunStatTracker on GameDataTouchpoint. Totals
 * go into whichever text fields are assigned, and into tracked StatisticsHelper counters, both
 * global and under a per-character key such as "Player2". Some results are also written back into
 * the run tracker under character-suffixed names for later checks.
 */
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
		// Exits before any display or statistics write when the touchpoint or its run tracker is
		// missing, leaving each text at its authored value.
		if (!(GameDataTouchpoint.Instance != null) || !(GameDataTouchpoint.Instance.RunStats != null))
		{
			return;
		}
		RunStatTracker runStats = GameDataTouchpoint.Instance.RunStats;
		if (!StatisticsHelper.TryGetInt("CurrentPlayerCharacter", out var value, isTracked: true))
		{
			value = 0;
		}
		// Per-character suffix, e.g. character index 2 gives "Player2", and "Player0" when no
		// character is recorded.
		string playerKey = "Player" + value;
		// Refreshes the tracker before any GetValue below reads from it.
		runStats.CollectCurrentData();
		if (_timeWastedText != null && PaceController.Instance != null)
		{
			// Only minutes and seconds are shown; e.g. 3725 seconds displays as 02:05 because
			// TimeSpan.Minutes drops whole hours.
			TimeSpan timeSpan = TimeSpan.FromSeconds(PaceController.Instance.TimeSinceStart);
			_timeWastedText.text = $"{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}";
		}
		// The kill total sums fifteen counters: the four later counted as bosses, seven others and
		// four elite counters, so bosses and elites are part of it.
		int enemiesKilled = runStats.GetValue("TotalDeathsKilled");
		enemiesKilled += runStats.GetValue("TotalMaggysKilled");
		enemiesKilled += runStats.GetValue("TotalCarlosesKilled");
		enemiesKilled += runStats.GetValue("TotalBrutusesKilled");
		enemiesKilled += runStats.GetValue("TotalFlappysKilled");
		enemiesKilled += runStats.GetValue("TotalDrumsnailsKilled");
		enemiesKilled += runStats.GetValue("TotalGuitarcasesKilled");
		enemiesKilled += runStats.GetValue("TotalImpsKilled");
		enemiesKilled += runStats.GetValue("TotalSpeggsKilled");
		enemiesKilled += runStats.GetValue("TotalBigDudesKilled");
		enemiesKilled += runStats.GetValue("TotalFishKilled");
		enemiesKilled += runStats.GetValue("TotalFlappysKilledElite");
		enemiesKilled += runStats.GetValue("TotalImpsKilledElite");
		enemiesKilled += runStats.GetValue("TotalSpeggsKilledElite");
		enemiesKilled += runStats.GetValue("TotalBigDudesKilledElite");
		// The lifetime kill counters are updated even when the kills text isn't assigned.
		UpdateEnemiesKilled(playerKey, enemiesKilled);
		if (_enemiesKilledText != null)
		{
			_enemiesKilledText.text = enemiesKilled.ToString();
		}
		int elitesSlain = runStats.GetValue("TotalFlappysKilledElite");
		elitesSlain += runStats.GetValue("TotalImpsKilledElite");
		elitesSlain += runStats.GetValue("TotalSpeggsKilledElite");
		elitesSlain += runStats.GetValue("TotalBigDudesKilledElite");
		UpdateElitesKilled(elitesSlain);
		// The same four counters that open the kill total make up the boss count used for the tier
		// flags.
		int bossesKilled = runStats.GetValue("TotalDeathsKilled");
		bossesKilled += runStats.GetValue("TotalMaggysKilled");
		bossesKilled += runStats.GetValue("TotalCarlosesKilled");
		bossesKilled += runStats.GetValue("TotalBrutusesKilled");
		UpdateTierBossesKilled(runStats, bossesKilled);
		// Shows the hero's current level, not the LevelsAquired run stat that UpdatePlayerStats
		// records.
		if (_levelsEarnedText != null && Hero.Instance != null && Hero.Instance.HeroXPController)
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
			if (!StatisticsHelper.TryGetInt("CurrentDificulty", out var difficulty, isTracked: true))
			{
				difficulty = 0;
			}
			// When the run raised the difficulty, the shown and saved value is one lower; e.g.
			// stored 5 shows 4 and saves FinishedDificulty 4. This write happens only when the
			// difficulty text is assigned.
			if (runStats.AddedDifficulty)
			{
				difficulty--;
				runStats.SetFloat("FinishedDificulty", difficulty);
			}
			_difficultyText.text = difficulty.ToString();
		}
		if (_interactablesUsedText != null)
		{
			// Sums constructions, altars and shrines visited; e.g. 2 + 1 + 3 shows 6.
			int interactablesUsed = runStats.GetValue("ConstructionsVisited");
			interactablesUsed += runStats.GetValue("AltarsVisited");
			interactablesUsed += runStats.GetValue("ShrinesVisited");
			_interactablesUsedText.text = interactablesUsed.ToString();
		}
		UpdateCharacterKills(runStats, playerKey);
		UpdateStatusEffectApplications(runStats);
		UpdateTime(runStats, playerKey);
		UpdatePlayerStats(runStats, playerKey);
		// Records the health quest trigger for this character only on a won run where the hero's
		// health flagged it.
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
		// Thresholds are cumulative: 2 or more boss kills sets both tier flags, 1 sets only
		// TierOneBoss, 0 sets neither; the lifetime boss counter grows by the count either way.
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
		// Copies the run's TotalDeathsKilled count into a character-suffixed run stat and into the
		// tracked lifetime counter of the same name.
		int value = statTracker.GetValue("TotalDeathsKilled");
		statTracker.AddFloat("TotalDeathsKilled" + playerKey, value);
		StatisticsHelper.AddInt("TotalDeathsKilled" + playerKey, value, isTracked: true);
	}

	private void UpdateStatusEffectApplications(RunStatTracker statTracker)
	{
		// Keys are the base name followed by 1, 2, 4, 8, 16 or 32, e.g. "ApplicationStatus4",
		// because string plus int concatenates.
		string applicationStatusKey = "ApplicationStatus";
		UpdateStat(statTracker, applicationStatusKey + 1);
		UpdateStat(statTracker, applicationStatusKey + 2);
		UpdateStat(statTracker, applicationStatusKey + 4);
		UpdateStat(statTracker, applicationStatusKey + 8);
		UpdateStat(statTracker, applicationStatusKey + 16);
		UpdateStat(statTracker, applicationStatusKey + 32);
		string statusDamageKey = "StatusDamage";
		UpdateStat(statTracker, statusDamageKey + 1);
		UpdateStat(statTracker, statusDamageKey + 2);
		UpdateStat(statTracker, statusDamageKey + 4);
		UpdateStat(statTracker, statusDamageKey + 8);
		UpdateStat(statTracker, statusDamageKey + 16);
		UpdateStat(statTracker, statusDamageKey + 32);
	}

	private void UpdateTime(RunStatTracker statTracker, string playerKey)
	{
		// Time is truncated to whole seconds for the lifetime counters, e.g. 125.9 s adds 125,
		// while the run tracker keeps the float.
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
		// Levels use SetMaxInt, unlike the AddInt calls used for the other lifetime counters.
		StatisticsHelper.SetMaxInt("LevelsAquired" + playerKey, value, isTracked: true);
		statTracker.SetFloat("LevelsAquired" + playerKey, value);
		// Optional stats are copied only when the tracker holds them; a missing key leaves the
		// character-suffixed value untouched.
		if (statTracker.TryGetFloat("DashesUsed", out var dashesUsed))
		{
			statTracker.SetFloat("DashesUsed" + playerKey, dashesUsed);
		}
		if (statTracker.TryGetFloat("CritsTriggered", out var critsTriggered))
		{
			statTracker.SetFloat("CritsTriggered" + playerKey, critsTriggered);
		}
		// The inventory counts as filled only if each of the first MAX_ACTIVE_WEAPON_AMOUNT active
		// slots is non-null; the loop stops at the first empty one.
		bool filledInventory = true;
		var activeWeapons = Hero.Instance.PlayerSkills.ActiveWeapons;
		for (int i = 0; i < PlayerSkills.MAX_ACTIVE_WEAPON_AMOUNT; i++)
		{
			if (activeWeapons[i] == null)
			{
				filledInventory = false;
				break;
			}
		}
		if (filledInventory)
		{
			statTracker.SetFloat("FilledInventory", 1f);
			// FullyFilledInventory also needs exactly 7 passives and is checked only once the
			// active slots are full.
			if (Hero.Instance.PlayerSkills.PassiveCount == 7)
			{
				statTracker.SetFloat("FullyFilledInventory", 1f);
			}
		}
		if (statTracker.TryGetFloat("NoHitTime", out var noHitTime))
		{
			statTracker.SetFloat("NoHitTime" + playerKey, noHitTime);
		}
	}

	private void UpdateStat(RunStatTracker statTracker, string stat)
	{
		// Missing stats are skipped; present ones are truncated before adding, e.g. 12.7 adds 12.
		if (statTracker.TryGetFloat(stat, out var value))
		{
			StatisticsHelper.AddInt(stat, (int)value, isTracked: true);
		}
	}
}
