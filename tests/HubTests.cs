using System.IO;
using System.Linq;
using Host;
using Places = Host.Scenes.HubPlaces;
using Peldedex;
using Peldedex.UI;
using StandIn;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Tests
{
    // The hub: leaving it (job 6), input prompts (10), cursor (11), NPCs and their windows (48-54), settings and
    // rebinding (55-57), statistics and achievements (61-62), credits, version and feedback (65-67), quitting (1), the
    // announcements' slide (76).
    public class HubTests : Session
    {
        static Vector3 HeroAt => Hero.Instance.transform.position;
        static UIWindow TopWindow => UICanvas.GetCanvasWindowStack(ECanvasType.Main).TopWindow;

        /// <summary>Holds the stick toward the place until the hero stands there.</summary>
        static void WalkTo(Vector2 place, System.Func<bool> until = null, float within = 0.3f)
        {
            // By default the walk ends within `within` of the place.
            until ??= () => Vector2.Distance(place, HeroAt) < within;
            Assert.True(RunUntil(() =>
            {
                if (until()) return true;
                // The direction is worked out again each frame so the hero steers to the place,
                // normalized to a full push.
                InputDevices.SetValue(BootScene.MoveAction, (place - (Vector2)HeroAt).normalized);
                return false;
            }, 15f), $"the hero did not reach {place}");
            // The stick is let go and a step run so the hero does not keep walking into the next
            // part of the test.
            InputDevices.SetValue(BootScene.MoveAction, Vector2.zero);
            Engine.Step();
        }

        static void Press(string action)
        {
            // Held for one step so the action sees a press, then released.
            InputDevices.Press(action);
            Engine.Step();
            InputDevices.Release(action);
        }

        static T Opened<T>() where T : Component
        {
            // Waits for full alpha, not just for the window to be on top, so it has finished
            // fading in.
            Assert.True(RunUntil(() => TopWindow != null && TopWindow.GetComponent<T>() != null && TopWindow.GetComponent<CanvasGroup>().alpha >= 1f, 10f), $"no {typeof(T).Name} window opened");
            return TopWindow.GetComponent<T>();
        }

        /// <summary>
        /// An instance property: each session has its own DataFolder.
        /// </summary>
        string SaveFile => Path.Combine(DataFolder, "Saves", "data");

        static bool Shows(string text) => UIInput.Look().Any(line => line.Contains(text));

        static void Click(string button)
        {
            // Click returns false while the button can't be clicked yet; it is retried for 3 s,
            // then a step lets the click act.
            Assert.True(RunUntil(() => UIInput.Click(button), 3f), $"could not click {button}");
            Engine.Step();
        }

        /// <summary>Talks to an NPC: its dialogue plays, then Continue opens its own window.</summary>
        static T TalkTo<T>(Vector2 npc, string line) where T : Component
        {
            WalkTo(npc);
            Press("Player/Interact");
            Opened<DialogueWindow>();
            Assert.True(RunUntil(() => Shows(line), 2f));
            // Continue ends the dialogue and opens the NPC's own window.
            Click("Continue");
            return Opened<T>();
        }

        // A save where the first quest was rewarded: merchant and broker open, and some resources.
        static void ShopsOpen(int currency = 0, int bass = 0, int rhythm = 0)
        {
            SaveData.SetBool("Merchant", true);
            SaveData.SetBool("Broker", true);
            // Merchant item ids, dash-separated.
            SaveData.SetString(Merchant.MERCHANT_UNLOCKED_ITEMS, "1-2-3");
            StatisticsHelper.SetInt(StatisticsHelper.CURRENCY_KEY, currency);
            StatisticsHelper.SetInt(StatisticsHelper.META_BASS_KEY, bass);
            StatisticsHelper.SetInt(StatisticsHelper.META_RHYTHM_KEY, rhythm);
        }

        // Job 1: the quit button ends the game and the save is written on the way out.
        [Fact]
        public void QuitButtonWritesTheSaveAndEndsTheGame()
        {
            InHub();
            Click("Quit");
            Assert.True(Engine.Quitting);
            Assert.True(GameState.IsInShutdown);
            // Quit writes the save file on its way out.
            Assert.True(File.Exists(SaveFile));
        }

        // Job 6: walking into the start portal fades out and loads the run.
        [Fact]
        public void StartPortalTakesTheHeroToTheRun()
        {
            InHub();
            // The fade must reach 0 first; otherwise the fade-out check below could be met by the
            // hub's own fade-in.
            Assert.True(RunUntil(() => Fader.Instance.GetCurrentFadeLevel() == 0f, 2f));   // the hub faded in
            WalkTo(Places.Portal, () => Fader.Instance.GetCurrentFadeLevel() >= 1f);
            Assert.True(RunUntil(() => SceneLoader.SceneType == ESceneType.Gamescene && SceneLoader.CurrentLoadingState == EInitializationStep.Complete));
        }

        // Job 6: a teleporter moves the hero to its partner's exit and bounds the camera to that room.
        [Fact]
        public void TeleporterMovesTheHeroToTheOtherRoom()
        {
            InHub();
            // Stops once x passes 30, on the far side of the teleport; the hero lands 7 below
            // TeleporterB.
            WalkTo(Places.TeleporterA, () => HeroAt.x > 30f);
            Assert.True(Vector2.Distance(HeroAt, Places.TeleporterB + new Vector2(0, -7)) < 0.5f);
            Assert.Equal("Back Room Bounds", MainCamera.Instance.BoundCollider.name);
            Assert.True(RunUntil(() => Fader.Instance.GetCurrentFadeLevel() == 0f, 2f));
        }

        // Jobs 10, 48: near an NPC the prompt shows its name and the interact glyph of the device in use.
        [Fact]
        public void NpcPromptShowsTheInteractGlyphOfTheDevice()
        {
            InHub();
            WalkTo(Places.Devil);
            var icon = GameObject.Find("Devil").GetComponentInChildren<InputIconImage>().GetComponent<UnityEngine.UI.Image>();
            Assert.True(RunUntil(() => Shows("Devil"), 1f));
            // Glyph sprites are named after the device and its control.
            Assert.Equal("Keyboard e", icon.sprite.name);
            InputDevices.Use(DeviceKind.PlayStation);
            Engine.Step();
            // Switching device swaps the glyph on the next step.
            Assert.Equal("PlayStation buttonWest", icon.sprite.name);
        }

        // Job 11: the custom cursor is set, confined, and swaps to its click variant while the button is held.
        [Fact]
        public void CustomCursorFollowsTheMouseButton()
        {
            InHub();
            var manager = CursorManager.Instance;
            // The cursor textures are private fields, read by name.
            Assert.Same(Serialized.Get<Texture2D>(manager, "_defaultCursor"), InputDevices.CursorTexture);
            Assert.Equal(CursorLockMode.Confined, Cursor.lockState);
            InputDevices.SetMouseButton(0, true);
            Engine.Step();
            Assert.Same(Serialized.Get<Texture2D>(manager, "_clickCursor"), InputDevices.CursorTexture);
        }

        // Jobs 48, 49, 61: the merchant talks, then sells an upgrade for meta resources; the purchase is saved and
        // its statistic and achievement reach Steam.
        [Fact]
        public void MerchantSellsAnUpgradeForMetaResources()
        {
            // From 7 bass and 2 rhythm the purchase leaves 2 and 0 below, so Tough skin costs 5
            // bass and 2 rhythm.
            ShopsOpen(bass: 7, rhythm: 2);
            InHub();
            TalkTo<Merchant>(Places.Merchant, "Essences for power");
            Assert.True(RunUntil(() => Shows("Tough skin"), 2f));
            Click("Tough skin");

            Assert.Equal(2, StatisticsHelper.GetInt(StatisticsHelper.META_BASS_KEY));
            Assert.Equal(0, StatisticsHelper.GetInt(StatisticsHelper.META_RHYTHM_KEY));
            Assert.Equal(1, SaveData.GetInt("UnlockCharacterStat1"));
            Assert.Equal(1, Steam.Stats[HubData.ShopStat]);
            Assert.Contains(HubData.FirstPurchaseAchievement, Steam.Achievements);
            // Already bought: a second click takes nothing.
            Click("Tough skin");                                  // bought once only
            Assert.Equal(2, StatisticsHelper.GetInt(StatisticsHelper.META_BASS_KEY));
        }

        // Job 50: the broker buys and sells resources for currency at its prices, and delivers an order.
        [Fact]
        public void BrokerBuysSellsAndTakesOrders()
        {
            ShopsOpen(currency: 1000, bass: 3);
            InHub();
            var broker = TalkTo<Broker>(Places.Broker, "Buy low");
            // Reads the price label of a shop slot.
            int Price(string slot) => int.Parse(GameObject.Find(slot).transform.Find("Price").GetComponent<TMPro.TMP_Text>().text);

            int buyPrice = Price("Buy BassExtract");
            Click("Buy BassExtract");
            // One bought: 3 becomes 4.
            Assert.Equal(4, StatisticsHelper.GetInt(StatisticsHelper.META_BASS_KEY));
            Assert.Equal(1000 - buyPrice, StatisticsHelper.GetInt(StatisticsHelper.CURRENCY_KEY));

            int sellPrice = Price("Sell BassExtract");
            Click("Sell BassExtract");
            Assert.Equal(1000 - buyPrice + sellPrice, StatisticsHelper.GetInt(StatisticsHelper.CURRENCY_KEY));
            Assert.Equal(3, StatisticsHelper.GetInt(StatisticsHelper.META_BASS_KEY));

            var errors = new System.Collections.Generic.List<string>();
            // Collects exceptions logged while the whole stack is sold; there must be none.
            Application.logMessageReceived += (message, _, type) => { if (type == LogType.Exception) errors.Add(message); };
            var amount = GameObject.Find("Sell BassExtract").transform.Find("Amount").GetComponent<TMPro.TMP_InputField>();
            amount.text = "3";                                       // the whole stack: the field goes back to 1 of none
            Click("Sell BassExtract");
            Assert.Equal(0, StatisticsHelper.GetInt(StatisticsHelper.META_BASS_KEY));
            Assert.Equal("1", amount.text);
            Assert.Empty(errors);

            var order = broker.GetComponentsInChildren<BrokerOrderItemSlot>().First();
            int orderPrice = int.Parse(order.transform.Find("Price").GetComponent<TMPro.TMP_Text>().text);
            int before = StatisticsHelper.GetInt(StatisticsHelper.CURRENCY_KEY);
            Click(order.name);
            // A delivered order hides its slot.
            Assert.False(order.gameObject.activeSelf);
            Assert.Equal(before - orderPrice, StatisticsHelper.GetInt(StatisticsHelper.CURRENCY_KEY));
            Assert.Equal(1, StatisticsHelper.GetInt(StatisticsHelper.BROKER_ORDERS_BOUGHT_KEY));
        }

        // Rules of the broker: prices come from the base prices within their ranges, orders take time per item; what
        // can't be afforded is refused.
        [Fact]
        public void BrokerPricesFollowTheirRangesAndRefuseWhatIsNotAffordable()
        {
            ShopsOpen(currency: 5);
            InHub();
            TalkTo<Broker>(Places.Broker, "Buy low");
            // Four buy prices, dash-separated.
            string prices = SaveData.GetString(Broker.BUY_PRICES_KEY);
            var each = prices.Split('-').Select(int.Parse).ToArray();
            Assert.Equal(4, each.Length);
            Assert.InRange(each[0], 8, 12);                        // 10 * 0.8..1.2
            Click("Buy BassExtract");
            // 5 currency is below the lowest possible price of 8, so nothing changes.
            Assert.Equal(5, StatisticsHelper.GetInt(StatisticsHelper.CURRENCY_KEY));
            Assert.Equal(0, StatisticsHelper.GetInt(StatisticsHelper.META_BASS_KEY));

            // Orders are dash-separated and their fields plus-separated: [1] is the time in
            // seconds, [2] the item count.
            var order = SaveData.GetString(Broker.ORDERS_PRICES_KEY).Split('-')[0].Split('+').Select(int.Parse).ToArray();
            Assert.Equal(60 * order[2], order[1]);                 // a minute per item ordered
            Assert.InRange(order[2], 2, 5);
        }

        // Jobs 48, 51, 54, 61: after a first run the Devil's quest completes from its statistic when the board opens,
        // pays its rewards (the shops open, announced in the hub) and reaches Steam.
        [Fact]
        public void QuestCompletesFromItsStatisticAndPaysItsRewards()
        {
            // One run is what the first quest asks for.
            StatisticsHelper.SetInt(StatisticsHelper.RUN_COUNT_KEY, 1);
            InHub();
            TalkTo<QuestWindow>(Places.Devil, "Prove yourself");
            var first = HubData.Quests[0];
            Assert.True(RunUntil(() => first.ReceivedReward, 5f));
            Assert.True(SaveData.GetBool("Merchant"));
            Assert.True(SaveData.GetBool("Broker"));
            Assert.Equal("1-2-3", SaveData.GetString(Merchant.MERCHANT_UNLOCKED_ITEMS));
            Assert.True(HubData.Quests[1].IsUnlocked());           // the next quest of the branch
            Assert.False(HubData.Quests[1].IsCompleted());
            Assert.Equal(1, Steam.Stats[HubData.QuestsStat]);
            Assert.Contains(HubData.FirstQuestAchievement, Steam.Achievements);

            Click("Quest 0");
            // The quest entry shows its progress and its completion.
            Assert.True(Shows("1/1"));
            Assert.True(Shows("Completed!"));
        }

        // Job 54: a sin unlocked by a reward is announced once in the hub.
        [Fact]
        public void UnlockedSinIsAnnouncedOnce()
        {
            InHub();
            HubData.EnvySinUnlock.Unlock();
            Assert.True(RunUntil(() => Shows("Envy can now be met!"), 2f));
            // The flag marks it shown, so it is not announced again.
            Assert.True(SaveData.GetBool("EnvyUnlockShown"));
            Assert.True(RunUntil(() => !Shows("Envy can now be met!"), 3f));
        }

        // Job 76: each announcement slides down into view and back to its place (the display's move tween), where the next one starts.
        [Fact]
        public void AnnouncementsSlideDownAndBack()
        {
            InHub();
            var display = GameObject.Find("Hub HUD").transform.Find("Unlock Display");
            float rest = display.localPosition.y;
            // The merchant flag is set directly so its announcement queues before Envy's; the loop
            // checks them in that order.
            SaveData.SetBool("Merchant", true);
            HubData.EnvySinUnlock.Unlock();
            foreach (var text in new[] { "The Merchant has opened shop!", "Envy can now be met!" })
            {
                Assert.True(RunUntil(() => Shows(text), 3f), text);
                // Each announcement starts at rest, so the previous one has come back.
                Assert.Equal(rest, display.localPosition.y, 1f);
                // Slid down by at least 49 units.
                Assert.True(RunUntil(() => display.localPosition.y <= rest - 49f, 1f), "the display did not slide down");
            }
            // After the last one the display turns off, back at rest.
            Assert.True(RunUntil(() => !display.gameObject.activeSelf, 3f));
            Assert.Equal(rest, display.localPosition.y, 1f);
        }

        // Job 76: a setting's label longer than its row scrolls left by its overflow while the row is selected (a click),
        // after the start delay, holds and scrolls back; moving on to the next row (keys) puts it back at once.
        [Fact]
        public void LongSettingLabelsScrollWhileTheirRowIsSelected()
        {
            InHub();
            OpenSettings();
            var label = (RectTransform)GameObject.Find("Damage numbers").transform.Find("Label");
            // end is start moved left by the overflow: a label 300 wide in a row 200 wide ends 100
            // to the left.
            float start = label.anchoredPosition.x, end = start - (label.GetComponent<TMPro.TMP_Text>().preferredWidth - label.parent.GetComponent<RectTransform>().rect.width);
            Click("Damage numbers");
            // After 1.5 s it has not moved: the start delay is longer than that.
            Engine.Run(1.5f);
            Assert.Equal(start, label.anchoredPosition.x);
            Assert.True(RunUntil(() => label.anchoredPosition.x <= end, 5f), "the label did not scroll by its overflow");
            // It holds at the end for at least 1.5 s.
            Engine.Run(1.5f);
            Assert.Equal(end, label.anchoredPosition.x);
            Assert.True(RunUntil(() => label.anchoredPosition.x >= start, 5f), "the label did not scroll back");
            Assert.True(RunUntil(() => label.anchoredPosition.x < start, 5f), "the label did not scroll again");
            // Moving down selects the next row, which must put the label back at once.
            Assert.True(UIInput.Move(UnityEngine.EventSystems.MoveDirection.Down));
            Assert.Equal("Healing numbers", UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name);
            Assert.Equal(start, label.anchoredPosition.x);
        }

        // Job 52: the altar is locked until a difficulty was won; then the chosen difficulty is kept for the run.
        [Fact]
        public void AltarSetsTheDifficultyForTheRun()
        {
            InHub();
            WalkTo(Places.Altar);
            // Without a won difficulty the altar shows this and opens no window.
            Assert.True(RunUntil(() => Shows("Win a run to raise the difficulty"), 1f));
            Press("Player/Interact");
            Engine.Run(0.5f);
            Assert.Null(TopWindow);

            // Having won difficulty 2 allows up to 2.
            StatisticsHelper.SetInt(StatisticsHelper.MAX_DIFFICULTY_KEY, 2);
            // Walks away and back so the altar is approached again after the change.
            WalkTo(Vector2.zero);
            WalkTo(Places.Altar);
            Press("Player/Interact");
            Opened<DifficultyWindow>();
            Click("Higher");
            Click("Higher");
            Assert.True(Shows("Difficulty 2"));
            Assert.True(Shows("+20% currency"));
            // The click fails at the top; the display stays at 2.
            Assert.False(UIInput.Click("Higher"));                  // 3 is not won yet
            Assert.True(Shows("Difficulty 2"));
            Click("Select");
            Assert.Equal(2, StatisticsHelper.GetInt(StatisticsHelper.CURRENT_DIFFICULTY_KEY));
            Assert.True(RunUntil(() => TopWindow == null, 2f));

            SceneLoader.LoadScene(ESceneType.Gamescene);
            Assert.True(RunUntil(() => SceneLoader.SceneType == ESceneType.Gamescene && SceneLoader.CurrentLoadingState == EInitializationStep.Complete));
            Assert.Equal(2, StatisticsHelper.GetInt(StatisticsHelper.CURRENT_DIFFICULTY_KEY));
            Assert.Equal(0.5f, EnemySpawner.Instance.AdditionalMinimalEnemyModifier, 3);   // more enemies,
            Assert.True(RunUntil(() => EnemySpawner.Instance.SpawnedEnemies.Count > 0));
            Assert.Equal(15f, EnemySpawner.Instance.SpawnedEnemies[0].GetComponent<Enemy>().Health.MaxHealth);   // and tougher (an imp: 10)
        }

        // Job 53: once a second character is unlocked the dresser swaps the hero for it.
        [Fact]
        public void DresserSwitchesTheCharacter()
        {
            // Unlocked before the hub loads so the dresser offers the second character.
            HubData.SecondCharacterUnlock.Unlock();
            InHub();
            var falco = Hero.Instance;
            WalkTo(Places.Dresser);
            Press("Player/Interact");
            Opened<CharacterSelectWindow>();
            Click("Next");
            Click("Select");
            Assert.True(RunUntil(() => Hero.Instance != null && Hero.Instance != falco, 5f));
            Assert.Equal("Amy", Hero.Instance.CharacterName.ToString());
            Assert.Equal(1, StatisticsHelper.GetInt(StatisticsHelper.CURRENT_PLAYER_CHARACTER_KEY));
            // The swap ends with the game running, not paused.
            Assert.True(RunUntil(() => !GameDataTouchpoint.Instance.IsPreGame && !PaceController.Instance.IsPaused, 3f));
        }

        static SettingsWindow OpenSettings()
        {
            Click("Settings");
            return Opened<SettingsWindow>();
        }

        static void ChooseWindowMode(FullScreenMode mode)
        {
            // The dropdown index is set to the enum's value, so its options must be in
            // FullScreenMode order.
            Object.FindAnyObjectByType<IntDropdownSetting>().GetComponent<TMPro.TMP_Dropdown>().value = (int)mode;
            Click("Apply");
        }

        // Job 55: a screen change waits for confirmation: without it the old setting comes back, with it it stays.
        [Fact]
        public void SettingsRevertWithoutConfirmationAndStayWithIt()
        {
            InHub();
            OpenSettings();
            // VSync is turned off first so both changes have to revert.
            Click("VSync");
            ChooseWindowMode(FullScreenMode.Windowed);
            Assert.True(RunUntil(() => Screen.fullScreenMode == FullScreenMode.Windowed, 2f));
            Assert.Equal(0, QualitySettings.vSyncCount);
            Assert.True(Shows("Keep these settings?"));
            // 10.5 s is past the confirmation's time limit; the old mode and VSync return, in the
            // toggle and the saved setting too.
            Engine.Run(10.5f);                                      // no answer
            Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);
            Assert.Equal(1, QualitySettings.vSyncCount);
            Assert.True(GameObject.Find("VSync").GetComponent<UnityEngine.UI.Toggle>().isOn);
            Assert.Equal((int)FullScreenMode.FullScreenWindow, HubData.WindowMode.CurrentValue);

            // The prompt must close before the next change.
            Assert.True(RunUntil(() => !Shows("Keep these settings?"), 2f));
            ChooseWindowMode(FullScreenMode.Windowed);
            Assert.True(RunUntil(() => Screen.fullScreenMode == FullScreenMode.Windowed, 2f));
            Click("Keep");
            // Kept: the mode stays past the time limit.
            Engine.Run(11f);
            Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);

            InputDevices.Use(DeviceKind.Xbox);                      // a controller navigating to a row low in the list scrolls to it
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(GameObject.Find("Aim indicator"));
            InputDevices.SetValue("UI/Navigate", Vector2.down);
            // A ScrollRect's vertical position runs from 1 at the top to 0 at the bottom; below
            // 0.5 it has scrolled down.
            Assert.True(RunUntil(() => GameObject.Find("Gameplay").GetComponent<UnityEngine.UI.ScrollRect>().verticalNormalizedPosition < 0.5f, 1f));
        }

        // Jobs 56, 57: a rebound dash answers on its new key; display toggles change the gameplay settings.
        [Fact]
        public void RebindAndDisplayTogglesTakeEffect()
        {
            InHub();
            OpenSettings();
            Click("Rebind Dash");
            Assert.True(InputDevices.Rebinding);
            // The next control pressed while rebinding becomes the binding.
            InputDevices.PressControl("<Keyboard>/x");
            InputDevices.ReleaseControl("<Keyboard>/x");
            Engine.Run(0.3f);
            var dash = BootScene.Input.FindAction("Player/Dash");
            Assert.Equal("<Keyboard>/x", dash.bindings[0].effectivePath);
            // The rebind is stored in the saved setting.
            Assert.Contains("<Keyboard>/x", BootScene.Rebinds.CurrentValue);
            int dashes = 0;
            Hero.Instance.HeroMovement.OnDashStarted += () => dashes++;
            // A direction is held first, as a player dashing would.
            InputDevices.SetValue(BootScene.MoveAction, Vector2.right);
            Engine.Step();
            InputDevices.PressControl("<Keyboard>/x");
            InputDevices.ReleaseControl("<Keyboard>/x");
            // No step between press and check: the dash starts from the input itself.
            Assert.Equal(1, dashes);

            Assert.True(GameDataTouchpoint.Instance.ShowDamageNumbers);
            Click("Damage numbers");
            Assert.False(GameDataTouchpoint.Instance.ShowDamageNumbers);
            Click("Aim indicator");
            Assert.True(Host.Scenes.ShowAimIndicator.CurrentValue);
            Click("Reset controls");
            // Reset puts the default binding back.
            Assert.Equal("<Keyboard>/space", dash.bindings[0].effectivePath);
        }

        // Job 57: on a Steam Deck the hub's texts and rects are enlarged.
        [Fact]
        public void HandheldEnlargesTheHud()
        {
            Steam.OnSteamDeck = true;
            InHub();
            var version = GameObject.Find("Version").GetComponent<TMPro.TMP_Text>();
            // 38 is the enlarged size on a Steam Deck.
            Assert.Equal(38f, version.fontSize);
        }

        // Jobs 55, 57, 60-62: what the player did is there after quitting and starting again: purchase, difficulty,
        // settings (volume, display toggle, window mode), rebinds; the statistics are pushed to Steam again and a run
        // adds to the per-run stats.
        [Fact]
        public void EverythingIsKeptAcrossARestart()
        {
            ShopsOpen(bass: 5, rhythm: 2);
            StatisticsHelper.SetInt(StatisticsHelper.MAX_DIFFICULTY_KEY, 1);
            InHub();
            TalkTo<Merchant>(Places.Merchant, "Essences for power");
            Assert.True(RunUntil(() => Shows("Tough skin"), 2f));
            Click("Tough skin");
            OpenSettings();
            GameObject.Find("MasterVolume").GetComponent<UnityEngine.UI.Slider>().value = 30;
            Click("Damage numbers");
            ChooseWindowMode(FullScreenMode.Windowed);
            Assert.True(RunUntil(() => Screen.fullScreenMode == FullScreenMode.Windowed, 2f));
            Click("Keep");
            Click("Rebind Dash");
            // The right mouse button becomes the dash.
            InputDevices.SetMouseButton(1, true);
            InputDevices.SetMouseButton(1, false);
            Engine.Run(0.3f);
            Click("Quit");

            // Reset in memory so only the saved setting can bring Windowed back.
            Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
            Game.Boot();                                            // a new start: only what is on disk remains
            InHub();
            Assert.True(MerchantItemBought(1));
            // 5 bass less the 5 paid leaves 0.
            Assert.Equal(0, StatisticsHelper.GetInt(StatisticsHelper.META_BASS_KEY));
            Assert.Equal(1, Steam.Stats[HubData.ShopStat]);
            Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
            Assert.Equal("<Mouse>/rightButton", BootScene.Input.FindAction("Player/Dash").bindings[0].effectivePath);
            // The slider's 30 reaches the parameter as 0.3: 0 to 100 on the slider against 0 to 1.
            Assert.Equal(0.3f, FmodBanks.GetParameter("MasterVolume"), 3);
            OpenSettings();
            Assert.Equal(30f, GameObject.Find("MasterVolume").GetComponent<UnityEngine.UI.Slider>().value);
            Assert.False(GameObject.Find("Damage numbers").GetComponent<UnityEngine.UI.Toggle>().isOn);

            InRun();
            Engine.Run(0.2f);                                       // the player's input comes back after loading
            Assert.Equal(1, Steam.Stats[HubData.RunsStat]);
            Assert.Contains(HubData.FirstRunAchievement, Steam.Achievements);
            InputDevices.SetValue(BootScene.MoveAction, Vector2.right);
            Engine.Step();
            InputDevices.SetMouseButton(1, true);                   // the dash, on its new button
            Engine.Step();
            // The one dash is counted in the run's statistics.
            Assert.Equal(1f, GameDataTouchpoint.Instance.RunStats.GetFloat(StatisticsHelper.DASHES_USED_KEY));
        }

        static bool MerchantItemBought(int id) => HubData.Merchant.Items.Single(i => i.Id == id).IsBought();

        // Jobs 65, 66: the credits window fills from the credits file and opens the site; the HUD shows the version.
        [Fact]
        public void CreditsAndVersionAreShown()
        {
            InHub();
            Assert.True(Shows(Application.version));
            Click("Credits");
            Assert.True(RunUntil(() => Shows("Music: the band"), 2f));
            Click("Website");
            // OpenedUrl records the link the button opened.
            Assert.Equal(HubWindows.WebsiteUrl, Application.OpenedUrl);
        }

        // Job 67: the feedback hotkey opens the form and pauses; a report carries the save file and the version.
        [Fact]
        public void FeedbackFormSendsTheSaveAndVersion()
        {
            InHub();
            Press("Feedback/Toggle");
            var form = Object.FindAnyObjectByType<AeLa.EasyFeedback.FeedbackForm>();
            Assert.True(form.IsOpen);
            // The open form pauses the game.
            Assert.Equal(0f, Time.timeScale);
            form.Submit();
            // The finally deletes the report folder even when an assert fails, so no report is
            // left behind.
            try
            {
                // In the report "Build Index" is followed directly by the version.
                Assert.Contains("Build Index" + Application.version, File.ReadAllText(Path.Combine(form.LastSubmittedPath, "report.txt")));
                Assert.True(File.Exists(Path.Combine(form.LastSubmittedPath, "SaveData.txt")));
            }
            finally { Directory.Delete(form.LastSubmittedPath, true); }
        }
    }
}
