// What the game's scenes hold, registered by name for the SceneLoader: the loading screen, the hub, the game scene
// and the tutorial. Each has the same rig (game data, beat clock, player spawner, camera, canvases); the content
// files add what is particular to each scene through the partial hooks below.
using Peldedex.UI;
using StandIn;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>The rig of one scene, for the content that goes into it.</summary>
    public sealed class Rig
    {
        public ESceneType SceneType;
        public GameObject Root;
        public GameDataTouchpoint GameData;
        public PaceController Pace;
        public PlayerSpawner PlayerSpawner;
        public MainCamera Camera;
        public GameObject Canvas;
        public UIWindowStack MainStack;
        public GameObject Hud;
    }

    public static partial class Scenes
    {
        public static Rig Current { get; private set; }

        /// <summary>Player assets: the character list that PlayerSpawner spawns from, and the GameData of the run.</summary>
        static partial void MakePlayerAssets(ref PlayerCharacterList characters, ref GameData gameData);
        /// <summary>The skills of the run: the sins' weapons, abilities, buffs and passives in the GameData pools.</summary>
        static partial void AddSkills(GameData gameData);
        /// <summary>Windows, HUD and level-up flow of a scene.</summary>
        static partial void AddUI(Rig rig);
        /// <summary>The hub's own objects: NPCs, start portal, teleporters.</summary>
        static partial void AddHubContent(Rig rig);
        /// <summary>The game scene's own objects: spawners, drops, statuses, chunks.</summary>
        static partial void AddGameContent(Rig rig);
        /// <summary>The boss timetable of the game scene.</summary>
        static partial void AddBossContent(Rig rig);
        /// <summary>The tutorial's own objects.</summary>
        static partial void AddTutorialContent(Rig rig);

        static PlayerCharacterList _characters;
        static GameData _gameData;

        public static void Register()
        {
            MakePlayerAssets(ref _characters, ref _gameData);
            _gameData ??= Make.Asset<GameData>("GameData", d => { d.SinPool = new System.Collections.Generic.List<SinSCO>(); d.BPM = (int)BootScene.CombatBpm; });
            _characters ??= Make.Asset<PlayerCharacterList>("Characters");
            AddSkills(_gameData);
            Make.AddressableAsset("GameData", _gameData);

            StandIn.Scenes.Register("LoadingScreen", () => new GameObject("Loading Screen"));
            StandIn.Scenes.Register(ESceneType.HUB.ToString(), () => { var rig = MakeRig(ESceneType.HUB); AddHubContent(rig); AddUI(rig); });
            StandIn.Scenes.Register(ESceneType.Gamescene.ToString(), () => { var rig = MakeRig(ESceneType.Gamescene); AddGameContent(rig); AddBossContent(rig); AddUI(rig); });
            StandIn.Scenes.Register(ESceneType.Tutorial.ToString(), () => { var rig = MakeRig(ESceneType.Tutorial); AddGameContent(rig); AddTutorialContent(rig); AddUI(rig); });
        }

        static Rig MakeRig(ESceneType sceneType)
        {
            var rig = new Rig { SceneType = sceneType, Root = new GameObject("Rig") };
            var root = rig.Root;

            var data = root.Child("GameData");
            data.Add<I2.Loc.LocalizationParamsManager>(("_IsGlobalManager", true));
            rig.GameData = data.Add<GameDataTouchpoint>(
                ("GameDataReference", new UnityEngine.AddressableAssets.AssetReference("GameData")),
                ("_showDamageNumbers", BootScene.ShowDamageNumbers), ("_showHealingNumbers", BootScene.ShowHealingNumbers),
                ("_showPickupNumbers", BootScene.ShowPickupNumbers), ("_showNearbyHUD", BootScene.ShowNearbyHUD),
                ("_screenshake", BootScene.Screenshake),
                ("_runStats", data.Add<RunStatTracker>()), ("_localizationParamsManager", data.GetComponent<I2.Loc.LocalizationParamsManager>()));
            rig.Pace = root.Child("Pace").Add<PaceController>(("_pausedSnapshot", FmodBanks.Event("snapshot:/Paused")));

            var camera = root.Child("Main Camera");
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0, 0, -10);
            camera.Add<Camera>(("orthographic", true), ("orthographicSize", 9f));
            rig.Camera = camera.Add<MainCamera>();
            camera.Add<CameraShake>(("camTransform", camera.Child("View").transform));   // the view shakes under the camera that follows the hero

            var spawn = root.Child("PlayerSpawner");
            rig.PlayerSpawner = spawn.Add<PlayerSpawner>(("_playerCharacterList", _characters), ("_durationFadeIn", 0.25f), ("_durationFadeOut", 0.25f));
            root.Child("Input").Add<ActivateInputPostLoading>(("_inputType", EInputType.Player | EInputType.UI | EInputType.Global));

            rig.Canvas = root.Child("Canvas", typeof(RectTransform));
            rig.Canvas.Add<Canvas>();
            rig.Canvas.Add<CanvasGroup>();
            rig.MainStack = rig.Canvas.Add<UIWindowStack>();
            rig.Canvas.Add<UICanvas>(("_canvasType", ECanvasType.Main), ("_windowStack", rig.MainStack));
            var popup = root.Child("Popup Canvas", typeof(RectTransform));
            popup.Add<Canvas>(("sortingOrder", 10));
            popup.Add<UICanvas>(("_canvasType", ECanvasType.Popup), ("_windowStack", rig.MainStack));
            var tutorial = root.Child("Tutorial Canvas", typeof(RectTransform));
            tutorial.Add<Canvas>(("sortingOrder", 20));
            tutorial.Add<UICanvas>(("_canvasType", ECanvasType.Tutorial), ("_windowStack", tutorial.Add<UIWindowStack>()));
            rig.Hud = rig.Canvas.Child("HUD", typeof(RectTransform));
            rig.Hud.Add<DisableBySceneLoaded>(("_sceneType", ESceneType.HUB));
            Current = rig;
            return rig;
        }
    }
}
