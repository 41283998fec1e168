// The boot scene, as Unity would load it first: the game's persistent objects with their serialized fields set. The
// SceneLoader in it loads the save and then the hub.
using Peldedex.Logs;
using Peldedex.UserSettings;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Host
{
    public static partial class BootScene
    {
        /// <summary>
        /// Paths take the form map/action, the same form as the action strings given to the
        /// InputDistributor below.
        /// </summary>
        public const string MoveAction = "Player/Move";
        public const string MusicEvent = "event:/Music/Music";
        public const string MusicParameter = "Music";
        /// <summary>
        /// Tempos for the music sections: the first two labels play at HubBpm, the rest at
        /// CombatBpm.
        /// </summary>
        public const float HubBpm = 100f, CombatBpm = 120f;

        public static InputActionAsset Input { get; private set; }
        /// <summary>
        /// Setting assets filled in by MakeSettings; they stay null until Build has run.
        /// </summary>
        public static BoolScriptableEvent ShowDamageNumbers, ShowHealingNumbers, ShowPickupNumbers, ShowNearbyHUD, AutoAim;
        public static IntScriptableEvent Screenshake;
        public static StringScriptableEvent Rebinds;

        /// <summary>Objects that later content adds to the boot scene (stats, quests, settings...).</summary>
        static partial void AddBootContent(GameObject root);

        public static void Build()
        {
            // Gravity is turned off so 2D rigidbodies do not fall unless something moves them.
            Physics2D.gravity = Vector2.zero;
            // Must come before MakeInput, which hands Rebinds to the InputDistributor; if it ran
            // later, that field would receive null.
            MakeSettings();
            Scenes.Register();
            RegisterMusic();
            using (Engine.BuildingScene())
            {
                var root = new GameObject("Boot");
                // Marking the root keeps every child below it alive across scene loads.
                Object.DontDestroyOnLoad(root);
                root.Child("EventSystem").Add<EventSystem>();
                root.Child("GameState").Add<GameState>();
                root.Child("Log").Add<Log>();
                var overlay = root.Child("On Screen Log");
                overlay.Add<OnScreenLogGUI>();
                overlay.Add<DisableByBuildType>(("_disableConfiguration", EBuildType.Retail));
                MakeInput(root);
                root.Child("PooledObjects").Add<PooledObjects>();
                // Loads the master and strings banks from addressable assets; LoadAndApplySettings
                // waits on this loader's OnMasterBanksLoaded before setting volumes.
                root.Child("FMOD Banks").Add<FMODAddressableBankLoader>(
                    ("_masterBank", Make.AddressableAsset("Bank/Master", new TextAsset("Master.bank"))),
                    ("_masterStringBank", Make.AddressableAsset("Bank/Master.strings", new TextAsset("Master.strings.bank"))),
                    ("_loadAllBanksImmediately", true));
                root.Child("FMOD Listener").Add<FMODMainListener>();
                root.Child("Music").Add<FMODMusicPlayer>(("_startMusicEvent", FmodBanks.Event(MusicEvent)), ("_musicSwitchParam", MusicParameter));
                root.Child("Cursor").Add<CursorManager>(("_defaultCursor", new Texture2D(32, 32)), ("_clickCursor", new Texture2D(32, 32)));
                var fade = root.Child("Fader", typeof(RectTransform));
                // A sorting order of 1000 draws the fade over canvases with lower orders.
                fade.Add<Canvas>(("sortingOrder", 1000));
                // Color.black is fully opaque and the image starts enabled, so the fade image
                // starts fully covering until a fade or DisableFade clears it.
                var fadeImage = fade.Child("Image", typeof(RectTransform)).Add<Image>(("m_Color", Color.black));
                fade.Add<Fader>(("_image", fadeImage));
                root.Child("Stats").Add<Peldedex.Achievements.Stats>();
                root.Child("Quests").Add<QuestLoader>();
                root.Child("SceneLoader").Add<SceneLoader>(("_fadeDuration", 0.25f));
                // Runs last, so added objects find the core ones in place; with no implementation
                // of the partial method, the call does nothing.
                AddBootContent(root);
            }
        }

        /// <summary>The music event and its sections, as the FMOD banks hold them: a nested event per state, switched by a labelled parameter.</summary>
        static void RegisterMusic()
        {
            // A label's index is its parameter value, so reordering these changes which section
            // each value selects.
            string[] labels = { "Pre Intro", "HUB", "Combat 1", "Combat 2", "Combat 3", "Boss Conquest", "Boss Death", "Boss Famine", "Boss War" };
            // The range spans every label index, 0 to 8.
            FmodBanks.RegisterParameter(MusicParameter, 0, labels.Length - 1, 0, labels);
            FmodBanks.RegisterEvent(MusicEvent, HubBpm, 4, 0, true);
            for (int i = 0; i < labels.Length; i++)
            {
                // Each section gets its own slot of 60000 on the timeline: Combat 1, at index 2,
                // starts at 120000.
                int start = i * 60000;
                // Indices 0 and 1, Pre Intro and HUB, use HubBpm; all later sections use
                // CombatBpm.
                FmodBanks.AddNested(MusicEvent, $"{MusicEvent}/{labels[i]}", i <= 1 ? HubBpm : CombatBpm, 4, start, 60000, MusicParameter, labels[i]);
                // Every section start also carries an UPDATE_BPM marker.
                FmodBanks.AddMarker(MusicEvent, "UPDATE_BPM", start);
            }
            // These names match the constants LoadAndApplySettings looks up, and their 0 to 1
            // range is what it scales the 0 to 100 settings onto, so a setting of 50 gives 0.5.
            foreach (var volume in new[] { "MasterVolume", "MusicVolume", "EffectsVolume", "UIVolume" })
                FmodBanks.RegisterParameter(volume, 0, 1, 1);
        }

        static void MakeSettings()
        {
            // No setting key is set, so each setting's player prefs key falls back to the asset's
            // name, and the default applies while that key is absent.
            ShowDamageNumbers = Make.Asset<BoolScriptableEvent>("ShowDamageNumbers", s => s.Set("_defaultValue", true));
            ShowHealingNumbers = Make.Asset<BoolScriptableEvent>("ShowHealingNumbers", s => s.Set("_defaultValue", true));
            ShowPickupNumbers = Make.Asset<BoolScriptableEvent>("ShowPickupNumbers", s => s.Set("_defaultValue", true));
            ShowNearbyHUD = Make.Asset<BoolScriptableEvent>("ShowNearbyHUD", s => s.Set("_defaultValue", true));
            AutoAim = Make.Asset<BoolScriptableEvent>("AutoAim", s => s.Set("_defaultValue", true));
            Screenshake = Make.Asset<IntScriptableEvent>("Screenshake", s => s.Set("_defaultValue", 100));
            Rebinds = Make.Asset<StringScriptableEvent>("Rebinds", s => s.Set("_defaultValue", ""));
        }

        static void MakeInput(GameObject root)
        {
            // One asset holds four action maps: Player, UI, Global and TutorialUI.
            Input = Make.Asset<InputActionAsset>("Controls");
            var player = Input.AddActionMap("Player");
            // Move gets only a gamepad left stick binding, in the Gamepad group.
            player.AddAction("Move", InputActionType.Value).AddBinding("<Gamepad>/leftStick", "Gamepad");
            player.AddAction("Dash", InputActionType.Button, "<Keyboard>/space").AddBinding("<Gamepad>/buttonSouth", "Gamepad");
            player.AddAction("Point", InputActionType.Value, "<Mouse>/position");
            player.AddAction("Interact", InputActionType.Button, "<Keyboard>/e").AddBinding("<Gamepad>/buttonWest", "Gamepad");
            player.AddAction("AutoAim", InputActionType.Button, "<Keyboard>/q").AddBinding("<Gamepad>/buttonNorth", "Gamepad");
            var ui = Input.AddActionMap("UI");
            ui.AddAction("MoveLeft", InputActionType.Button, "<Keyboard>/a");
            ui.AddAction("MoveRight", InputActionType.Button, "<Keyboard>/d");
            ui.AddAction("NumberLeft", InputActionType.Button, "<Keyboard>/1");
            ui.AddAction("NumberRight", InputActionType.Button, "<Keyboard>/2");
            // OpenChest and Dash share the space key, and Cancel and Pause share escape, with each
            // pair in different maps.
            ui.AddAction("OpenChest", InputActionType.Button, "<Keyboard>/space");
            ui.AddAction("Navigate", InputActionType.Value, "<Gamepad>/dpad");
            ui.AddAction("Cancel", InputActionType.Button, "<Keyboard>/escape");
            var global = Input.AddActionMap("Global");
            global.AddAction("Tab", InputActionType.Button, "<Keyboard>/tab");
            global.AddAction("Pause", InputActionType.Button, "<Keyboard>/escape");
            Input.AddActionMap("TutorialUI").AddAction("Continue", InputActionType.Button, "<Keyboard>/enter");

            var go = root.Child("Input");
            // PlayerInput and the InputDistributor share the same asset instance.
            var playerInput = go.Add<PlayerInput>();
            playerInput.actions = Input;
            playerInput.defaultControlScheme = "Keyboard&Mouse";
            // Each action string must name a map and action built above, such as UI/OpenChest, so
            // renaming one side without the other breaks the link. Rebinds is passed as the base
            // SettingsScriptableEvent<string>.
            go.Add<InputDistributor>(
                ("_inputActionAsset", Input), ("_input", playerInput),
                ("_controlIcons", Make.Asset<ControlIcons>("ControlIcons")), ("_rebindSetting", (SettingsScriptableEvent<string>)Rebinds),
                ("_playerMoveActionString", "Player/Move"), ("_playerDashActionString", "Player/Dash"),
                ("_playerPointActionString", "Player/Point"), ("_playerInteractActionString", "Player/Interact"),
                ("_playerAutoAimActionString", "Player/AutoAim"), ("_globalTabActionString", "Global/Tab"),
                ("_globalPauseActionString", "Global/Pause"), ("_uiMoveLeftActionString", "UI/MoveLeft"),
                ("_uiMoveRightActionString", "UI/MoveRight"), ("_uiMoveNumberLeftActionString", "UI/NumberLeft"),
                ("_uiMoveNumberRightActionString", "UI/NumberRight"), ("_uiOpenChestActionString", "UI/OpenChest"),
                ("_uiNavigateActionString", "UI/Navigate"),
                ("_playerActionMapString", "Player"), ("_uiActionMapString", "UI"),
                ("_globalActionMapString", "Global"), ("_tutorialActionMapString", "TutorialUI"));
        }
    }
}
