// The hub's window prefabs, addressable under "UI/Hub/..." and "UI/...": NPC dialogue, merchant shop, broker, quest
// board, difficulty altar, character dresser, settings (with its confirm popup and rebinding), credits.
using System.Collections.Generic;
using Peldedex.UI;
using Peldedex.UserSettings;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Holds the addressable references of the hub's windows. Make builds each prefab once and
    /// fills these fields, which AddHubContent then hands to NPCs and buttons.
    /// </summary>
    public sealed class HubWindows
    {
        public AssetReferenceGameObject Dialogue, Merchant, Broker, Quests, Difficulty, CharacterSelect, Settings, Confirm, Credits;

        /// <summary>
        /// Wrapped in a TextAsset by CreditsWindow, with lines separated by carriage return and
        /// line feed.
        /// </summary>
        public const string CreditsText = "Peldedex\r\nCode: the Peldedex team\r\nMusic: the band\r\nThanks for playing!";
        /// <summary>
        /// The address that the credits window's Website button passes to OpenUrl.Open as a stored
        /// argument.
        /// </summary>
        public const string WebsiteUrl = "https://peldedex.example/";

        /// <summary>
        /// Confirm is built before Settings, since the settings window's Apply button stores the
        /// confirm window's reference. CharacterSelect needs the rig because it reads the player
        /// character list that the spawner keeps in a private field.
        /// </summary>
        public static HubWindows Make(Rig rig)
        {
            var w = new HubWindows();
            w.Dialogue = DialogueWindow();
            w.Merchant = MerchantWindow();
            w.Broker = BrokerWindow();
            w.Quests = QuestWindow();
            w.Difficulty = DifficultyWindow();
            w.CharacterSelect = CharacterSelectWindow(Serialized.Get<PlayerCharacterList>(rig.PlayerSpawner, "_playerCharacterList"));
            w.Confirm = ConfirmWindow();
            w.Settings = SettingsWindow(w.Confirm);
            w.Credits = CreditsWindow();
            return w;
        }

        /// <summary>
        /// The dialogue window has one portrait per speaker, three of them for the Merchant's
        /// tiers. It also has localized texts for the name, job and line, a vinyl image, a Continue
        /// button and a voice line delay of 0.2.
        /// </summary>
        static AssetReferenceGameObject DialogueWindow() => HubKit.Window<DialogueWindow>("UI/Hub/Dialogue", (go, window) =>
        {
            var portraits = go.Panel("Portraits");
            window.Set("_devil", portraits.Picture("Devil").gameObject).Set("_broker", portraits.Picture("Broker").gameObject)
                .Set("_merchantTierOne", portraits.Picture("Merchant 1").gameObject).Set("_merchantTierTwo", portraits.Picture("Merchant 2").gameObject)
                .Set("_merchantTierThree", portraits.Picture("Merchant 3").gameObject)
                .Set("_name", go.Localized("Name")).Set("_job", go.Localized("Job")).Set("_text", go.Localized("Line"))
                .Set("_vinylImage", go.Picture("Vinyl")).Set("_voicelineDelay", 0.2f)
                .Set("_linkedButton", go.Button("Continue", "Continue"));
        });

        static AssetReferenceGameObject MerchantWindow()
        {
            // The shop button is a prefab of its own, pooled under its own key. The window itself
            // places no shop buttons and hands the pool to the Merchant instead.
            var buttonPrefab = Host.Make.Prefab("MerchantShopButton", go =>
            {
                go.Add<ManuallyInitialized>();
                var background = go.Add<Image>(("m_Sprite", Host.Make.Blank));
                var button = go.Add<Button>();
                var shop = go.Add<MerchantShopButton>(("_backgroundImage", background), ("_linkedButton", button),
                    ("_icon", go.Picture("Icon")), ("_boughtSprite", Host.Make.Blank), ("_boughtSelectedSprite", Host.Make.Blank));
                var name = go.Localized("Name");
                // The same Localize supplies the term holder for _name and, through its TMP_Text,
                // the text for _nameText.
                shop.Set("_name", name).Set("_nameText", name.GetComponent<TMP_Text>());
                // A click calls BuyItem. Selection and deselection, reported by the UIElement, go
                // to Selected and Deselected, so moving onto a button is handled apart from
                // pressing it.
                button.onClick.AddPersistentListener(shop, "BuyItem");
                var element = go.Add<UIElement>();
                element.OnSelected.AddPersistentListener(shop, "Selected");
                element.OnDeselected.AddPersistentListener(shop, "Deselected");
            }, typeof(RectTransform));
            // Registered as a pool under "UI/Hub/MerchantButton", with 3 as its count argument.
            var pool = Host.Make.Poolable("UI/Hub/MerchantButton", buttonPrefab, 3);

            return HubKit.Window<UIWindow>("UI/Hub/Merchant", (go, _) =>
            {
                var tabs = new List<Tab>();
                var contents = new Dictionary<string, Transform>();
                var tabBar = go.Panel("Tabs");
                // Three tabs, each using the same panel as both its options and its content. Each
                // panel's transform is also kept by name, so the Merchant gets one parent per
                // category.
                foreach (var name in new[] { "Characters", "Environment", "Sins" })
                {
                    var content = go.Panel(name + " Items");
                    contents[name] = content.transform;
                    var button = tabBar.Button(name + " Tab", name);
                    tabs.Add(button.gameObject.Add<Tab>(("_text", button.GetComponentInChildren<TMP_Text>()), ("_linkedOptions", content), ("_linkedContent", content)));
                }
                var tabSelection = go.Add<TabSelection>(("_tabs", tabs));

                var prices = go.Panel("Prices");
                var priceTags = new Dictionary<EStatistic, MerchantPriceTag>();
                // One price tag per meta statistic, keyed by that statistic, each starting
                // inactive.
                foreach (var statistic in new[] { EStatistic.MetaBass, EStatistic.MetaRhytm, EStatistic.MetaScream, EStatistic.MetaShredding })
                {
                    var tag = prices.Panel(statistic.ToString());
                    priceTags[statistic] = tag.Add<MerchantPriceTag>(("_price", (TMP_Text)tag.Label("Price")));
                    tag.SetActive(false);
                }
                var description = go.Localized("Description");
                // The Merchant gets the database, the button pool, the three category parents, the
                // tab selection and the price tags. It also gets one Localize for the item
                // description, together with its TMP_Text.
                go.Add<Merchant>(("_merchantDatabase", HubData.Merchant), ("_merchantButtonPool", pool), ("_characterTransform", contents["Characters"]),
                    ("_environmentTransform", contents["Environment"]), ("_sinTransform", contents["Sins"]), ("_tabSelection", tabSelection),
                    ("_priceTags", priceTags), ("_description", description), ("_descriptionText", description.GetComponent<TMP_Text>()));
            });
        }

        /// <summary>
        /// The four meta resources in a fixed order. BrokerWindow builds its buy and sell slots in
        /// this order, passes a copy as _dropBuyingOrder and keys its drop names by these values.
        /// Each broker base price list has four entries, the same count as this array.
        /// </summary>
        static readonly EDropType[] Metas = { EDropType.BassExtract, EDropType.RhythmPowder, EDropType.ScreamEssence, EDropType.ShreddingOil };

        /// <summary>The number picker of a broker slot: a text field and the held -/+ buttons.</summary>
        static (TMP_InputField field, UIButton decrease, UIButton increase) AmountPicker(GameObject slot, Component target, string decrease, string increase)
        {
            var fieldObject = slot.Child("Amount", typeof(RectTransform));
            var field = fieldObject.Add<TMP_InputField>(("m_TextComponent", (TMP_Text)fieldObject.Label("Text")), ("m_ContentType", TMP_InputField.ContentType.IntegerNumber));
            // Each held button gets fresh start and stop events, so the two buttons share no
            // listeners.
            UIButton Held(string name, string label, string method)
            {
                var button = slot.Button(name, label);
                var start = new UnityEvent();
                start.AddPersistentListener(target, method);
                var stop = new UnityEvent();
                stop.AddPersistentListener(target, "StopChangingNumber");
                button.gameObject.Add<HoldButton>(("_onStartHold", start), ("_onStopHold", stop));
                return button;
            }
            return (field, Held("Less", "-", decrease), Held("More", "+", increase));
        }

        /// <summary>
        /// The broker window has one buy slot and one sell slot per meta, then three order slots.
        /// The Broker component receives all of them along with its base prices and ranges.
        /// </summary>
        static AssetReferenceGameObject BrokerWindow() => HubKit.Window<UIWindow>("UI/Hub/Broker", (go, _) =>
        {
            var buys = new List<BrokerBuyItemSlot>();
            var sells = new List<BrokerSellItemSlot>();
            var orders = new List<BrokerOrderItemSlot>();
            var buyPanel = go.Panel("Buy");
            var sellPanel = go.Panel("Sell");
            foreach (var meta in Metas)
            {
                // The slot is itself a button, so a press anywhere on it calls BuyItem. The Image
                // added by the Button helper doubles as the slot's back image.
                var buy = buyPanel.Button("Buy " + meta, "Buy " + meta).gameObject;
                buy.Add<UIElement>();
                var slot = buy.Add<BrokerBuyItemSlot>(("_linkedType", meta), ("_iconImage", buy.Picture("Icon")), ("_itemText", (TMP_Text)buy.Label("Item", meta.ToString())),
                    ("_priceText", (TMP_Text)buy.Label("Price")), ("_backImage", buy.GetComponent<Image>()), ("_buySpriteDefault", Host.Make.Blank), ("_noBuySpriteDefault", Host.Make.Blank));
                // The slot is both the picker's target and the owner of its field and buttons. Buy
                // and sell slots use the same method names.
                var (field, less, more) = AmountPicker(buy, slot, "StartDecreasingNumber", "StartAddingNumber");
                slot.Set("_amountToBuyField", field).Set("_decreaseButton", less).Set("_increaseButton", more);
                buy.GetComponent<UIButton>().OnPressed.AddPersistentListener(slot, "BuyItem");
                buys.Add(slot);

                var sell = sellPanel.Button("Sell " + meta, "Sell " + meta).gameObject;
                sell.Add<UIElement>();
                var sellSlot = sell.Add<BrokerSellItemSlot>(("_linkedType", meta), ("_iconImage", sell.Picture("Icon")), ("_itemText", (TMP_Text)sell.Label("Item", meta.ToString())),
                    ("_priceText", (TMP_Text)sell.Label("Price")), ("_backImage", sell.GetComponent<Image>()), ("_sellSpriteDefault", Host.Make.Blank), ("_noSellSpriteDefault", Host.Make.Blank));
                (field, less, more) = AmountPicker(sell, sellSlot, "StartDecreasingNumber", "StartAddingNumber");
                sellSlot.Set("_amountToSellField", field).Set("_decreaseButton", less).Set("_increaseButton", more);
                sell.GetComponent<UIButton>().OnPressed.AddPersistentListener(sellSlot, "SellItem");
                sells.Add(sellSlot);
            }

            // One dictionary of drop names and icons, keyed by meta and shared by all three order
            // slots.
            var drops = new Dictionary<EDropType, DropInformation>();
            foreach (var meta in Metas) drops[meta] = new DropInformation { Icon = Host.Make.Blank, DropName = HubKit.Term("Hub/Drop/" + meta, meta.ToString()) };
            var orderPanel = go.Panel("Orders");
            // Three order slots named "Order 1" to "Order 3". Each has empty button text, a
            // localized item name, and amount, old price and price labels.
            for (int i = 0; i < 3; i++)
            {
                var order = orderPanel.Button("Order " + (i + 1), "").gameObject;
                var name = order.Localized("Item");
                var slot = order.Add<BrokerOrderItemSlot>(("_icon", order.Picture("Icon")), ("_itemName", name), ("_itemNameText", name.GetComponent<TMP_Text>()),
                    ("_amountText", (TMP_Text)order.Label("Amount")), ("_oldPriceText", (TMP_Text)order.Label("Old Price")), ("_newPriceText", (TMP_Text)order.Label("Price")),
                    ("_dropsInfo", drops), ("_backImage", order.GetComponent<Image>()), ("_buySpriteDefault", Host.Make.Blank), ("_noBuySpriteDefault", Host.Make.Blank));
                order.GetComponent<UIButton>().OnPressed.AddPersistentListener(slot, "OrderItem");
                orders.Add(slot);
            }

            // All of Metas goes in as the buying order. The buy, sell and order base price lists
            // each have four entries, as Metas does. The ranges are passed as pairs: Vector2 for
            // the percentage ranges and Vector2Int for the amount and order-count ranges.
            go.Add<Broker>(("_timeText", (TMP_Text)go.Label("Refresh Time")), ("_refreshTime", 1200f),
                ("_buyItems", buys), ("_dropBuyingOrder", new List<EDropType>(Metas)), ("_baseBuyPrices", new List<int> { 10, 12, 15, 20 }), ("_buyPercentageRange", new Vector2(0.8f, 1.2f)),
                ("_sellItems", sells), ("_baseSellPrices", new List<int> { 5, 6, 7, 10 }), ("_sellPercentageRange", new Vector2(0.8f, 1.2f)),
                ("_orderItems", orders), ("_baseOrderPrices", new List<int> { 8, 10, 12, 16 }), ("_timePerItem", 60), ("_orderPercentageRange", new Vector2(0.6f, 0.9f)),
                ("_orderAmountRange", new Vector2Int(2, 6)), ("_ordersRange", new Vector2Int(1, 4)));
        });

        /// <summary>
        /// The quest window holds a description panel, fourteen quest slots on a board and a single
        /// tab.
        /// </summary>
        static AssetReferenceGameObject QuestWindow() => HubKit.Window<QuestWindow>("UI/Hub/Quests", (go, window) =>
        {
            var descriptionPanel = go.Panel("Description");
            var content = descriptionPanel.Panel("Content");
            var rewards = new List<QuestReward>();
            // Two reward slots, each an icon and an amount label.
            for (int i = 0; i < 2; i++)
            {
                var reward = content.Panel("Reward " + (i + 1));
                rewards.Add(reward.Add<QuestReward>(("_icon", reward.Picture("Icon")), ("_amount", (TMP_Text)reward.Label("Amount"))));
            }
            var completed = content.Label("Completed", "Completed!").gameObject;
            // This one QuestDescription is handed to every slot and to the tab, so they all write
            // into the same panel.
            var description = descriptionPanel.Add<QuestDescription>(("_content", content), ("_questName", content.Localized("Name")),
                ("_questDescription", content.Localized("Description")), ("_progressText", (TMP_Text)content.Label("Progress")),
                ("_completedVisual", completed), ("_rewardSlots", rewards),
                ("_lockedName", HubKit.Term("Hub/Quest/Locked", "Locked quest")), ("_lockedDescription", HubKit.Term("Hub/Quest/Locked/Description", "Complete the quest before it first")));

            var board = go.Panel("Board");
            var slots = new List<QuestSlot>();
            // Fourteen slots named "Quest 0" to "Quest 13", counted from zero unlike the rewards.
            // That is twice the _rowAmount of 7 given to the tab below.
            for (int i = 0; i < 14; i++)
            {
                var slotObject = board.Child("Quest " + i, typeof(RectTransform));
                var button = slotObject.Add<Button>();
                var slot = slotObject.Add<QuestSlot>(("_questDescription", description), ("_iconImage", slotObject.Picture("Icon")), ("_borderImage", slotObject.Picture("Border")),
                    ("_arrowUpImage", slotObject.Picture("Arrow Up")), ("_arrowRightImage", slotObject.Picture("Arrow Right")),
                    ("_arrowDownImage", slotObject.Picture("Arrow Down")), ("_arrowLeftImage", slotObject.Picture("Arrow Left")),
                    ("_northArrowSprite", slotObject.Picture("North")), ("_eastArrowSprite", slotObject.Picture("East")),
                    ("_southArrowSprite", slotObject.Picture("South")), ("_westArrowSprite", slotObject.Picture("West")),
                    ("_lockedImage", Host.Make.Blank), ("_unlockSpriteSwapTime", 0.1f), ("_completeSequenceColorFadeTime", 0.2f));
                // Clicking a slot calls ShowLinkedQuest on it. Each slot already holds the shared
                // description panel.
                button.onClick.AddPersistentListener(slot, "ShowLinkedQuest");
                slots.Add(slot);
            }
            // A single tab, so each tab list below has one entry. A further tab means one more
            // entry in each of these lists.
            var tab = board.Panel("Tab 1");
            board.Add<QuestTab>(("_tabTranforms", new List<RectTransform> { (RectTransform)tab.transform }), ("_tabNotifications", new List<GameObject> { tab.Panel("Notification") }),
                ("_tabNames", new List<I2.Loc.LocalizedString> { HubKit.Term("Hub/Quest/Tab/1", "The first steps") }),
                ("_tabIDNames", new List<I2.Loc.LocalizedString> { HubKit.Term("Hub/Quest/Tab/1/ID", "I") }),
                ("_questWindow", window), ("_questDescription", description), ("_tabHeader", go.Localized("Tab Name")), ("_tabID", go.Localized("Tab ID")),
                ("_questSlots", slots), ("_rowAmount", 7), ("_startUpdatingDelay", 0.2f), ("_tabSwitchDelay", 0.1f), ("_unlockDelay", 0.1f),
                ("_preCompleteDelay", 0.1f), ("_completeDelay", 0.1f));
        });

        /// <summary>
        /// The difficulty window covers 21 levels, 0 to 20. Level 0 is described as the standard
        /// run, and any other level i as i*10 percent stronger, so level 5 reads "Enemies are 50%
        /// stronger".
        /// </summary>
        static AssetReferenceGameObject DifficultyWindow() => HubKit.Window<DifficultyWindow>("UI/Hub/Difficulty", (go, window) =>
        {
            var names = new List<I2.Loc.LocalizedString>();
            var descriptions = new List<I2.Loc.LocalizedString>();
            for (int i = 0; i <= 20; i++)
            {
                names.Add(HubKit.Term($"Hub/Difficulty/{i}", $"Difficulty {i}"));
                descriptions.Add(HubKit.Term($"Hub/Difficulty/{i}/Description", i == 0 ? "The standard run" : $"Enemies are {i * 10}% stronger"));
            }
            // This term is registered only for its key. The returned string is dropped, the
            // Currency label below names the term directly, and {[Amount]} is left as a parameter.
            HubKit.Term("Hub/Difficulty/Currency", "+{[Amount]}% currency");
            (GameObject panel, TMP_Text number, GameObject locked) Side(string name)
            {
                // Each side panel has a number label and a "Locked" label, whose object is
                // returned along with the panel.
                var panel = go.Panel(name);
                return (panel, panel.Label("Number"), panel.Label("Lock", "Locked").gameObject);
            }
            var left = Side("Left");
            var middle = Side("Middle");
            var right = Side("Right");
            var lower = go.Button("Lower", "<");
            // The arrow buttons call ChangeDifficulty with a stored argument of -1 or 1, and
            // Select calls SetDifficulty with no argument.
            lower.OnPressed.AddPersistentListener(window, "ChangeDifficulty", -1);
            var higher = go.Button("Higher", ">");
            higher.OnPressed.AddPersistentListener(window, "ChangeDifficulty", 1);
            var select = go.Button("Select", "Select");
            select.OnPressed.AddPersistentListener(window, "SetDifficulty");
            window.Set("_leftButton", lower).Set("_rightButton", higher).Set("_selectButton", select)
                .Set("_difficultyNames", names).Set("_difficultyDescription", descriptions).Set("_currencyBonus", 10f)
                .Set("_leftDifficulty", left.panel).Set("_leftDifficultyNumber", left.number).Set("_leftLock", left.locked)
                .Set("_middleDifficulty", middle.panel).Set("_middleDifficultyNumber", middle.number).Set("_middleLock", middle.locked)
                .Set("_rightDifficulty", right.panel).Set("_rightDifficultyNumber", right.number).Set("_rightLock", right.locked)
                .Set("_name", go.Localized("Name")).Set("_description", go.Localized("Description")).Set("_currency", go.Localized("Currency", "Hub/Difficulty/Currency"));
        });

        /// <summary>
        /// Three character slots, filled from the spawner's list in order. If the list has fewer
        /// than three entries, the missing slots show "???" and a blank sprite, and entries beyond
        /// three get no slot.
        /// </summary>
        static AssetReferenceGameObject CharacterSelectWindow(PlayerCharacterList characters) => HubKit.Window<CharacterSelectWindow>("UI/Hub/CharacterSelect", (go, window) =>
        {
            var lights = new List<GameObject>();
            var frames = new List<GameObject>();
            var images = new List<Image>();
            for (int i = 0; i < 3; i++)
            {
                var slot = go.Panel("Character " + (i + 1));
                // An index past the list's end yields null here instead of an out-of-range
                // exception.
                var info = i < characters.PlayerCharactersInfo.Count ? characters.PlayerCharactersInfo[i] : null;
                slot.Label("Name", info != null ? info.CharacterName.ToString() : "???");
                lights.Add(slot.Picture("Selection Light").gameObject);
                frames.Add(slot.Picture("Frame Light").gameObject);
                images.Add(slot.Add<Image>(("m_Sprite", info?.UnlockedSprite ?? Host.Make.Blank)));
            }
            // The third character also gets its own pair of panels and a pair of icons for the
            // window to switch between.
            window.Set("_selectionLights", lights).Set("_frameLights", frames).Set("_characters", images)
                .Set("_previousButton", go.Button("Previous", "<")).Set("_nextButton", go.Button("Next", ">")).Set("_selectButton", go.Button("Select", "Select"))
                .Set("_playerCharactersList", characters)
                .Set("_characterThatCanBeLocked", go.Panel("Third Character")).Set("_characterLocked", go.Panel("Third Character Locked"))
                .Set("_iconAmy", go.Picture("Third Icon").gameObject).Set("_iconLocked", go.Picture("Third Icon Locked").gameObject);
        });

        /// <summary>
        /// Builds a toggle row bound to a bool setting through BoolToggleSetting. The row's label
        /// is a ScrollingText within the row's rect, driven by the row's selection events.
        /// </summary>
        static Toggle SettingToggle(GameObject parent, string name, BoolScriptableEvent setting)
        {
            var go = parent.Child(name, typeof(RectTransform));
            var toggle = go.Add<Toggle>();
            var scrolling = go.Label("Label", name).gameObject.Add<ScrollingText>(("_parentRect", (RectTransform)go.transform));
            var element = go.Add<UIElement>();      // a label longer than its row scrolls while the row is selected
            element.OnSelected.AddPersistentListener(scrolling, nameof(ScrollingText.OnHover));
            element.OnDeselected.AddPersistentListener(scrolling, nameof(ScrollingText.OnUnhover));
            go.Add<BoolToggleSetting>(("_linkedSetting", setting), ("_toggle", toggle));
            return toggle;
        }

        /// <summary>
        /// The settings window gets each setting cast to its generic base type. Each panel's
        /// controls are then bound to those same setting objects.
        /// </summary>
        static AssetReferenceGameObject SettingsWindow(AssetReferenceGameObject confirm) => HubKit.Window<SettingsWindow>("UI/Settings", (go, window) =>
        {
            window.Set("_masterVolume", (SettingsScriptableEvent<int>)HubData.MasterVolume).Set("_musicVolume", (SettingsScriptableEvent<int>)HubData.MusicVolume)
                .Set("_effectsVolume", (SettingsScriptableEvent<int>)HubData.EffectsVolume).Set("_UIVolume", (SettingsScriptableEvent<int>)HubData.UIVolume)
                .Set("_vSync", (SettingsScriptableEvent<bool>)HubData.VSync).Set("_resolution", (SettingsScriptableEvent<int>)HubData.Resolution)
                .Set("_windowMode", (SettingsScriptableEvent<int>)HubData.WindowMode);

            var audio = go.Panel("Audio");
            // Each volume row is named after its setting asset and passes that same name as the
            // FMOD global parameter, so the asset's name must match the parameter's. The slider
            // runs from 0 to 100 in whole numbers.
            foreach (var volume in new[] { HubData.MasterVolume, HubData.MusicVolume, HubData.EffectsVolume, HubData.UIVolume })
            {
                var row = audio.Child(volume.name, typeof(RectTransform));
                row.Label("Label", volume.name);
                var slider = row.Add<Slider>(("m_MinValue", 0f), ("m_MaxValue", 100f), ("m_WholeNumbers", true));
                row.Add<IntSliderSetting>(("_linkedSetting", volume), ("_slider", slider));
                slider.onValueChanged.AddPersistentListener(row.Add<FMODSliderParameterUpdate>(("_parameterRef", volume.name)), "SetGlobalParameter");
            }

            var video = go.Panel("Video");
            SettingToggle(video, "VSync", HubData.VSync);
            var modeRow = video.Child("Window Mode", typeof(RectTransform));
            var mode = modeRow.Add<TMP_Dropdown>(("m_CaptionText", (TMP_Text)modeRow.Label("Caption")));
            // Four window modes, listed in this order. IntDropdownSetting links the dropdown to
            // the int setting.
            mode.AddOptions(new List<string> { "Fullscreen", "Borderless", "Maximized", "Windowed" });
            modeRow.Add<IntDropdownSetting>(("_linkedSetting", HubData.WindowMode), ("_dropdown", mode));
            var resolutionRow = video.Child("Resolution", typeof(RectTransform));
            var resolution = resolutionRow.Add<TMP_Dropdown>(("m_CaptionText", (TMP_Text)resolutionRow.Label("Caption")));
            // No options are added to the resolution dropdown here; only the setting and the
            // dropdown are handed to IntResolutionDropdownSetting.
            resolutionRow.Add<IntResolutionDropdownSetting>(("_linkedSetting", HubData.Resolution), ("_dropdown", resolution));

            // The gameplay toggles: a list taller than its view, which scrolls to the row a controller selects.
            var gameplayView = go.Panel("Gameplay");
            ((RectTransform)gameplayView.transform).sizeDelta = new Vector2(400, 200);
            var gameplay = gameplayView.Panel("Rows");
            ((RectTransform)gameplay.transform).sizeDelta = new Vector2(400, 600);
            // Six rows. The loop below places them at y 250, 150, 50, -50, -150 and -250, 100
            // apart inside the 600-high content, so the 200-high view shows two rows at a time.
            // The loop repositions every child of the rows panel, so only rows belong there.
            SettingToggle(gameplay, "Damage numbers", BootScene.ShowDamageNumbers);
            SettingToggle(gameplay, "Healing numbers", BootScene.ShowHealingNumbers);
            SettingToggle(gameplay, "Pickup numbers", BootScene.ShowPickupNumbers);
            SettingToggle(gameplay, "Nearby HUD", BootScene.ShowNearbyHUD);
            SettingToggle(gameplay, "Auto aim", BootScene.AutoAim);
            SettingToggle(gameplay, "Aim indicator", Scenes.ShowAimIndicator);
            for (int i = 0; i < gameplay.transform.childCount; i++)      // laid out top to bottom, as the list's layout group places them
                gameplay.transform.GetChild(i).localPosition = new Vector3(0, 250 - 100 * i);
            // The ScrollRect scrolls the rows panel vertically, and ControllerScrollable is added
            // to the same view.
            gameplayView.Add<ScrollRect>(("m_Content", (RectTransform)gameplay.transform), ("vertical", true));
            gameplayView.Add<ControllerScrollable>();

            // Rebinding: dash and interact, on keyboard and gamepad.
            var controls = go.Panel("Controls");
            var rebinders = new List<InputRebinderInfo>();
            // For each action, the first binding is taken as the keyboard one and the second as
            // the gamepad one, as in the hub prompts, so each action needs at least two bindings.
            foreach (var actionPath in new[] { "Player/Dash", "Player/Interact" })
            {
                var action = BootScene.Input.FindAction(actionPath);
                var row = controls.Button("Rebind " + action.name, "Rebind " + action.name);
                // The rebinder gets the input asset, the action's path and both binding ids as
                // strings.
                var rebinder = row.gameObject.Add<InputRebinderInfo>(("_inputAsset", BootScene.Input),
                    ("_keyboardImage", row.gameObject.Picture("Keyboard")), ("_mouseImage", row.gameObject.Picture("Mouse")), ("_gamepadImage", row.gameObject.Picture("Gamepad")),
                    ("_blankImage", Host.Make.Blank), ("_changingSprite", Host.Make.Blank),
                    ("_inputActionIDKeyboard", action.bindings[0].id.ToString()), ("_inputActionIDGamepad", action.bindings[1].id.ToString()),
                    ("_selectedAction", actionPath), ("_releaseBufferTime", 0.1f));
                row.OnPressed.AddPersistentListener(rebinder, "PerformRebind");
                rebinders.Add(rebinder);
            }
            var reset = controls.Button("Reset Controls", "Reset controls");
            // The reset button gets the list of rebinders built above, which covers exactly these
            // two actions.
            var resetter = reset.gameObject.Add<ResetControllerInput>(("_inputRebinders", rebinders));
            reset.OnPressed.AddPersistentListener(resetter, "ResetInputRebinders");

            // Apply opens the confirm window, passing the settings window to it, and does not hide
            // the other windows.
            go.Button("Apply", "Apply").gameObject.Add<OpenConfirmWindow>(("_settingsWindow", window), ("_windowReference", confirm), ("_hideOtherWindows", false));
        });

        /// <summary>
        /// The confirm popup has a cancel time of 10 shown through its time label, plus Keep and
        /// Revert buttons.
        /// </summary>
        static AssetReferenceGameObject ConfirmWindow() => HubKit.Window<ConfirmSettingsWindow>("UI/Settings/Confirm", (go, window) =>
        {
            go.Label("Question", "Keep these settings?");
            window.Set("_timeForCancel", 10f).Set("_timeText", (TMP_Text)go.Label("Time"))
                .Set("_confirmButton", go.Button("Keep", "Keep")).Set("_cancelButton", go.Button("Revert", "Revert"));
        });

        /// <summary>
        /// Credits reads its text from a TextAsset built in memory from CreditsText. The Website
        /// button passes WebsiteUrl to OpenUrl.Open as a stored argument.
        /// </summary>
        static AssetReferenceGameObject CreditsWindow() => HubKit.Window<UIWindow>("UI/Credits", (go, window) =>
        {
            go.Add<Credits>(("_text", (TMP_Text)go.Label("Credits")), ("_creditsFile", new TextAsset(CreditsText)));
            var site = go.Button("Website", "Website");
            site.OnPressed.AddPersistentListener(site.gameObject.Add<OpenUrl>(), "Open", WebsiteUrl);
        });
    }
}
