// What the hub adds to the boot scene: the tracked statistics (mirrored to Steam), the quest board's quests, the
// settings loader with the settings assets, the input prompt sprite assets of ControlIcons, and the feedback form.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using AeLa.EasyFeedback;
using Peldedex.Achievements;
using Peldedex.UserSettings;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Host
{
    public static partial class BootScene
    {
        /// <summary>
        /// Order matters here: Make fills the HubData fields read below, and StableBindingIds runs
        /// before the Feedback map is added, so only the actions already in Input get hashed ids.
        /// </summary>
        static partial void AddBootContent(GameObject root)
        {
            HubData.Make();
            StableBindingIds(Input);
            // Reads the ControlIcons off the InputDistributor in the boot root and fills its five
            // sprite asset fields.
            FillControlIcons(root.GetComponentInChildren<InputDistributor>());

            // TrackedStats builds a fresh list on every call, which is written into the Stats
            // component's private field.
            root.GetComponentInChildren<Stats>().Set("_trackedStats", HubData.TrackedStats());
            // The quest loader gets the same list object that HubData.Quests holds, so both see
            // the same three quests.
            root.GetComponentInChildren<QuestLoader>().Set("_allQuests", HubData.Quests);

            // Each loader field is paired with the HubData event of the same setting, cast to the
            // SettingsScriptableEvent type of its value: int for the volumes, resolution and
            // window mode, bool for vsync.
            root.Child("Settings").Add<LoadAndApplySettings>(
                ("_masterVolume", (SettingsScriptableEvent<int>)HubData.MasterVolume), ("_musicVolume", (SettingsScriptableEvent<int>)HubData.MusicVolume),
                ("_effectsVolume", (SettingsScriptableEvent<int>)HubData.EffectsVolume), ("_UIVolume", (SettingsScriptableEvent<int>)HubData.UIVolume),
                ("_vSync", (SettingsScriptableEvent<bool>)HubData.VSync), ("_resolution", (SettingsScriptableEvent<int>)HubData.Resolution),
                ("_windowMode", (SettingsScriptableEvent<int>)HubData.WindowMode));

            // The feedback form: a hotkey toggles it; the save file and the version go with each report.
            var toggle = Input.AddActionMap("Feedback").AddAction("Toggle", InputActionType.Button, "<Keyboard>/f8");
            var feedback = root.Child("Feedback Form");
            feedback.Add<FeedbackForm>();
            var open = feedback.Add<OpenFeedbackForm>();
            // The reference wraps the F8 action created above; because it is added after
            // StableBindingIds, its binding keeps whatever id it got on creation.
            open.Toggle = InputActionReference.Create(toggle);
            feedback.Child("Additional Data").Add<FeedbackAdditionalData>(("SectionTitle", "Build"), ("SortOrder", 10));
        }

        /// <summary>An .inputactions asset keeps each binding's id from one start to the next; saved rebinds find their binding by it.</summary>
        static void StableBindingIds(InputActionAsset asset)
        {
            // Enumerating the asset walks every action of every map it holds at this point.
            foreach (var action in asset)
            {
                var bindings = Serialized.Get<List<InputBinding>>(action, "_bindings");
                for (int i = 0; i < bindings.Count; i++)
                {
                    var b = bindings[i];
                    // The id hashes the action's text with the binding's position, e.g. the third
                    // binding hashes the action's text followed by "#2". While that text is
                    // unchanged this gives the same 16-byte digest, and so the same Guid, on every
                    // start; adding, removing or reordering bindings shifts the ids of those after
                    // the change.
                    b.id = new Guid(MD5.HashData(Encoding.UTF8.GetBytes($"{action}#{i}")));
                    // InputBinding is a struct, so the changed copy has to be written back into
                    // the list.
                    bindings[i] = b;
                }
            }
        }

        /// <summary>The glyph sprite assets of the ControlIcons asset: one sprite per control path, and a fallback.</summary>
        static void FillControlIcons(InputDistributor distributor)
        {
            var icons = Serialized.Get<ControlIcons>(distributor, "_controlIcons");
            // Thirteen keyboard and mouse controls, f8 among them for the feedback hotkey; with
            // the appended fallback this makes 14 sprites.
            string[] keys = { "e", "space", "q", "tab", "escape", "a", "d", "1", "2", "enter", "f8", "leftButton", "position" };
            // One control list serves all four gamepad assets, so each has the same 9 entries once
            // the fallback is counted.
            string[] pad = { "buttonSouth", "buttonWest", "buttonNorth", "buttonEast", "leftStick", "dpad", "start", "select" };
            icons.Set("_keyboardAsset", HubData.SpriteAsset("Keyboard", keys));
            icons.Set("_xboxAsset", HubData.SpriteAsset("Xbox", pad));
            icons.Set("_playstationAsset", HubData.SpriteAsset("PlayStation", pad));
            icons.Set("_switchAsset", HubData.SpriteAsset("Switch", pad));
            icons.Set("_steamDeckAsset", HubData.SpriteAsset("SteamDeck", pad));
        }
    }

    /// <summary>The hub's data assets, made once per start: quests and their rewards, merchant items, NPC dialogue, settings.</summary>
    public static class HubData
    {
        /// <summary>
        /// These fields are set by Make and are null until it has run.
        /// </summary>
        public static IntScriptableEvent MasterVolume, MusicVolume, EffectsVolume, UIVolume, Resolution, WindowMode;
        public static BoolScriptableEvent VSync;
        public static List<Quest> Quests;
        public static MerchantDatabase Merchant;
        public static HubDialogue DevilDialogue, MerchantDialogue, BrokerDialogue;
        public static Reward MerchantUnlock, BrokerUnlock, EnvySinUnlock, SecondCharacterUnlock;

        /// <summary>Steam ids of the tracked statistics and achievements.</summary>
        public const string RunsStat = "STAT_RUNS", FirstRunAchievement = "ACH_FIRST_RUN", QuestsStat = "STAT_QUESTS",
            FirstQuestAchievement = "ACH_FIRST_QUEST", ShopStat = "STAT_SHOP_UPGRADES", FirstPurchaseAchievement = "ACH_FIRST_PURCHASE",
            CurrencyStat = "STAT_CURRENCY";

        /// <summary>
        /// Each call creates new assets and replaces the static fields, so a caller that kept the
        /// old objects keeps the old set. The Devil dialogue made last refers to quest 1 only by
        /// its id.
        /// </summary>
        public static void Make()
        {
            MakeSettings();
            MakeQuests();
            MakeMerchant();
            MakeDialogues();
        }

        static void MakeSettings()
        {
            // Each volume event defaults to 100.
            MasterVolume = Host.Make.Asset<IntScriptableEvent>("MasterVolume", s => s.Set("_defaultValue", 100));
            MusicVolume = Host.Make.Asset<IntScriptableEvent>("MusicVolume", s => s.Set("_defaultValue", 100));
            EffectsVolume = Host.Make.Asset<IntScriptableEvent>("EffectsVolume", s => s.Set("_defaultValue", 100));
            UIVolume = Host.Make.Asset<IntScriptableEvent>("UIVolume", s => s.Set("_defaultValue", 100));
            VSync = Host.Make.Asset<BoolScriptableEvent>("VSync", s => s.Set("_defaultValue", true));
            Resolution = Host.Make.Asset<IntScriptableEvent>("Resolution", s => s.Set("_defaultValue", IntResolutionDropdownSetting.DEFAULT_FALLBACK_RESOLUTION));
            // The window mode default stores the FullScreenWindow enum as its int.
            WindowMode = Host.Make.Asset<IntScriptableEvent>("WindowMode", s => s.Set("_defaultValue", (int)FullScreenMode.FullScreenWindow));
        }

        public static List<TrackedStat> TrackedStats()
        {
            // A stat maps its StatisticsHelper key to its own platform id, while each achievement
            // uses one id for both fields; e.g. ("ACH_TEN_RUNS", 10) becomes an achievement with
            // _valueToReach 10 on the run count stat.
            TrackedStat Stat(string key, string steamId, params (string id, int value)[] achievements) => new TrackedStat()
                .Set("_ids", new StatPlatformIDs { InternalID = key, SteamID = steamId })
                .Set("_achievements", achievements.Select(a => new TrackedStat.TrackedAchievement()
                    .Set("_ids", new StatPlatformIDs { InternalID = a.id, SteamID = a.id }).Set("_valueToReach", a.value)).ToList());
            // A stat given no achievements gets an empty _achievements list, not null, because its
            // params array is empty.
            return new List<TrackedStat>
            {
                Stat(StatisticsHelper.CURRENCY_KEY, CurrencyStat),
                Stat(StatisticsHelper.META_BASS_KEY, "STAT_BASS"),
                Stat(StatisticsHelper.META_RHYTHM_KEY, "STAT_RHYTHM"),
                Stat(StatisticsHelper.META_SCREAM_KEY, "STAT_SCREAM"),
                Stat(StatisticsHelper.META_SHREDDING_KEY, "STAT_SHREDDING"),
                Stat(StatisticsHelper.RUN_COUNT_KEY, RunsStat, (FirstRunAchievement, 1), ("ACH_TEN_RUNS", 10)),
                Stat(StatisticsHelper.WIN_COUNT_KEY, "STAT_WINS", ("ACH_FIRST_WIN", 1)),
                Stat(StatisticsHelper.QUEST_COMPLETED, QuestsStat, (FirstQuestAchievement, 1)),
                Stat(StatisticsHelper.SHOP_UPGRADES_BOUGHT_KEY, ShopStat, (FirstPurchaseAchievement, 1)),
                Stat(StatisticsHelper.BROKER_ORDERS_BOUGHT_KEY, "STAT_BROKER_ORDERS"),
                Stat(StatisticsHelper.ENEMIES_SLAIN, "STAT_ENEMIES_SLAIN", ("ACH_SLAYER", 100)),
                Stat(StatisticsHelper.BREAKABLES_BROKEN_KEY, "STAT_BREAKABLES_BROKEN"),
                Stat(StatisticsHelper.MAX_DIFFICULTY_KEY, "STAT_MAX_DIFFICULTY", ("ACH_DIFFICULTY_5", 5)),
            };
        }

        /// <summary>
        /// Every reward is flagged as an unlock and gets a blank icon, its amount as
        /// _amountToUnlock, and a name term under Hub/Reward/&lt;name&gt;. The extra field pairs
        /// are set afterwards, so one naming a common field would overwrite it.
        /// </summary>
        static T Reward<T>(string name, string text, int amount, params (string, object)[] fields) where T : Reward =>
            Host.Make.Asset<T>(name, r =>
            {
                r.Set("_amountToUnlock", amount).Set("_icon", Host.Make.Blank).Set("_name", HubKit.Term("Hub/Reward/" + name, text)).Set("_isUnlock", true);
                foreach (var (f, v) in fields) r.Set(f, v);
            });

        static void MakeQuests()
        {
            // The Merchant unlock's item ids 1, 2 and 3 are the Id values the merchant items get
            // in MakeMerchant; the Broker unlock lists none.
            MerchantUnlock = Reward<MerchantTierReward>("MerchantUnlock", "The Merchant opens shop", 1, ("_hubUnlock", "Merchant"), ("_merchantItems", new List<int> { 1, 2, 3 }));
            BrokerUnlock = Reward<MerchantTierReward>("BrokerUnlock", "The Broker sets up", 1, ("_hubUnlock", "Broker"), ("_merchantItems", new List<int>()));
            EnvySinUnlock = Reward<SinBitUnlockReward>("EnvyUnlock", "Envy joins the sins", 2);
            SecondCharacterUnlock = Reward<BitUnlockReward>("AmyUnlock", "Amy joins the band", 1, ("key", StatisticsHelper.UNLOCKED_PLAYER_CHARACTERS));

            // Every quest tracks one statistic, sits on tab 0 at its placement, and builds its
            // description from title and target; e.g. quest 2 reads "Collect 100 coins: reach
            // 100".
            Quest MakeQuest(int id, string title, Vector2Int placement, EStatistic statistic, int toReach, params Reward[] rewards) =>
                Host.Make.Asset<Quest>("Quest" + id, q => q.Set("_id", id)
                    .Set("_name", HubKit.Term($"Hub/Quest/{id}", title))
                    .Set("_description", HubKit.Term($"Hub/Quest/{id}/Description", $"{title}: reach {toReach}"))
                    .Set("_icon", Host.Make.Blank).Set("_questTabIndex", 0).Set("_questTabPlacement", placement)
                    .Set("_statisticKey", new List<Quest.StatisticKeyPart> { new Quest.StatisticKeyPart { Statistic = statistic } })
                    .Set("_numberToReach", toReach).Set("_rewards", rewards.ToList()));

            // The first-run quest carries two rewards, opening both the Merchant and the Broker.
            var firstRun = MakeQuest(1, "Play a first run", new Vector2Int(0, 0), EStatistic.RunCount, 1, MerchantUnlock, BrokerUnlock);
            var rich = MakeQuest(2, "Collect 100 coins", new Vector2Int(0, 1), EStatistic.TotalCurrencyCollected, 100, EnvySinUnlock);
            var win = MakeQuest(3, "Win a run", new Vector2Int(1, 0), EStatistic.WinCount, 1, SecondCharacterUnlock);
            // Only one link is made: rich becomes firstRun's East child, and win is not set as any
            // quest's child.
            firstRun.ChildQuests[ECardinalDirection.East] = rich;
            Quests = new List<Quest> { firstRun, rich, win };
        }

        static void MakeMerchant()
        {
            // Costs map each statistic to an amount. The before item, when given, is stored in
            // _itemToBuyBeforeVisible; only Greed passes one, ToughSkin.
            MerchantItem Item(int id, string name, string text, EMerchantCategory category, Dictionary<EStatistic, int> costs, Reward reward, MerchantItem before = null) =>
                Host.Make.Asset<MerchantItem>(name, i => i.Set("Id", id).Set("_reward", reward)
                    .Set("_description", HubKit.Term($"Hub/Merchant/{name}/Description", text))
                    .Set("_costs", costs).Set("_categories", category).Set("_itemToBuyBeforeVisible", before));

            // ToughSkin costs 5 MetaBass and 2 MetaRhytm, and its reward's amount is 0 while the
            // other rewards here use 1, 2 or 4.
            var health = Item(1, "ToughSkin", "More health for every character", EMerchantCategory.Character,
                new Dictionary<EStatistic, int> { [EStatistic.MetaBass] = 5, [EStatistic.MetaRhytm] = 2 },
                Reward<BitUnlockReward>("ToughSkinReward", "Tough skin", 0, ("key", StatisticsHelper.CHARACTER_STAT_UNLOCK + (int)EMerchantTier.Tier1)));
            var shrines = Item(2, "Shrines", "Shrines appear in the world", EMerchantCategory.Environment,
                new Dictionary<EStatistic, int> { [EStatistic.MetaScream] = 3 },
                Reward<BitUnlockReward>("ShrinesReward", "Shrines", 1, ("key", StatisticsHelper.CHUNK_SPAWNABLES_UNLOCK)));
            var greed = Item(3, "Greed", "The sin of Greed can be met", EMerchantCategory.Sin,
                new Dictionary<EStatistic, int> { [EStatistic.MetaShredding] = 4 },
                Reward<SinBitUnlockReward>("GreedReward", "Greed", 4), health);
            // The database lists the three items in Id order 1, 2, 3.
            Merchant = Host.Make.Asset<MerchantDatabase>("MerchantDatabase", d => d.Set("_items", new List<MerchantItem> { health, shrines, greed }));
        }

        static void MakeDialogues()
        {
            // With _randomDialogueChance at 100 and one random option, each NPC has a single
            // random line. questLines defaults to an empty map, so _questDialogue is never null.
            HubDialogue Dialogue(string name, ENPCS npc, string job, string line, Dictionary<DictionaryQuestInt, DialogueOption> questLines = null) =>
                Host.Make.Asset<HubDialogue>(name + "Dialogue", d => d.Set("_npc", npc).Set("_vinylVisual", Host.Make.Blank)
                    .Set("_name", HubKit.Term($"Hub/NPC/{name}", name)).Set("_job", HubKit.Term($"Hub/NPC/{name}/Job", job))
                    .Set("_randomDialogueChance", 100f)
                    .Set("_randomDialogueOptions", new List<DialogueOption> { new DialogueOption(HubKit.Term($"Hub/NPC/{name}/Line", line), default) })
                    .Set("_questDialogue", questLines ?? new Dictionary<DictionaryQuestInt, DialogueOption>()));

            // The Devil's quest line is keyed by QuestId 1, the first-run quest.
            DevilDialogue = Dialogue("Devil", ENPCS.Devil, "Keeper of quests", "Prove yourself, and the hub will grow.",
                new Dictionary<DictionaryQuestInt, DialogueOption>
                {
                    [new DictionaryQuestInt { QuestId = 1 }] = new DialogueOption(HubKit.Term("Hub/NPC/Devil/FirstRunDone", "A first run! The shops will open."), default),
                });
            MerchantDialogue = Dialogue("Merchant", ENPCS.Merchant, "Seller of upgrades", "Essences for power, friend.");
            BrokerDialogue = Dialogue("Broker", ENPCS.Broker, "Trader of resources", "Buy low, sell high.");
        }

        /// <summary>
        /// Makes one blank 32 by 32 sprite per control plus a last "fallback" entry. Both tables
        /// grow together, so each character's glyphIndex equals its glyph's index; e.g. the
        /// keyboard fallback gets index 13 and a gamepad fallback index 8.
        /// </summary>
        public static TMP_SpriteAsset SpriteAsset(string name, string[] controls)
        {
            var asset = ScriptableObject.CreateInstance<TMP_SpriteAsset>();
            asset.name = name;
            foreach (var control in controls.Append("fallback"))
            {
                var sprite = Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
                // Sprite names join the asset name and the control name, e.g. "Keyboard space".
                sprite.name = $"{name} {control}";
                asset.spriteGlyphTable.Add(new TMP_SpriteGlyph { index = (uint)asset.spriteGlyphTable.Count, sprite = sprite });
                asset.spriteCharacterTable.Add(new TMP_SpriteCharacter { name = control, glyphIndex = (uint)asset.spriteCharacterTable.Count });
            }
            return asset;
        }
    }
}
