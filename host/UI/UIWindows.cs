// The window prefabs of the game, as addressable assets under "UI/...": each is the game's own window class with the
// children its serialized fields name, blank art, and texts that carry localization terms.
using System.Collections.Generic;
using Coffee.UIExtensions;
using I2.Loc;
using Peldedex.UI;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using static Host.UIParts;

namespace Host
{
    /// <summary>
    /// Builds the run's window prefabs and registers each under a key. Other code opens them by
    /// these keys: the HUD's level-up flow and gameplay overlay, and the game over screen's Run
    /// Stats button.
    /// </summary>
    public static class UIWindows
    {
        /// <summary>
        /// SkillRunStats is not a window. It is the row prefab that the tab window and the run end
        /// window fill their skill lists with.
        /// </summary>
        public const string Sin = "UI/Sin", LevelUp = "UI/LevelUp", ConfirmSlot = "UI/ConfirmSlot", Treasure = "UI/Treasure",
            Pause = "UI/Pause", Tab = "UI/Tab", GameOver = "UI/GameOver", GameComplete = "UI/GameComplete",
            RunEndStats = "UI/RunEndStats", Shrine = "UI/Shrine", BossDefeated = "UI/BossDefeated",
            Tutorial = "UI/Tutorial", TutorialObjective = "UI/TutorialObjective", SkillRunStats = "UI/SkillRunStats";

        /// <summary>Builds every window once per session (the catalogue forgets them when the engine resets).</summary>
        public static void Build(PlayerCharacterList characters)
        {
            // The pause key marks the whole set as built. Once it is registered, later calls
            // return here, so no window is made or registered twice.
            if (AddressableCatalog.Contains(Pause)) return;
            // Terms go into the English table before any window text that names them is made.
            AddTerms();
            MakeSinWindow();
            MakeLevelUpWindow(characters);
            MakeConfirmWindow(characters);
            MakeTreasureWindow();
            MakePauseWindow();
            MakeTabWindow();
            // One builder makes both end screens. They differ only in key, name, title term and
            // the won flag, which turns on the win animation and the difficulty unlock.
            MakeGameOverWindow(GameOver, "Game Over Window", "UI/GameOver/Title", false, characters);
            MakeGameOverWindow(GameComplete, "Game Complete Window", "UI/GameComplete/Title", true, characters);
            MakeRunEndStatsWindow();
            MakeShrineWindow();
            // The boss defeated display is a plain UIWindow with a localized title and a close
            // duration of 0.
            UIParts.Window<UIWindow>(BossDefeated, "Boss Defeated Display", (go, w) => { w.Set("_closeDuration", 0f); go.UiText("Title", "UI/BossDefeated/Title"); });
            MakeTutorialWindow<TutorialWindow>(Tutorial, "Tutorial Window");
            MakeTutorialWindow<TutorialObjectiveWindow>(TutorialObjective, "Tutorial Objective Window", objective: true);
        }

        static void AddTerms()
        {
            Term("UI/Sin/Continue", "Continue");
            Term("UI/LevelUp/Title", "Level Up!");
            Term("UI/LevelUp/Reroll", "Reroll");
            Term("UI/LevelUp/RerollSin", "Reroll Sin");
            Term("UI/LevelUp/Rerolls", "Rerolls");
            Term("UI/Confirm/Title", "Place your skill on the grid");
            Term("UI/Treasure/Title", "Treasure!");
            Term("UI/Treasure/Idle", "Mash to open");
            Term("UI/Treasure/Mash", "Mash!");
            Term("UI/Treasure/Open", "Opening...");
            Term("UI/Treasure/Skip", "Skip");
            Term("UI/Treasure/Continue", "Continue");
            Term("UI/Pause/Title", "Paused");
            Term("UI/Pause/Resume", "Resume");
            Term("UI/Pause/Quit", "Quit");
            Term("UI/Tab/Title", "Run Overview");
            Term("UI/Tab/Skills", "Skills");
            Term("UI/GameOver/Title", "Game Over");
            Term("UI/GameComplete/Title", "Victory!");
            Term("UI/GameOver/Stats", "Run Stats");
            Term("UI/GameOver/Hub", "Back to Hub");
            Term("UI/RunEnd/Title", "Run Stats");
            Term("UI/RunEnd/Kills", "Enemies killed");
            Term("UI/RunEnd/Currency", "Currency");
            Term("UI/RunEnd/Time", "Time");
            Term("UI/RunEnd/Level", "Level");
            Term("UI/RunEnd/Difficulty", "Difficulty");
            Term("UI/RunEnd/Interactables", "Interactables used");
            Term("UI/RunEnd/Meta", "Bass / Scream / Rhythm / Shredding");
            Term("UI/Shrine/Title", "Shrine");
            Term("UI/BossDefeated/Title", "Boss Defeated!");
            Term("UI/Tutorial/Next", "Next");
            Term("UI/Tutorial/Previous", "Previous");
            Term("UI/Tutorial/Close", "Close");
        }

        /// <summary>
        /// The sin window is handed the sin art, the vinyl image, three Localize components and a
        /// Continue button.
        /// </summary>
        static void MakeSinWindow() => UIParts.Window<SinWindow>(Sin, "Sin Window", (go, w) =>
        {
            go.Add<Canvas>(); // own canvas, as the art needs one
            // The window receives each text's Localize, not the text itself.
            var name = go.UiText("Sin Name").gameObject.Add<Localize>();
            var job = go.UiText("Sin Job").gameObject.Add<Localize>();
            var line = go.UiText("Sin Line").gameObject.Add<Localize>();
            w.Set("_sinImage", go.UiImg("Sin Art")).Set("_vinylImage", go.UiImg("Vinyl"))
             .Set("_sinName", name).Set("_sinJob", job).Set("_sinText", line)
             .Set("_linkedButton", go.UiButton("Continue", "UI/Sin/Continue"));
        });

        /// <summary>A card of the choice window: the skill information and the button that locks it in.</summary>
        static SkillInformationDisplay Card(GameObject parent, string name, LevelUpWindow window, int index)
        {
            // The card is the lock-in button itself. Index and choice index both take the card's
            // position, which the confirm window passes as -1.
            var lockIn = parent.UiButton<LockInSkillButton>(name);
            // The upgrade type is the enum value just before EUpgradeType.MAX.
            lockIn.Set("_index", index).Set("_choiceIndex", index).Set("_window", window).Set("_upgradeType", (EUpgradeType)((int)EUpgradeType.MAX - 1));
            var go = lockIn.gameObject;
            var element = go.Add<UIElement>();
            var title = go.UiText("Title");
            var rarity = go.UiText("Rarity");
            // The type's Localize is made here. The rarity's Localize is made by the loop below
            // and fetched back with GetComponent when the display is built, so the loop must run
            // first.
            var type = go.UiText("Type").gameObject.Add<Localize>();
            // The rarity and type Localize each get a ClearOnLocalizeEmpty on their own object,
            // whose OnLocalize is added as a persistent listener to that Localize's event.
            foreach (var cleared in new[] { rarity.gameObject.Add<Localize>(), type })
                cleared.LocalizeEvent.AddPersistentListener(cleared.gameObject.Add<ClearOnLocalizeEmpty>(), nameof(ClearOnLocalizeEmpty.OnLocalize));
            // The highlight, frame and header objects, one per skill kind, start inactive for the
            // display to switch on.
            GameObject Flag(string n) { var o = go.UiRect(n); o.SetActive(false); return o; }
            // Each field takes a child made here. The seven icon and rarity images start with the
            // blank sprite through UiImg.
            var display = go.Add<SkillInformationDisplay>(
                ("_localizedTitle", title.gameObject.Add<Localize>()), ("_localizedTitleTextField", title),
                ("_localizedRarity", rarity.GetComponent<Localize>()), ("_localizedRarityTextField", rarity),
                ("_tagsTextField", go.UiText("Tags")), ("_localizedType", type),
                ("_localizedDescription", go.UiText("Description").gameObject.Add<Localize>()), ("_localizedStats", go.UiText("Stats")),
                ("_passiveIcon", go.UiImg("Passive Icon")), ("_weaponIcon", go.UiImg("Weapon Icon")), ("_abilityIcon", go.UiImg("Ability Icon")),
                ("_characterIcon", go.UiImg("Character Icon")), ("_passiveRarity", go.UiImg("Passive Rarity")),
                ("_weaponRarity", go.UiImg("Weapon Rarity")), ("_abilityRarity", go.UiImg("Ability Rarity")), ("_emptySprite", Make.Blank),
                ("_rarityHeader", Flag("Rarity Header")), ("_uiElement", element),
                ("_highlightWeapon", Flag("Highlight Weapon")), ("_highlightPassive", Flag("Highlight Passive")),
                ("_highlightAbility", Flag("Highlight Ability")), ("_highlightCharacter", Flag("Highlight Character")),
                ("_frameWeapon", Flag("Frame Weapon")), ("_framePassive", Flag("Frame Passive")),
                ("_frameAbility", Flag("Frame Ability")), ("_frameCharacter", Flag("Frame Character")),
                ("_headerWeapon", Flag("Header Weapon")), ("_headerPassive", Flag("Header Passive")),
                ("_headerAbility", Flag("Header Ability")), ("_headerCharacter", Flag("Header Character")),
                ("_weaponSelectFX", go.UiRect("Weapon FX").Add<UIParticle>()), ("_passiveSelectFX", go.UiRect("Passive FX").Add<UIParticle>()),
                ("_abilitySelectFX", go.UiRect("Ability FX").Add<UIParticle>()), ("_characterSelectFX", go.UiRect("Character FX").Add<UIParticle>()),
                ("_upperSpacer", go.UiRect("Upper Spacer")), ("_lowerSpacer", go.UiRect("Lower Spacer")));
            return display;
        }

        /// <summary>
        /// Three cards, indices 0 to 2, each tied back to this window.
        /// </summary>
        static void MakeLevelUpWindow(PlayerCharacterList characters) => UIParts.Window<LevelUpWindow>(LevelUp, "Level Up Window", (go, w) =>
        {
            go.UiText("Title", "UI/LevelUp/Title");
            var sinName = go.UiText("Sin Name").gameObject.Add<Localize>();
            var sinJob = go.UiText("Sin Job").gameObject.Add<Localize>();
            var cards = new List<SkillInformationDisplay>();
            for (int i = 0; i < 3; i++) cards.Add(Card(go, $"Card {i + 1}", w, i));
            // Reroll and Reroll Sin are plain buttons with a Cost text. Each gets a RerollButton
            // that writes to that text, and the same texts also go to the window in one-item
            // lists.
            var reroll = go.UiButton("Reroll", "UI/LevelUp/Reroll");
            var rerollCost = reroll.gameObject.UiText("Cost");
            var rerollButton = reroll.gameObject.Add<RerollButton>(("_text", rerollCost));
            var rerollSin = go.UiButton("Reroll Sin", "UI/LevelUp/RerollSin");
            var rerollSinCost = rerollSin.gameObject.UiText("Cost");
            var rerollSinButton = rerollSin.gameObject.Add<RerollButton>(("_text", rerollSinCost));
            var rerolls = go.UiRect("Rerolls");
            rerolls.UiText("Label", "UI/LevelUp/Rerolls");
            // The Amount object is looked up again by name to put RerollDisplay on it, since
            // UiRect's result was not kept.
            rerolls.UiRect("Amount").Add<TextMeshProUGUI>();
            rerolls.transform.Find("Amount").gameObject.Add<RerollDisplay>();
            // The window also gets the character list passed down from Build.
            w.Set("_optionDisplays", cards).Set("_rerollButton", rerollButton).Set("_rerollSinButton", rerollSinButton)
             .Set("_rerollTexts", new List<TMP_Text> { rerollCost }).Set("_rerollIcons", new List<Image> { go.UiImg("Reroll Icon") })
             .Set("_rerollSinTexts", new List<TMP_Text> { rerollSinCost }).Set("_rerollSinIcons", new List<Image> { go.UiImg("Reroll Sin Icon") })
             .Set("_sinName", sinName).Set("_sinJob", sinJob).Set("_playerCharacterList", characters);
        });

        /// <summary>The slot confirmation: the chosen card and the grid, whose free slots lock the new weapon in.</summary>
        static void MakeConfirmWindow(PlayerCharacterList characters) => UIParts.Window<LevelUpWindow>(ConfirmSlot, "Slot Confirmation Window", (go, w) =>
        {
            // The confirm window reuses LevelUpWindow, with one card and a lock-in grid instead of
            // three choices.
            go.UiText("Title", "UI/Confirm/Title");
            // The chosen card takes choice index -1, and its button is made non-interactable, so
            // it cannot be pressed.
            var card = Card(go, "Chosen", w, -1);
            card.GetComponent<UnityEngine.UI.Button>().interactable = false;
            var grid = go.UiRect("Grid");
            var controller = grid.Add<WeaponsUIController>();
            var slots = new List<WeaponUISubSlotController>();
            // Thirteen lock-in buttons, named as in the HUD grid with index 12 as the discard.
            // Each carries its grid index, choice index -1 and NewActive as the upgrade type.
            for (int i = 0; i < 13; i++)
            {
                var lockIn = grid.UiButton<LockInSkillButton>(i == 12 ? "Discard" : $"Slot {i / 3 + 1}-{i % 3 + 1}");
                lockIn.Set("_index", i).Set("_choiceIndex", -1).Set("_window", w).Set("_upgradeType", EUpgradeType.NewActive);
                // GridSlot builds the slot on the button's own object, and its fill step gives the
                // level-up slot variant its window and its lock-in button.
                slots.Add(HudParts.GridSlot<WeaponUISubSlotControllerLevelUp>(lockIn.gameObject, s => s.Set("_levelUpWindow", w).Set("_lockinButton", lockIn)));
                if (i == 0)   // the slot the tutorial points at when a weapon or an ability is to be placed
                    lockIn.gameObject.Add<TutorialForcedSelected>(("_relatedTag", EPlayerWeaponTags.Weapon | EPlayerWeaponTags.Ability));
            }
            // Same controller wiring as the HUD's WeaponGrid, but without the beat animators.
            controller.Set("_weaponSlots", slots).Set("_passiveSlots", HudParts.PassiveSlots(grid, PlayerSkills.MAX_PASSIVES_AMOUNT)).Set("_mainWeaponSlot", HudParts.MainSlot(grid));
            w.Set("_optionDisplays", new List<SkillInformationDisplay> { card }).Set("_playerCharacterList", characters);
        });

        static void MakeTreasureWindow() => UIParts.Window<TreasureWindow>(Treasure, "Treasure Window", (go, w) =>
        {
            go.UiText("Title", "UI/Treasure/Title");
            var chest = go.UiImg("Chest");
            chest.transform.localPosition = new Vector3(0f, 200f, 0f); // falls into place
            // With the chest placed 200 units up, the intro moves it down 200 over 0.5 s, ending
            // at y 0.
            var intro = chest.gameObject.Add<UIMoveTween>(("_unscaledTime", true),
                ("_moves", Steps("MoveData", new[] { ("MoveDifferenceAmount", (object)new Vector3(0f, -200f, 0f)), ("MoveDuration", 0.5f) })));
            // The shake has three steps of 0.05 s each: +8, then -8, then a step with only its
            // duration set. It does not play on enable.
            go.Add<UIRotateTween>(("_rotationTarget", chest.transform), ("_playOnEnable", false), ("_unscaledTime", true), ("_rotations", new List<RotationData>
                { new RotationData { RotationAmount = 8f, RotationDuration = 0.05f }, new RotationData { RotationAmount = -8f, RotationDuration = 0.05f }, new RotationData { RotationDuration = 0.05f } }));
            var animator = chest.gameObject.Add<Animator>();
            var lockImage = go.UiImg("Lock");
            var lockAnimator = lockImage.gameObject.Add<Animator>();
            var action = go.UiText("Action", "UI/Treasure/Idle");
            var currency = go.UiRect("Currency");
            // The currency display, Skip and Continue all start hidden.
            currency.SetActive(false);
            var currencyText = currency.UiText("Amount", null, "0");
            var skipRow = go.UiRect("Skip Row");
            var skip = skipRow.UiButton("Skip", "UI/Treasure/Skip");
            skip.gameObject.SetActive(false);
            var next = go.UiButton("Continue", "UI/Treasure/Continue");
            next.gameObject.SetActive(false);
            var input = go.UiRect("Mash Prompt");
            var sequence = new List<TreasureSequence>();
            // The eight stages share velocity, deceleration, currency duration and mash term; they
            // differ only in animation name, Crack0 to Crack7.
            for (int i = 0; i < 8; i++)
                sequence.Add(new TreasureSequence { ProgressVelocity = 2f, ProgressDecceleration = 2f, CurrencyDuration = new BeatSecondVariable(0.5f), AnimationName = $"Crack{i}", MashTerm = "UI/Treasure/Mash" });
            // Displays makes three inactive holders, each with an Image child, and returns the
            // images. The rarity images are then added to the same holders through each image's
            // parent.
            List<Image> Displays(string n) { var list = new List<Image>(); for (int i = 0; i < 3; i++) { var holder = go.UiRect($"{n} {i + 1}"); holder.SetActive(false); list.Add(holder.UiImg("Image")); } return list; }
            var activeImages = Displays("Upgrade Active");
            var passiveImages = Displays("Upgrade Passive");
            var activeRarities = new List<Image>(); var passiveRarities = new List<Image>();
            foreach (var i in activeImages) activeRarities.Add(i.transform.parent.gameObject.UiImg("Rarity"));
            foreach (var i in passiveImages) passiveRarities.Add(i.transform.parent.gameObject.UiImg("Rarity"));
            var bonus = new List<GameObject>(); var bonusText = new List<TMP_Text>();
            // Three hidden bonus currency objects, each with its amount text, kept in matching
            // order in two lists.
            for (int i = 0; i < 3; i++) { var b = go.UiRect($"Bonus Currency {i + 1}"); b.SetActive(false); bonus.Add(b); bonusText.Add(b.UiText("Amount")); }
            var left = go.UiImg("Progress Left"); var right = go.UiImg("Progress Right");
            // Besides the objects above, the window gets the input asset with "UI/Cancel" as its
            // cancel action's name, the idle and opening texts as localized strings, and every
            // beat-second timing set to 0.25 s.
            w.Set("_coinsAquiredSprite", Make.Blank).Set("_fallingChestSprite", Make.Blank).Set("_chestDisplay", chest).Set("_lockDisplay", lockImage)
             .Set("_progressBarLeft", left).Set("_progressBarRight", right).Set("_inputButton", input)
             .Set("_progressMarkerLeft", go.UiRect("Marker Left").GetComponent<RectTransform>()).Set("_progressMarkerRight", go.UiRect("Marker Right").GetComponent<RectTransform>())
             .Set("_currencyDisplay", currencyText).Set("_currencyObject", currency).Set("_animator", animator).Set("_lockAnimator", lockAnimator)
             .Set("_timeBeforeIntroCompleteRegainControl", new BeatSecondVariable(0.25f)).Set("_fullSequence", sequence)
             .Set("_idleText", new LocalizedString("UI/Treasure/Idle")).Set("_openText", new LocalizedString("UI/Treasure/Open"))
             .Set("_minimalTimeBeforeCompleteAnimation", new BeatSecondVariable(0.25f)).Set("_waitTimeBeforeShowingRewards", new BeatSecondVariable(0.25f))
             .Set("_timeForContinueButtonIn", new BeatSecondVariable(0.25f)).Set("_waitTimeAfterComplete", new BeatSecondVariable(0.25f))
             .Set("_actionText", action.GetComponent<Localize>()).Set("_linkedParent", go.transform)
             .Set("_inputAsset", BootScene.Input).Set("_uiCancelActionString", "UI/Cancel")
             .Set("_activeImageUpgradeDisplays", activeImages).Set("_activeRarityUpgradeDisplays", activeRarities)
             .Set("_passiveImageUpgradeDisplays", passiveImages).Set("_passiveRarityUpgradeDisplays", passiveRarities)
             .Set("_bonusCurrencyObjects", bonus).Set("_bonusCurrencyText", bonusText)
             .Set("_skipButton", skip).Set("_continueButton", next).Set("_introTween", intro);
        });

        static void MakePauseWindow() => UIParts.Window<UIWindow>(Pause, "Pause Window", (go, w) =>
        {
            go.UiText("Title", "UI/Pause/Title");
            var resume = go.UiButton("Resume", "UI/Pause/Resume");
            // Resume both carries ResumeOnClick and closes the window through a persistent
            // listener on OnPressed.
            resume.gameObject.Add<ResumeOnClick>();
            resume.OnPressed.AddPersistentListener(w, nameof(UIWindow.Close));
            go.UiButton<QuitButton>("Quit", "UI/Pause/Quit");
        });

        static void MakeTabWindow()
        {
            // The row prefab is made and registered first, because the tab window's SkillsRunStats
            // takes the reference Make.Addressable returns.
            var display = Make.Prefab("Skill Run Stats", go =>
            {
                var name = go.UiText("Skill");
                go.Add<SkillRunStats>(("_skillName", name.gameObject.Add<Localize>()), ("_skillText", name),
                    ("_dpsText", go.UiText("DPS")), ("_damageText", go.UiText("Damage")), ("_timeOwnedText", go.UiText("Time Owned")));
            }, typeof(RectTransform));
            var displayRef = Make.Addressable(SkillRunStats, display);
            UIParts.Window<UIWindow>(Tab, "Tab Window", (go, w) =>
            {
                go.UiText("Title", "UI/Tab/Title");
                // The Character object's StatDisplay receives the character name's Localize.
                go.UiRect("Character").Add<StatDisplay>(("_currentCharacterName", go.UiText("Character Name").gameObject.Add<Localize>()));
                go.UiText("Skills Header", "UI/Tab/Skills");
                var list = go.UiRect("Skills");
                go.Add<SkillsRunStats>(("_parent", list.transform), ("_displayPrefab", displayRef));
                // Same Resume wiring as the pause window.
                var resume = go.UiButton("Resume", "UI/Pause/Resume");
                resume.gameObject.Add<ResumeOnClick>();
                resume.OnPressed.AddPersistentListener(w, nameof(UIWindow.Close));
            });
        }

        static void MakeGameOverWindow(string key, string name, string titleTerm, bool won, PlayerCharacterList characters) => UIParts.Window<GameOverWindow>(key, name, (go, w) =>
        {
            var art = new Dictionary<int, Sprite>();   // the selected character's art, one per character
            // One dictionary entry per character, keyed 0 to Count - 1, each a sprite over a new 4
            // by 4 texture. An empty character list leaves the dictionary empty.
            for (int i = 0; i < characters.PlayerCharactersInfo.Count; i++)
            {
                art[i] = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
                art[i].name = $"Game Over Art {i}";
            }
            go.UiImg("Character Art").gameObject.Add<SpriteBySelectedCharacter>(("_gameOverSprites", art));
            // A volume profile holding only a ColorAdjustments override becomes the window's
            // post-processing profile.
            var profile = ScriptableObject.CreateInstance<VolumeProfile>();
            profile.Add<ColorAdjustments>();
            GameObject Hidden(string n) { var o = go.UiRect(n); o.SetActive(false); return o; }
            var words = Hidden("Words");
            var banner = words.UiText("Banner", titleTerm);
            var buttons = go.UiRect("Buttons");
            // The button group starts at alpha 0 and both buttons start non-interactable. The
            // window is given the group and both buttons.
            var group = buttons.Add<CanvasGroup>();
            group.alpha = 0f;
            var stats = buttons.UiButton("Run Stats", "UI/GameOver/Stats", interactable: false);
            // Run Stats opens the run end stats window by key through OpenWindowInteract, whose
            // Interact is added to OnPressed as a persistent listener.
            stats.gameObject.Add<OpenWindowInteract>(("_toOpenWindow", new UnityEngine.AddressableAssets.AssetReferenceGameObject(RunEndStats)));
            stats.OnPressed.AddPersistentListener(stats.GetComponent<OpenWindowInteract>(), "Interact");
            var hub = buttons.UiButton("Back to Hub", "UI/GameOver/Hub", interactable: false);
            var loader = hub.gameObject.Add<LevelLoader>(("_targetScene", ESceneType.HUB));
            hub.OnPressed.AddPersistentListener(loader, "GoToLevel");
            var linked = new List<UIButton> { stats, hub };
            // TextColourMatcher looks up each button's "Label" child. That child exists only
            // because both buttons were given a label term.
            foreach (var button in linked)
                button.gameObject.Add<TextColourMatcher>(("_colourSource", button.GetComponent<Image>()), ("_targetText", button.transform.Find("Label").GetComponent<TMP_Text>()));
            // The pop lasts 0.3 s: up to 1.1 times size over 0.15 s, then back to 1 over 0.15 s.
            var pop = go.Add<UIScaleTween>(("_scaleTarget", go.GetComponent<RectTransform>()),
                ("_scales", Steps("ScaleData", new[] { ("TargetScale", (object)(Vector3.one * 1.1f)), ("ScaleDuration", 0.15f) }, new[] { ("TargetScale", (object)Vector3.one), ("ScaleDuration", 0.15f) })));
            // The buttons rise 40 units over 0.5 s on unscaled time.
            var rise = buttons.Add<UIMoveTween>(("_unscaledTime", true),
                ("_moves", Steps("MoveData", new[] { ("MoveDifferenceAmount", (object)new Vector3(0f, 40f, 0f)), ("MoveDuration", 0.5f) })));
            if (won)
            {
                // winning unlocks the next difficulty, as the victory UI's event does
                var modify = go.Add<ModifyDifficulty>();
                // On the victory screen, TryModifyDifficulty is registered on Run Stats after the
                // Interact listener.
                stats.OnPressed.AddPersistentListener(modify, "TryModifyDifficulty");
            }
            // The camera zoom curve is constant at 1 from 0 to 1, and the win VFX list is empty.
            w.Set("_deathGooFx", go.UiRect("Goo").Add<UIParticle>()).Set("_animation", Hidden("Skull")).Set("_sparks", Hidden("Sparks"))
             .Set("_flames", Hidden("Flames")).Set("_words", words).Set("_bannerText", banner).Set("_gameoverButtons", group)
             .Set("_linkedButtons", linked).Set("_overlay", go.UiRect("Overlay").Add<CanvasGroup>()).Set("_cameraZoomCurve", AnimationCurve.Linear(0, 1, 1, 1))
             .Set("_postProProfile", profile).Set("_textAnimator", words.Add<Animator>()).Set("_playPlayerWinAnimation", won)
             .Set("_playerWinVFX", new List<GameObject>()).Set("_scaleTween", pop).Set("_moveTween", rise);
        });

        static void MakeRunEndStatsWindow() => UIParts.Window<RunEndStatsWindow>(RunEndStats, "Run End Stats Window", (go, w) =>
        {
            go.UiText("Title", "UI/RunEnd/Title");
            // Row makes a named rect with a localized label and returns its Value text.
            TMP_Text Row(string label, string term) { var row = go.UiRect(label); row.UiText("Label", term); return row.UiText("Value"); }
            var meta = go.UiRect("Meta");
            meta.UiText("Label", "UI/RunEnd/Meta");
            w.Set("_timeWastedText", Row("Time", "UI/RunEnd/Time")).Set("_enemiesKilledText", Row("Kills", "UI/RunEnd/Kills"))
             .Set("_levelsEarnedText", Row("Level", "UI/RunEnd/Level")).Set("_currencyCollectedText", Row("Currency", "UI/RunEnd/Currency"))
             .Set("_metaBassEarned", meta.UiText("Bass")).Set("_metaScreamEarned", meta.UiText("Scream"))
             .Set("_metaRhythmEarned", meta.UiText("Rhythm")).Set("_metaShreddingEarned", meta.UiText("Shredding"))
             .Set("_difficultyText", Row("Difficulty", "UI/RunEnd/Difficulty")).Set("_interactablesUsedText", Row("Interactables", "UI/RunEnd/Interactables"));
            // References the SkillRunStats row by key. Build makes the tab window, which registers
            // that key, before this window.
            go.Add<SkillsRunStats>(("_parent", go.UiRect("Skills").transform), ("_displayPrefab", new UnityEngine.AddressableAssets.AssetReferenceGameObject(SkillRunStats)));
            var hub = go.UiButton("Back to Hub", "UI/GameOver/Hub");
            hub.OnPressed.AddPersistentListener(hub.gameObject.Add<LevelLoader>(("_targetScene", ESceneType.HUB)), "GoToLevel");
        });

        static void MakeShrineWindow() => UIParts.Window<ShrineWindow>(Shrine, "Shrine Window", (go, w) =>
        {
            var displays = new List<ShrineInformationDisplay>();
            // Three choices, numbered 1 to 3, each a button with a header Localize and a
            // description text.
            for (int i = 1; i <= 3; i++)
            {
                var choice = go.UiButton("Choice " + i);
                displays.Add(choice.gameObject.Add<ShrineInformationDisplay>(("_header", choice.gameObject.UiRect("Header").Add<TextMeshProUGUI>().gameObject.Add<Localize>()),
                    ("_description", choice.gameObject.UiText("Description")), ("_linkedButton", choice)));
            }
            // The heading's Localize is fetched with GetComponent; it exists because UiText was
            // given a term.
            w.Set("_heading", go.UiText("Heading", "UI/Shrine/Title").GetComponent<Localize>())
             .Set("_informationDisplays", displays);
        });

        /// <summary>A tutorial window: a pop-up or, shown while the game runs, an objective.</summary>
        static void MakeTutorialWindow<T>(string key, string name, bool objective = false) where T : TutorialWindow => UIParts.Window<T>(key, name, (go, w) =>
        {
            var description = go.UiText("Description").gameObject.Add<Localize>();
            var next = go.UiButton("Next", "UI/Tutorial/Next");
            if (!objective)   // the pop-up's Next answers the tutorial's Continue input too
                next.gameObject.Add<LinkInputToButton>(("_selectedAction", "TutorialUI/Continue"), ("_inputAsset", BootScene.Input));
            else             // an objective goes at once, so the next objective can open on its canvas
                w.Set("_closeDuration", 0f);
            // Header and description go in as Localize components, while the page text and image
            // go in as-is. Next, Previous and Close all get localized labels.
            w.Set("_headerDisplay", go.UiText("Header").gameObject.Add<Localize>()).Set("_descriptionDisplay", description)
             .Set("_pageDisplay", go.UiText("Page")).Set("_imageDisplay", go.UiImg("Image"))
             .Set("_nextButton", next).Set("_previousButton", go.UiButton("Previous", "UI/Tutorial/Previous"))
             .Set("_closeButton", go.UiButton("Close", "UI/Tutorial/Close"));
        });
    }
}
