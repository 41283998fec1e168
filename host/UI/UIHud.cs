// The in-run HUD as the game scene holds it: vitals and temporary buffs, the weapon grid with its passives, the XP bar and
// level-up flow, resources, clocks, floating numbers and the boss bar, the start-of-run hints; and the overlay
// orchestration of the run's windows.
using System.Collections.Generic;
using I2.Loc;
using Peldedex.UI;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using StandIn;
using static Host.UIParts;

namespace Host
{
    /// <summary>
    /// Static builders that add the run HUD's objects and components under a Rig. Build is the
    /// entry point and the other methods are its parts; GridSlot, MainSlot, WeaponGrid and
    /// PassiveSlots are public.
    /// </summary>
    public static class HudParts
    {
        /// <summary>A grid slot (on the given object): frame, the draggable weapon image, rarity, empowered mark, selector and highlight.</summary>
        public static T GridSlot<T>(GameObject go, System.Action<T> fill = null) where T : WeaponUISubSlotController
        {
            // The Draggable is added before the slot so it can be handed to it, then pointed back
            // at the slot once that exists, leaving the two referring to each other.
            var weapon = go.UiImg("Weapon");
            var draggable = weapon.gameObject.Add<Draggable>(("_image", weapon));
            // Selector and highlight objects start inactive.
            GameObject Hidden(string n) { var o = go.UiRect(n); o.SetActive(false); return o; }
            // ManuallyInitialized goes on first because the slot's field list reads it back with
            // GetComponent.
            go.Add<ManuallyInitialized>(("_collectManualInitializes", true));
            var slot = go.Add<T>(("_weaponImage", weapon), ("_weaponRarityImage", go.UiImg("Rarity")), ("_empoweredImage", go.UiImg("Empowered")),
                ("_selector", Hidden("Selector")), ("_highlight", Hidden("Highlight")), ("_defaultSprite", Make.Blank),
                ("_manuallyInitialized", go.GetComponent<ManuallyInitialized>()), ("_draggableWeapon", draggable));
            draggable.Set("_slotController", slot);
            // The highlight object is read back from the slot, so it is the same one Hidden
            // created.
            go.Add<DisableChildOnDisable>(("_toDisable", Serialized.Get<GameObject>(slot, "_highlight")));
            // fill lets a caller set fields on a subtype before the slot is returned; a null fill
            // skips this.
            fill?.Invoke(slot);
            return slot;
        }

        /// <summary>
        /// Same layout as GridSlot, minus the draggable, the empowered image and the
        /// highlight-disabling component.
        /// </summary>
        public static WeaponUISlotController MainSlot(GameObject grid)
        {
            var go = grid.UiRect("Main Weapon");
            go.Add<ManuallyInitialized>(("_collectManualInitializes", true));
            GameObject Hidden(string n) { var o = go.UiRect(n); o.SetActive(false); return o; }
            return go.Add<WeaponUISlotController>(("_weaponImage", go.UiImg("Weapon")), ("_weaponRarityImage", go.UiImg("Rarity")),
                ("_selector", Hidden("Selector")), ("_highlight", Hidden("Highlight")), ("_defaultSprite", Make.Blank),
                ("_manuallyInitialized", go.GetComponent<ManuallyInitialized>()));
        }

        /// <summary>The weapon grid: 12 slots in 4 beat columns of 3, the discard slot, the main weapon and the passives.</summary>
        public static WeaponsUIController WeaponGrid(GameObject parent, int passives)
        {
            var grid = parent.UiRect("Weapons");
            var controller = grid.Add<WeaponsUIController>();
            var slots = new List<WeaponUISubSlotController>();
            var beats = new[] { new List<Animator>(), new List<Animator>(), new List<Animator>(), new List<Animator>() };   // a slot's animator pulses on its column's beat
            // Indices 0 to 11 are named by column and row, e.g. i = 7 gives "Slot 3-2" and joins
            // beats[2]. i = 12 is the discard slot, kept as the 13th list entry but hidden and
            // given no animator.
            for (int i = 0; i < 13; i++)
            {
                var go = grid.UiRect(i == 12 ? "Discard" : $"Slot {i / 3 + 1}-{i % 3 + 1}");
                slots.Add(GridSlot<WeaponUISubSlotController>(go));
                if (i == 12) go.SetActive(false);
                else beats[i / 3].Add(go.Add<Animator>());
            }
            // The passive slots and then the main slot are created after the 13 slots, so they
            // follow them among the grid's children.
            controller.Set("_weaponSlots", slots).Set("_passiveSlots", PassiveSlots(grid, passives)).Set("_mainWeaponSlot", MainSlot(grid));
            grid.Add<WeaponUIBeatAnimations>(("_beat1Animators", beats[0]), ("_beat2Animators", beats[1]), ("_beat3Animators", beats[2]), ("_beat4Animators", beats[3]),
                ("_emptySprite", Make.Blank));
            return controller;
        }

        /// <summary>The passives' slots of a grid: icon, rarity and stack count.</summary>
        public static List<PassiveUISlot> PassiveSlots(GameObject grid, int passives)
        {
            // A passives value of 0 returns an empty list; each slot's stack count text sits
            // inside its Stack object.
            var passiveSlots = new List<PassiveUISlot>();
            for (int i = 0; i < passives; i++)
            {
                var go = grid.UiRect($"Passive {i + 1}");
                var stack = go.UiRect("Stack");
                go.Add<UIWobbleTween>();
                passiveSlots.Add(go.Add<PassiveUISlot>(("_image", go.UiImg("Icon")), ("_rarityImage", go.UiImg("Rarity")), ("_defaultSprite", Make.Blank),
                    ("_stackingParent", stack), ("_stackText", stack.UiText("Count"))));
            }
            return passiveSlots;
        }

        /// <summary>
        /// Builds one resource readout: a label with the term key, an amount text starting at "0",
        /// and a shake tween targeting the readout's own RectTransform.
        /// </summary>
        static UIResourceShakeTween Resource(GameObject parent, string name, string term)
        {
            var go = parent.UiRect(name);
            go.UiText("Label", term);
            return go.Add<UIResourceShakeTween>(("_shakeTarget", go.GetComponent<RectTransform>()), ("_amountText", go.UiText("Amount", null, "0")), ("_unscaledTime", true));
        }

        /// <summary>Everything the game and tutorial scenes show around the run.</summary>
        public static void Build(Rig rig)
        {
            // Registers each HUD term key with its English text; the labels below pass these keys,
            // not the text.
            Term("UI/HUD/Health", "Health");
            Term("UI/HUD/Dash", "Dash");
            Term("UI/HUD/Level", "Level");
            Term("UI/HUD/Currency", "Currency");
            Term("UI/HUD/Rerolls", "Rerolls");
            Term("UI/HUD/Shredding", "Shredding Oil");
            Term("UI/HUD/Scream", "Scream Essence");
            Term("UI/HUD/Bass", "Bass Extract");
            Term("UI/HUD/Rhythm", "Rhythm Powder");

            var hud = rig.Hud;
            hud.Ensure<HUD>();

            var health = hud.UiRect("Health Bar");
            health.UiText("Label", "UI/HUD/Health");
            health.Add<Slider>();
            health.Add<PlayerHealthBar>(("_healthText", health.UiText("Amount")));

            var dash = hud.UiRect("Dash Bar");
            dash.UiText("Label", "UI/HUD/Dash");
            dash.Add<Slider>();
            var separators = new List<GameObject>();
            for (int i = 0; i < 4; i++) separators.Add(dash.UiRect($"Separator {i + 1}"));
            dash.Add<PlayerDashBar>(("_separators", separators));

            // The vignette sits on the rig's canvas, not on the HUD object, and its group starts
            // fully transparent, so nothing shows at first.
            var hurt = rig.Canvas.UiRect("Hurt Vignette");
            hurt.UiImg("Vignette");
            var hurtGroup = hurt.Add<CanvasGroup>();
            hurtGroup.alpha = 0f;
            hurt.Add<PlayerHurtDisplay>(("_canvasGroup", hurtGroup));

            // an icon per stat for its temporary buff and one for its temporary debuff, shown while it lasts
            var buffs = hud.UiRect("Temporary Buffs");
            // Invalid is skipped; every other stat gets two displays, e.g. a stat X yields "X
            // Buff" and "X Debuff", each toggling its own Icon object.
            foreach (ECharacterStatType stat in System.Enum.GetValues(typeof(ECharacterStatType)))
                if (stat != ECharacterStatType.Invalid)
                    foreach (bool debuff in new[] { false, true })
                    {
                        var display = buffs.UiRect($"{stat} {(debuff ? "Debuff" : "Buff")}");
                        display.Add<TemporaryBuffDisplay>(("_listenToDebuffsInstead", debuff), ("_statToListenTo", stat), ("_enableDisableTarget", display.UiImg("Icon").gameObject));
                    }

            // The grid gets as many passive slots as PlayerSkills.MAX_PASSIVES_AMOUNT.
            WeaponGrid(hud, PlayerSkills.MAX_PASSIVES_AMOUNT);

            var resources = hud.UiRect("Resources");
            // Run currency and rerolls sit in an always-active group, while the four meta
            // resources go in a pop-up with separate opening and closing move tweens.
            resources.Add<AlwaysActiveResources>(("_isRunCurrency", true),
                ("_currencyResource", Resource(resources, "Currency", "UI/HUD/Currency")), ("_rerollResource", Resource(resources, "Rerolls", "UI/HUD/Rerolls")));
            var popup = hud.UiRect("Meta Resources");
            popup.Add<PopUpResource>(("_openUpTween", popup.Add<UIMoveTween>(("_unscaledTime", true))), ("_closeDownTween", popup.Add<UIMoveTween>(("_unscaledTime", true))),
                ("_shreddingResource", Resource(popup, "Shredding", "UI/HUD/Shredding")), ("_screamResource", Resource(popup, "Scream", "UI/HUD/Scream")),
                ("_bassResource", Resource(popup, "Bass", "UI/HUD/Bass")), ("_rhythmResource", Resource(popup, "Rhythm", "UI/HUD/Rhythm")), ("_isRunStats", true));

            var clock = hud.UiRect("Clock");
            // Looping with _loopCount -1, the clock scales to 1.2 in 0.25 s and back in 0.25 s, a
            // 0.5 s pulse on scaled time.
            var pulse = clock.Add<UIScaleTween>(("_useUnscaledTime", false), ("_loop", true), ("_loopCount", -1),
                ("_scales", Steps("ScaleData", new[] { ("TargetScale", (object)(Vector3.one * 1.2f)), ("ScaleDuration", 0.25f) }, new[] { ("TargetScale", (object)Vector3.one), ("ScaleDuration", 0.25f) })));
            clock.Add<ClockController>(("clockText", clock.Add<TextMeshProUGUI>()), ("_tweens", new List<ITween> { pulse }));
            var bossClock = hud.UiRect("Boss Timer");
            var counter = bossClock.Add<TextMeshProUGUI>();
            // The boss counter fades to 0.2 alpha and back, 0.5 s each way, also looping on scaled
            // time.
            var blink = bossClock.Add<TextFadeTween>(("_fadeTarget", counter), ("_useUnscaledTime", false), ("_loop", true), ("_loopCount", -1),
                ("_fades", Steps("FadeData", new[] { ("TargetAlpha", (object)0.2f), ("FadeDuration", 0.5f) }, new[] { ("TargetAlpha", (object)1f), ("FadeDuration", 0.5f) })));
            // The boss timer is given the ordinary clock as _otherClock.
            bossClock.Add<BossTimer>(("_counter", counter), ("_tweens", new List<ITween> { blink }), ("_otherClock", clock));

            var bossBar = hud.UiRect("Boss Health Bar");
            var bossName = bossBar.UiText("Name").gameObject.Add<Localize>();
            var enragedIcons = new List<GameObject>(); // one per enrage stack (the bosses' _maxAmountOfStacks), hidden until gained
            for (int i = 0; i < 5; i++) { var icon = bossBar.UiImg($"Enraged {i + 1}").gameObject; icon.SetActive(false); enragedIcons.Add(icon); }
            bossBar.Add<ClaimableHealthBar>(("_nameDisplay", bossName), ("_healthBar", bossBar.Add<Slider>()), ("_canvasGroup", bossBar.Add<CanvasGroup>()),
                ("_enragedIcons", enragedIcons));

            // world-space numbers: a canvas in the world, the text displayer and its pooled text
            var numbers = Make.Prefab("Floating Text", go =>
            {
                // The pooled text gets a CanvasGroup and ManuallyInitialized beside the fade
                // component, which has a 0.5 s visible duration on scaled time.
                var text = go.Add<TextMeshProUGUI>();
                go.Ensure<CanvasGroup>();
                go.Ensure<ManuallyInitialized>();
                go.Ensure<FadeInAndOutUITextPooled>(("_text", text), ("_visibleDuration", 0.5f), ("_useUnscaledTime", false));
            }, typeof(RectTransform));
            var world = rig.Root.Child("World Space Canvas", typeof(RectTransform));
            // A world-space canvas at sorting order -10 hosts the displayer, which is set to make
            // instances from the pooled template.
            world.Add<Canvas>(("renderMode", RenderMode.WorldSpace), ("sortingOrder", -10));
            world.Add<WorldSpaceCanvas>();
            world.Add<TextDisplayer>(("_makeInstance", true), ("_template", Make.Poolable("UI/FloatingText", numbers, 30)));

            // Start-of-run hints are built only in the game scene, not in the tutorial.
            if (rig.SceneType == ESceneType.Gamescene)
                StartOfRunHints(rig);

            // This has to come before the overlay: MakeLevelUpFlow sets rig.MainStack, which the
            // overlay's _windowStack reads, and it rewires the canvases already under rig.Root.
            MakeLevelUpFlow(rig);

            var overlay = rig.Root.Child("Gameplay Windows");
            // The tab, game over, game complete, pause and treasure windows are referenced by
            // their UIWindows addresses.
            overlay.Add<OpenGameplayWindow>(("_windowStack", rig.MainStack),
                ("_tabWindowReference", new AssetReferenceGameObject(UIWindows.Tab)), ("_gameOverWindowReference", new AssetReferenceGameObject(UIWindows.GameOver)),
                ("_gameCompleteWindowReference", new AssetReferenceGameObject(UIWindows.GameComplete)), ("_pauseWindowReference", new AssetReferenceGameObject(UIWindows.Pause)),
                ("_treasureWindowReference", new AssetReferenceGameObject(UIWindows.Treasure)));
            overlay.Add<PauseOnOverlayOpened>();
        }

        /// <summary>The controls' hints around the hero's start, sprites in the world that bob and fade some seconds after the run starts.</summary>
        static void StartOfRunHints(Rig rig)
        {
            var hints = rig.Root.Child("Start Of Run Input");
            var fades = new List<SpriteFadeTween>();
            // Two hints mirrored about the hero's start, at x -2 and 2, both 2 units below.
            foreach (var (name, x) in new[] { ("Move Hint", -2f), ("Dash Hint", 2f) })
            {
                var hint = hints.Child(name);
                hint.transform.localPosition = new Vector3(x, -2f, 0f);
                var sprite = hint.Add<SpriteRenderer>(("m_Sprite", Make.Blank));
                if (name == "Dash Hint")   // the dash glyph of the device in use
                {
                    var dash = BootScene.Input.FindAction("Player/Dash");
                    // The Dash action's first binding is taken as the keyboard one and its second
                    // as the gamepad one, so the action needs at least two bindings in that order.
                    hint.Add<InputIconSprite>(("_inputActionRef", UnityEngine.InputSystem.InputActionReference.Create(dash)),
                        ("_selectedBindingKeyboard", dash.bindings[0].id.ToString()), ("_selectedBindingGamepad", dash.bindings[1].id.ToString()));
                }
                // Each hint's hover uses a 0.5 s duration and a 0.25 offset, upward.
                hint.Add<HoverTween>(("_hoverObject", hint.transform), ("_tweenData", new TweenRectPopEventData { Duration = 0.5f, TargetOffset = 0.25f, PopDirection = EDirection.Up }));
                fades.Add(hint.Add<SpriteFadeTween>(("_fadeTarget", sprite), ("_useUnscaledTime", false),
                    ("_fades", Steps("FadeData", new[] { ("TargetAlpha", (object)0f), ("FadeDuration", 1f) }))));
            }
            // With _timeUntilFade at 5 and _shouldFade set, the fades each take their sprite to
            // alpha 0 over 1 s.
            hints.Add<StartOfRunInput>(("_spriteFades", fades), ("_timeUntilFade", 5f), ("_shouldFade", true));
        }

        /// <summary>The XP bar and XPUIController, the window stack the level-up windows open on: the main and popup canvases
        /// of the run hand their windows to it, so that it closes them once the choice is made.</summary>
        static void MakeLevelUpFlow(Rig rig)
        {
            var xpBar = rig.Hud.UiRect("XP Bar");
            var level = xpBar.UiText("Level");
            var lerped = xpBar.UiRect("XP Lerped").Add<Slider>();
            var slider = xpBar.UiRect("XP").Add<Slider>();

            var go = rig.Canvas.UiRect("Level Up");
            go.Add<Canvas>(("sortingOrder", 5));
            var background = go.UiImg("Background");
            var flames = go.Child("Flames").Add<ParticleSystem>();
            // Besides the sliders and the level text, the controller gets the sin, level-up and
            // confirm-slot window addresses, the flame particles, and 0.25 s post-selection and
            // continue delays.
            var xp = go.Add<XPUIController>(("xpSlider", slider), ("_xpSliderLerped", lerped), ("levelText", level), ("_background", background),
                ("_sinAddressable", new AssetReferenceGameObject(UIWindows.Sin)), ("_levelAddressable", new AssetReferenceGameObject(UIWindows.LevelUp)),
                ("_confirmWindowReference", new AssetReferenceGameObject(UIWindows.ConfirmSlot)), ("_flameVFX", flames),
                ("_postSelectionDelay", 0.25f), ("_continueDelay", 0.25f), ("_baseDialogueChance", 1f), ("_chanceIncreasePerLevel", 1f));
            // This LevelUp canvas hands its windows to the same controller.
            go.Add<UICanvas>(("_canvasType", ECanvasType.LevelUp), ("_windowStack", xp));
            if (rig.SceneType == ESceneType.Tutorial)   // the tutorial's pop-ups open here: while one is open the hero rests and the tutorial's inputs answer
                go.Add<InputLimiter>(("_inputTypesToSet", EInputType.UI | EInputType.Global | EInputType.TutorialUI));

            // Inactive canvases are included. Only Main and Popup ones are rewired to xp, so the
            // LevelUp canvas just added and canvases of any other type keep their own stack.
            foreach (var canvas in rig.Root.GetComponentsInChildren<UICanvas>(true))
                if (Serialized.Get<ECanvasType>(canvas, "_canvasType") is ECanvasType.Main or ECanvasType.Popup)
                    canvas.Set("_windowStack", xp);
            // Later steps read rig.MainStack, among them the overlay in Build.
            rig.MainStack = xp;
        }
    }

    public static partial class Scenes
    {
        /// <summary>
        /// Windows are built for every scene type, but the HUD only for game and tutorial scenes.
        /// TutorialLevel.JoinLevelUp comes after Build, which by then has made the level-up flow
        /// and set rig.MainStack.
        /// </summary>
        static partial void AddUI(Rig rig)
        {
            UIWindows.Build(_characters);
            if (rig.SceneType is ESceneType.Gamescene or ESceneType.Tutorial)
                HudParts.Build(rig);
            if (rig.SceneType == ESceneType.Tutorial)
                TutorialLevel.JoinLevelUp(rig);
        }
    }
}
