/*
 * Defines one quest board entry as a ScriptableObject whose progress, unlock and reward state live
 * in the save data under keys built from its id. Initialize finds the quests that lead here, and
 * IsUnlocked uses them to decide whether the quest is open. UnlockQuest records the unlock,
 * UpdateQuest copies a rising statistic into the saved progress, and CompleteQuest grants the
 * rewards and marks them received. The statistic is named by a chain of StatisticKeyPart entries,
 * turned into a key through GetKeyFromStatistic. It is read from the all-time statistics or from
 * one run's stats.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using Peldedex;
using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>
/// A quest of the quest board: counts a statistic (over all time, or its best in one run) up to a number and grants
/// its rewards once completed. Whether it was unlocked, its progress and its rewarding are kept in the save data.
/// </summary>
[CreateAssetMenu(menuName = "Scriptable Objects/Quest/Quest")]
public class Quest : SerializedScriptableObject
{
    #region Definitions and Variables
    public delegate void QuestUnlockedEvent(int questId);
    /// <summary>
    /// Static, so one subscription hears every quest; the event passes the unlocked quest's id.
    /// </summary>
    public static event QuestUnlockedEvent OnQuestUnlocked;

    /// <summary>
    /// Save keys join these parts with the id: quest 7 uses "Quest7Amount", "Quest7Unlocked" and
    /// "Quest7Rewarded", so ids must differ between quests.
    /// </summary>
    private const string SAVE_KEY = "Quest";
    private const string AMOUNT_ADDON = "Amount";
    private const string UNLOCKED_ADDON = "Unlocked";
    private const string REWARDED_ADDON = "Rewarded";

    [SerializeField] private int _id = -1;
    [SerializeField] private LocalizedString _name;
    [SerializeField] private LocalizedString _description;
    [SerializeField] private Sprite _icon;

    [Header("Quest board")]
    [SerializeField] private int _questTabIndex;
    [SerializeField] private Vector2Int _questTabPlacement;
    /// <summary>
    /// Board links to the quests that follow this one; Initialize reads them back to find each
    /// quest's parents.
    /// </summary>
    [SerializeField] private Dictionary<ECardinalDirection, Quest> _childQuests = new Dictionary<ECardinalDirection, Quest>();

    [Header("Progress")]
    [Tooltip("The statistic's key, put together from its parts, e.g. Weapon 3 + Stat 5 is \"Weapon3Stat5\".")]
    [SerializeField] private List<StatisticKeyPart> _statisticKey = new List<StatisticKeyPart>();
    [Tooltip("Counts the best value reached in one run instead of the all-time statistic.")]
    [SerializeField] private bool _isReachedInOneRun;
    /// <summary>
    /// Completion compares with &gt;=, so the default of 1 completes on the first counted unit.
    /// </summary>
    [SerializeField] private int _numberToReach = 1;
    [SerializeField] private List<Reward> _rewards = new List<Reward>();

    /// <summary>
    /// Empty until Initialize runs, and while it is empty, IsUnlocked treats the quest as a branch
    /// start.
    /// </summary>
    private List<Quest> _parentQuests = new List<Quest>();

    public int Id => _id;
    public LocalizedString Name => _name;
    public LocalizedString Description => _description;
    public Sprite Icon => _icon;
    public int QuestTabIndex => _questTabIndex;
    public Vector2Int QuestTabPlacement => _questTabPlacement;
    public Dictionary<ECardinalDirection, Quest> ChildQuests => _childQuests;
    public int NumberToReach => _numberToReach;
    public List<Reward> Rewards => _rewards;

    /// <summary>
    /// A quest with no saved amount reads as 0.
    /// </summary>
    public int CurrentAmount => SaveData.TryGetInt(SAVE_KEY + _id + AMOUNT_ADDON, out int amount) ? amount : 0;
    /// <summary>
    /// Only true once UnlockQuest has saved it; IsUnlocked can be true without it.
    /// </summary>
    public bool HasUnlocked => SaveData.GetBool(SAVE_KEY + _id + UNLOCKED_ADDON);
    public bool ReceivedReward => SaveData.GetBool(SAVE_KEY + _id + REWARDED_ADDON);

    /// <summary>One part of a statistic's key: the statistic's key, followed by the index when there is one.</summary>
    [Serializable]
    public class StatisticKeyPart
    {
        public EStatistic Statistic = EStatistic.None;
        /// <summary>
        /// The index is appended only when it is 0 or more, so an index of 0 still adds "0".
        /// </summary>
        [Tooltip("-1 for none.")]
        public int Index = -1;
    }
    #endregion

    #region Quest state
    /// <summary>Finds the quests that lead to this one on the board.</summary>
    public void Initialize(List<Quest> allQuests)
    {
        // A quest can have several parents: every quest in the list whose child links include this
        // one.
        _parentQuests = allQuests.FindAll(quest => quest.ChildQuests.ContainsValue(this));
    }

    /// <summary>Whether the quest can be worked on: it starts a branch, or a quest leading to it was rewarded.</summary>
    public bool IsUnlocked()
    {
        // One rewarded parent is enough, and a quest saved as unlocked stays open whatever its
        // parents' state.
        return HasUnlocked || _parentQuests.Count == 0 || _parentQuests.Exists(quest => quest.ReceivedReward);
    }

    public bool IsCompleted()
    {
        // Requires the saved unlock, so a branch start that IsUnlocked reports as open still needs
        // UnlockQuest before it counts as completed, even with enough progress.
        return HasUnlocked && CurrentAmount >= _numberToReach;
    }

    /// <summary>
    /// Both the progress and the saved reward flag must hold; QuestDescription uses this for its
    /// completed mark.
    /// </summary>
    public bool IsCompletedAndRewarded()
    {
        return IsCompleted() && ReceivedReward;
    }

    public void UnlockQuest()
    {
        // The flag is saved before the event is raised, so listeners already read HasUnlocked as
        // true.
        SaveData.SetBool(SAVE_KEY + _id + UNLOCKED_ADDON, true);
        OnQuestUnlocked?.Invoke(_id);
    }

    public void CompleteQuest()
    {
        // Checks neither IsCompleted nor ReceivedReward, so every call unlocks each reward, marks
        // the quest rewarded and adds one to the completed quest statistic.
        foreach (Reward reward in _rewards)
        {
            reward.Unlock();
        }

        SaveData.SetBool(SAVE_KEY + _id + REWARDED_ADDON, true);
        StatisticsHelper.AddInt(StatisticsHelper.QUEST_COMPLETED, 1);
    }
    #endregion

    #region Progress
    /// <summary>
    /// Takes the statistic's current value as progress when it went up. Quests reached in one run read it from the
    /// given run's stats, and are left alone without them.
    /// </summary>
    public void UpdateQuest(RunStatTracker runStats, Action<Quest> onProgressed)
    {
        // Progress is saved whether or not the quest is unlocked; IsCompleted is where the unlock
        // is checked.
        string key = GetStatisticKey();
        int amount;

        if (_isReachedInOneRun)
        {
            if (runStats == null)
            {
                return;
            }

            // A float run value is truncated, so 12.9 counts as 12; without a float, the run's
            // GetValue for the key is used.
            amount = runStats.TryGetFloat(key, out float runValue) ? (int)runValue : runStats.GetValue(key);
        }
        else if (!StatisticsHelper.TryGetInt(key, out amount))
        {
            // An all-time statistic with no stored int leaves the progress untouched.
            return;
        }

        // Progress only rises: with 5 saved, a statistic of 3 changes nothing and onProgressed
        // isn't called.
        if (amount <= CurrentAmount)
        {
            return;
        }

        ForceSetAmount(amount);
        // The callback runs after the new amount is saved, so it can read CurrentAmount right
        // away.
        onProgressed?.Invoke(this);
    }

    public void ForceSetAmount(int amount)
    {
        // Writes without UpdateQuest's check for a rise, so it can also lower or reset progress.
        SaveData.SetInt(SAVE_KEY + _id + AMOUNT_ADDON, amount);
    }

    private string GetStatisticKey()
    {
        // Concatenates each part's statistic key and optional index in list order: Weapon with
        // index 2 followed by Damage with index -1 gives WEAPON's key, then "2", then
        // DAMAGE_ADDON's key. An empty list gives an empty key.
        string key = string.Empty;
        foreach (StatisticKeyPart part in _statisticKey)
        {
            key += GetKeyFromStatistic(part.Statistic);
            if (part.Index >= 0)
            {
                key += part.Index.ToString();
            }
        }
        return key;
    }

    public static string GetKeyFromStatistic(EStatistic statistic)
    {
        // Maps each listed EStatistic to its StatisticsHelper key; None and any member not listed
        // give an empty string, so such a part adds nothing but its index.
        return statistic switch
        {
            EStatistic.MaxDifficulty => StatisticsHelper.MAX_DIFFICULTY_KEY,
            EStatistic.CurrentDifficulty => StatisticsHelper.CURRENT_DIFFICULTY_KEY,
            EStatistic.CurrentPlayerCharacter => StatisticsHelper.CURRENT_PLAYER_CHARACTER_KEY,
            EStatistic.UnlockedPlayerCharacter => StatisticsHelper.UNLOCKED_PLAYER_CHARACTERS,
            EStatistic.Currency => StatisticsHelper.CURRENCY_KEY,
            EStatistic.MetaBass => StatisticsHelper.META_BASS_KEY,
            EStatistic.MetaRhytm => StatisticsHelper.META_RHYTHM_KEY,
            EStatistic.MetaScream => StatisticsHelper.META_SCREAM_KEY,
            EStatistic.MetaShredding => StatisticsHelper.META_SHREDDING_KEY,
            EStatistic.RunCount => StatisticsHelper.RUN_COUNT_KEY,
            EStatistic.WinCount => StatisticsHelper.WIN_COUNT_KEY,
            EStatistic.ConstructionVisited => StatisticsHelper.CONSTRUCTIONS_VISITED_KEY,
            EStatistic.AltarsVisited => StatisticsHelper.ALTARS_VISITED_KEY,
            EStatistic.ShrinesVisited => StatisticsHelper.SHRINES_VISITED_KEY,
            EStatistic.HealthPacksCollected => StatisticsHelper.HEALTH_PACKS_COLLECTED_KEY,
            EStatistic.BreakablesBroken => StatisticsHelper.BREAKABLES_BROKEN_KEY,
            EStatistic.ChestCollected => StatisticsHelper.CHESTS_COLLECTED_KEY,
            EStatistic.LevelsAquired => StatisticsHelper.LEVELS_AQUIRED_KEY,
            EStatistic.TimeWasted => StatisticsHelper.TIME_WASTED_KEY,
            EStatistic.TotalCurrencyCollected => StatisticsHelper.TOTAL_CURRENCY_COLLECTED_KEY,
            EStatistic.TotalFlappysKilled => StatisticsHelper.TOTAL_FLAPPYS_KILLED_KEY,
            EStatistic.TotalGuitarCasesKilled => StatisticsHelper.TOTAL_GUITARCASES_KILLED_KEY,
            EStatistic.TotalImpsKilled => StatisticsHelper.TOTAL_IMPS_KILLED_KEY,
            EStatistic.TotalSpeggsKilled => StatisticsHelper.TOTAL_SPEGGS_KILLED_KEY,
            EStatistic.TotalDrumsnailsKilled => StatisticsHelper.TOTAL_DRUMSNAILS_KILLED_KEY,
            EStatistic.TotalMaggysKilled => StatisticsHelper.TOTAL_MAGGYS_KILLED_KEY,
            EStatistic.TotalDeathsKilled => StatisticsHelper.TOTAL_DEATHS_KILLED_KEY,
            EStatistic.Weapon => StatisticsHelper.WEAPON,
            EStatistic.Passive => StatisticsHelper.PASSIVE,
            EStatistic.Status => StatisticsHelper.STATUS,
            EStatistic.Elite => StatisticsHelper.ELITE_ADDON,
            EStatistic.Damage => StatisticsHelper.DAMAGE_ADDON,
            EStatistic.Time => StatisticsHelper.TIME_ADDON,
            EStatistic.UnlockedWeapons => StatisticsHelper.UNLOCKED_WEAPONS_ADDON,
            EStatistic.PlayerAddon => StatisticsHelper.PLAYER_ADDON,
            EStatistic.TotalDamage => StatisticsHelper.TOTAL_DAMAGE_KEY,
            EStatistic.HighestHit => StatisticsHelper.HIGHEST_HIT_KEY,
            EStatistic.Application => StatisticsHelper.APPLICATION_KEY,
            EStatistic.Healed => StatisticsHelper.TOTAL_HEALED,
            EStatistic.Hits => StatisticsHelper.TOTAL_HITS,
            EStatistic.NoHit => StatisticsHelper.NO_HIT_TIME,
            EStatistic.TotalFishKilled => StatisticsHelper.TOTAL_FISH_KILLED_KEY,
            EStatistic.SinUnlocked => StatisticsHelper.SIN_UNLOCK,
            EStatistic.CharacterStatUnlock => StatisticsHelper.CHARACTER_STAT_UNLOCK,
            EStatistic.ChunkSpawnablesUnlock => StatisticsHelper.CHUNK_SPAWNABLES_UNLOCK,
            EStatistic.EnemiesSlain => StatisticsHelper.ENEMIES_SLAIN,
            EStatistic.InteractablesVisited => StatisticsHelper.INTERACTABLES_VISITED,
            EStatistic.QuestCompleted => StatisticsHelper.QUEST_COMPLETED,
            EStatistic.TotalBigDudesKilles => StatisticsHelper.TOTAL_BIGDUDES_KILLED_KEY,
            EStatistic.TotalCarlosesKilles => StatisticsHelper.TOTAL_CARLOSES_KILLED_KEY,
            EStatistic.TotalBrutusesKilles => StatisticsHelper.TOTAL_BRUTUSES_KILLED_KEY,
            EStatistic.TierOneKilled => StatisticsHelper.TIER_ONE_KILLED,
            EStatistic.TierTwoKilled => StatisticsHelper.TIER_TWO_KILLED,
            EStatistic.BossesAddon => StatisticsHelper.BOSSES_ADDON,
            EStatistic.MaxFinishedDifficulty => StatisticsHelper.MAX_FINISHED_DIFFICULTY_KEY,
            EStatistic.CurrencyPacksCollected => StatisticsHelper.CURRENCY_PACKS_COLLECTED_KEY,
            EStatistic.MagnetPacksCollected => StatisticsHelper.MAGNET_PACKS_COLLECTED_KEY,
            EStatistic.HitHealthQuestTrigger => StatisticsHelper.HIT_HEALTH_QUEST_TRIGGER_KEY,
            EStatistic.DashesUsed => StatisticsHelper.DASHES_USED_KEY,
            EStatistic.CritsTriggered => StatisticsHelper.CRITS_TRIGGERED_KEY,
            EStatistic.ShopUpgradesBought => StatisticsHelper.SHOP_UPGRADES_BOUGHT_KEY,
            EStatistic.BrokerOrdersBought => StatisticsHelper.BROKER_ORDERS_BOUGHT_KEY,
            EStatistic.FilledInventory => StatisticsHelper.FILLED_INVENTORY_KEY,
            EStatistic.FullyFilledInventory => StatisticsHelper.FULLY_FILLED_INVENTORY_KEY,
            EStatistic.HighestRarity => StatisticsHelper.HIGHEST_RARITY,
            EStatistic.BurstArea => StatisticsHelper.BURST_AREA,
            EStatistic.EvasionsUsed => StatisticsHelper.EVASION_USED,
            EStatistic.MaxEnemiesHitKey => StatisticsHelper.MAX_ENEMIES_HIT_KEY,
            EStatistic.MaxUses => StatisticsHelper.MAX_USES_KEY,
            EStatistic.SunEaterSpawns => StatisticsHelper.SUN_EATER_HEALTHPACKS_SPAWNED_KEY,
            EStatistic.LinkedUpgrades => StatisticsHelper.LINKED_UPGRADES_KEY,
            EStatistic.StAngerMaxTime => StatisticsHelper.MAX_STACK_ST_ANGER_KEY,
            EStatistic.AFDMaxTime => StatisticsHelper.MAX_STACK_AFD_KEY,
            EStatistic.ClaymanBreakablesBroken => StatisticsHelper.CLAYMAN_BREAKABLES_BROKEN_KEY,
            EStatistic.SpeggsSummoned => StatisticsHelper.SUMMON_SPEGGS,
            EStatistic.StacksOfVAN => StatisticsHelper.STACK_OF_VAN,
            EStatistic.TriggerJagdzeit => StatisticsHelper.TRIGGER_JAGDZEIT,
            EStatistic.TriggerBulletWithYourName => StatisticsHelper.TRIGGER_BWYN,
            EStatistic.IceQueenAttacks => StatisticsHelper.ICE_QUEEN_ATTACKS,
            EStatistic.TriggerDownWithTheSickness => StatisticsHelper.TRIGGER_DWTS,
            EStatistic.TriggerRandomGhostInTheFog => StatisticsHelper.TRIGGER_RANDOM_GINF,
            EStatistic.GhostInTheFogExplosionKills => StatisticsHelper.GINF_EXPLOSION_KILLS,
            EStatistic.PsychosocialMaxTime => StatisticsHelper.MAX_STACK_PSYCHOSCIAL_KEY,
            EStatistic.KickstartMyHeartMaxTime => StatisticsHelper.MAX_STACK_KICKSTART_MY_HEART_KEY,
            EStatistic.SinkfistPickup => StatisticsHelper.SINKFIST_PICKUP_KEY,
            EStatistic.SeeingRedLostCurrency => StatisticsHelper.LOST_CURRENCY_SR_KEY,
            EStatistic.GreenVisionCurrenyHit => StatisticsHelper.GREEN_VISION_CURRENCY_HIT,
            EStatistic.ImpermanenceMaxTime => StatisticsHelper.MAX_STACK_IMPERMANENCE,
            EStatistic.StatAddon => StatisticsHelper.STAT_ADDON,
            _ => string.Empty,
        };
    }
    #endregion
}
