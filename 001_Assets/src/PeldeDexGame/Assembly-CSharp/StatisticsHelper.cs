/*
 * Reads and writes integer save values under the keys below, keeping them in step with the tracked
 * stats exposed by Stats.Instance. Reads compare the saved value with the tracked stat and keep
 * the larger one in both places, and SetInt writes both. AddInt and SetMaxInt build on TryGetInt
 * and SetInt to accumulate or raise values. Passing isTracked as false skips the tracked stats and
 * uses SaveData alone.
 */
using Peldedex;
using Peldedex.Achievements;
using System;

/// <summary>
/// Holds only constants and static methods; no instance state is ever used.
/// </summary>
public struct StatisticsHelper
{
    // General game states
    public const string SIN_TUTORIAL_COMPLETE = "SinTutorialComplete";
    public const string CHOICE_TUTORIAL_COMPLETE = "ChoiceTutorialComplete";
    public const string GRID_TUTORIAL_COMPLETE = "GridTutorialComplete";
    public const string INTERACTABLE_TUTORIAL_COMPLETE = "InteractableTutorialComplete";
    public const string MAX_DIFFICULTY_KEY = "MaxDifficulty";
    /// <summary>
    /// The difficulty components pass this same literal to TryGetInt, so the two must change
    /// together.
    /// </summary>
    public const string CURRENT_DIFFICULTY_KEY = "CurrentDificulty";
    public const string CURRENT_PLAYER_CHARACTER_KEY = "CurrentPlayerCharacter";
    public const string UNLOCKED_PLAYER_CHARACTERS = "UnlockedPlayerCharacters";
    /// <summary>
    /// This key and the four meta keys below are the only ones AddInt clamps to int.MaxValue on
    /// overflow; other keys are reset instead.
    /// </summary>
    public const string CURRENCY_KEY = "Currency";
    public const string META_BASS_KEY = "BassExtract";
    public const string META_RHYTHM_KEY = "RhythmPowder";
    public const string META_SCREAM_KEY = "ScreamEssence";
    public const string META_SHREDDING_KEY = "ShreddingOil";

    // PlayerStats
    public const string RUN_COUNT_KEY = "RunCount";
    public const string WIN_COUNT_KEY = "WinCount";
    public const string CONSTRUCTIONS_VISITED_KEY = "ConstructionsVisited";
    public const string ALTARS_VISITED_KEY = "AltarsVisited";
    public const string SHRINES_VISITED_KEY = "ShrinesVisited";
    public const string HEALTH_PACKS_COLLECTED_KEY = "HealthPacksCollected";
    public const string BREAKABLES_BROKEN_KEY = "BreakablesBroken";
    public const string CHESTS_COLLECTED_KEY = "ChestsCollected";
    public const string LEVELS_AQUIRED_KEY = "LevelsAquired";
    public const string TIME_WASTED_KEY = "TimeWasted";
    public const string TOTAL_CURRENCY_COLLECTED_KEY = "CurrencyTotal";
    public const string TOTAL_FLAPPYS_KILLED_KEY = "TotalFlappysKilled";
    public const string TOTAL_GUITARCASES_KILLED_KEY = "TotalGuitarcasesKilled";
    public const string TOTAL_IMPS_KILLED_KEY = "TotalImpsKilled";
    public const string TOTAL_SPEGGS_KILLED_KEY = "TotalSpeggsKilled";
    public const string TOTAL_DRUMSNAILS_KILLED_KEY = "TotalDrumsnailsKilled";
    public const string TOTAL_FISH_KILLED_KEY = "TotalFishKilled";
    public const string TOTAL_MAGGYS_KILLED_KEY = "TotalMaggysKilled";
    public const string TOTAL_DEATHS_KILLED_KEY = "TotalDeathsKilled";

    // AddOns
    public const string WEAPON = "Weapon";
    public const string PASSIVE = "Passive";
    public const string STATUS = "Status";
    public const string PLAYER_ADDON = "Player";
    public const string ELITE_ADDON = "Elite";
    public const string DAMAGE_ADDON = "Damage";
    public const string TIME_ADDON = "Time";
    public const string UNLOCKED_WEAPONS_ADDON = "UnlockedWeapons";

    // DamageStats
    public const string TOTAL_DAMAGE_KEY = "TotalDamage";
    public const string HIGHEST_HIT_KEY = "HighestHit";
    public const string APPLICATION_KEY = "Application";

    // Character stats
    public const string TOTAL_HEALED = "TotalHealed";
    public const string TOTAL_HITS = "TotalHits";
    /// <summary>
    /// Kept as a per-run float, not through the integer methods here; UpdateCharacterStats stores
    /// the longest gap between hits under it.
    /// </summary>
    public const string NO_HIT_TIME = "NoHitTime";

    //unlock save data
    public const string SIN_UNLOCK = "UnlockedSins";
    /// <summary>
    /// Used as a prefix: the merchant tier number is appended to form one bitmask key per tier.
    /// </summary>
    public const string CHARACTER_STAT_UNLOCK = "UnlockCharacterStat";
    public const string CHUNK_SPAWNABLES_UNLOCK = "ChunkSpawnables";
    public const string ENEMIES_SLAIN = "AllEnemiesSlain";
    public const string INTERACTABLES_VISITED = "TotalInteractables";
    public const string QUEST_COMPLETED = "QuestCompleted";

    // Player Stats
    public const string TOTAL_BIGDUDES_KILLED_KEY = "TotalBigDudesKilled";
    public const string TOTAL_CARLOSES_KILLED_KEY = "TotalCarlosesKilled";
    public const string TOTAL_BRUTUSES_KILLED_KEY = "TotalBrutusesKilled";

    // Boss Stats
    public const string TIER_ONE_KILLED = "TierOneBoss";
    public const string TIER_TWO_KILLED = "TierTwoBoss";
    public const string BOSSES_ADDON = "Bosses";

    // Track HighestDifficulty reached
    public const string MAX_FINISHED_DIFFICULTY_KEY = "FinishedDificulty";

    // Track all Currency Packs that were collected
    public const string CURRENCY_PACKS_COLLECTED_KEY = "CurrencyPacksCollected";

    // Track all Magnet Packs that were collected
    public const string MAGNET_PACKS_COLLECTED_KEY = "MagnetPacksCollected";

    // Hit Health Quest Tracking
    public const string HIT_HEALTH_QUEST_TRIGGER_KEY = "HealthQuestTrigger";

    // Track amount of dashes the player used
    public const string DASHES_USED_KEY = "DashesUsed";

    // Track amount of crits the player used
    public const string CRITS_TRIGGERED_KEY = "CritsTriggered";

    // Track the amount of Upgrades the player bought
    public const string SHOP_UPGRADES_BOUGHT_KEY = "ShopUpgradesBought";

    // Track the amount of broker orders the player bought
    public const string BROKER_ORDERS_BOUGHT_KEY = "BrokerOrdersBought";

    // Track the amount of times the player has filled his active inventory
    public const string FILLED_INVENTORY_KEY = "FilledInventory";

    // Track the amount of times the player has filled his complete inventory
    public const string FULLY_FILLED_INVENTORY_KEY = "FullyFilledInventory";

    // Track the highest rarity of an weapon the player has ever had
    public const string HIGHEST_RARITY = "HighestRarity";

    // Track growest area burst
    public const string BURST_AREA = "BurstArea";

    //Track stat if player used a evasion ability beyond a dash or dodge
    public const string EVASION_USED = "EvasionUsed";

    //Track the highest amount of enemies one weapon has hit in one run
    public const string MAX_ENEMIES_HIT_KEY = "MaxEnemiesHitKey";

    //Track the max amount of uses a weapon can have in one run
    public const string MAX_USES_KEY = "MaxUsesKey";

    //Track how many healthpacks sun eater has spawned
    public const string SUN_EATER_HEALTHPACKS_SPAWNED_KEY = "SunEaterSpawns";
    public const string LINKED_UPGRADES_KEY = "LinkedUpgrades";
    public const string MAX_STACK_ST_ANGER_KEY = "StAngerMaxTime";
    public const string MAX_STACK_AFD_KEY = "AFDMaxTime";
    public const string CLAYMAN_BREAKABLES_BROKEN_KEY = "ClaymanBreakablesBroken";
    public const string SUMMON_SPEGGS = "SpeggsSummoned";
    public const string STACK_OF_VAN = "StacksOfVAN";
    public const string TRIGGER_JAGDZEIT = "TriggerJagdzeit";
    public const string TRIGGER_BWYN = "TriggerBulletWithYourName";
    public const string ICE_QUEEN_ATTACKS = "IceQueenAttacks";
    public const string TRIGGER_DWTS = "TriggerDownWithTheSickness";
    public const string TRIGGER_RANDOM_GINF = "TriggerRandomGhostInTheFog";
    public const string GINF_EXPLOSION_KILLS = "GhostInTheFogExplosionKills";
    public const string MAX_STACK_PSYCHOSCIAL_KEY = "PsychosocialMaxTime";
    public const string MAX_STACK_KICKSTART_MY_HEART_KEY = "KickstartMyHeartMaxTime";
    public const string SINKFIST_PICKUP_KEY = "SinkfistPickup";
    public const string LOST_CURRENCY_SR_KEY = "SeeingRedLostCurrency";
    public const string GREEN_VISION_CURRENCY_HIT = "GreenVisionCurrenyHit";
    public const string MAX_STACK_IMPERMANENCE = "ImpermanenceMaxTime";
    public const string STAT_ADDON = "Stat";

    /// <summary>
    /// When tracked, the larger of the saved value and the tracked stat wins and is copied to the
    /// other side. For example, saved 3 and tracked 5 returns 5 and saves 5, while saved 7 and
    /// tracked 5 returns 7 and raises the tracked stat to 7. A key with no tracked stat returns the
    /// saved value unchanged.
    /// </summary>
    public static int GetInt(string key, bool isTracked = true)
    {
        if (isTracked)
        {
            int value = Peldedex.SaveData.GetInt(key);
            TrackedStat trackedStat;
            if (Stats.Instance.TryGetStat(key, out trackedStat) && trackedStat.ValueReached != value)
            {
                if (trackedStat.ValueReached > value)
                {
                    value = trackedStat.ValueReached;
                    Peldedex.SaveData.SetInt(key, value);
                }
                else
                {
                    trackedStat.ValueReached = value;
                }
            }
            return value;
        }
        return Peldedex.SaveData.GetInt(key);
    }

    /// <summary>
    /// Works like GetInt but reports whether a value exists. A key missing from the save still
    /// counts as found when a tracked stat exists. The result then becomes the tracked value if
    /// that is larger than what SaveData left in result, and it is saved. When the value is found
    /// and equals the tracked value, nothing is written.
    /// </summary>
    public static bool TryGetInt(string key, out int result, bool isTracked = true)
    {
        if (isTracked)
        {
            bool found = Peldedex.SaveData.TryGetInt(key, out result);
            TrackedStat trackedStat;
            if (Stats.Instance.TryGetStat(key, out trackedStat) && (!found || found && trackedStat.ValueReached != result))
            {
                found = true;
                if (trackedStat.ValueReached > result)
                {
                    result = trackedStat.ValueReached;
                    Peldedex.SaveData.SetInt(key, result);
                }
                else
                {
                    trackedStat.ValueReached = result;
                }
            }
            return found;
        }
        return Peldedex.SaveData.TryGetInt(key, out result);
    }

    /// <summary>
    /// Updates the tracked stat first, when one exists and tracking is on, so both places hold the
    /// same value afterwards.
    /// </summary>
    public static void SetInt(string key, int value, bool isTracked = true)
    {
        TrackedStat trackedStat;
        if (isTracked && Stats.Instance.TryGetStat(key, out trackedStat))
        {
            trackedStat.ValueReached = value;
        }
        Peldedex.SaveData.SetInt(key, value);
    }

    /// <summary>
    /// Adds value to the existing total, or stores value itself when the key is missing. Any
    /// negative result becomes 0, so adding -5 to 3 stores 0.
    /// </summary>
    public static void AddInt(string key, int value = 1, bool isTracked = true)
    {
        int previousValue;
        if (StatisticsHelper.TryGetInt(key, out previousValue, isTracked))
        {
            // The checked context makes an overflowing sum throw OverflowException instead of
            // wrapping. For example, int.MaxValue - 1 plus 5 stores int.MaxValue under a currency
            // key and 0 under any other key.
            checked
            {
                try
                {
                    value += previousValue;
                }
                catch (OverflowException)
                {
                    if (key == CURRENCY_KEY || key == META_BASS_KEY || key == META_RHYTHM_KEY || key == META_SCREAM_KEY || key == META_SHREDDING_KEY)
                    {
                        value = Int32.MaxValue;
                    }
                    else
                    {
                        value = 0;
                    }
                }
            }
        }
        if (value < 0)
        {
            value = 0;
        }
        StatisticsHelper.SetInt(key, value, isTracked);
    }

    /// <summary>
    /// Only ever raises a stored value: with 10 stored, 7 leaves 10 and 12 stores 12. A missing key
    /// takes value as given.
    /// </summary>
    public static void SetMaxInt(string key, int value, bool isTracked = true)
    {
        int currentValue;
        if (TryGetInt(key, out currentValue, isTracked))
        {
            if (value > currentValue)
            {
                StatisticsHelper.SetInt(key, value, isTracked);
            }
            return;
        }
        StatisticsHelper.SetInt(key, value, isTracked);
    }
}
