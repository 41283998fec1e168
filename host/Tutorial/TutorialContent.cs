// The tutorial scene's own objects, as the editor holds them (jobs 63, 64): the Tutorial component on the GameData
// object with its sequence of sections, one TutorialCreator per section (pop-ups on the main canvas, objectives on the
// tutorial canvas, alternating so that one window closes on one stack while the next opens on the other; the EXP
// objective, done when the level-up's window opens, opens the next once the level-up is over), the
// TutorialSpawner, the HUD highlights and slot blockers, the completion window, the start-of-run control hints, and the
// grid tutorial of the level-up flow.
using System.Collections.Generic;
using I2.Loc;
using Peldedex.UI;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.UI;
using static Host.UIParts;

namespace Host
{
    public static class TutorialLevel
    {
        public const string CompleteWindow = "Tutorial/Complete";
        public const int RequiredDashes = 3, TimeToSurvive = 20;

        static void AddTerms()
        {
            Term("Tutorial/Header/Welcome", "Welcome");
            Term("Tutorial/Page/Move", "Move with WASD or the left stick");
            Term("Tutorial/Page/Dash", "Dash with Space");
            Term("Tutorial/Page/Beat", "Your weapons fire on the beat");
            Term("Tutorial/Page/Exp", "Enemies drop EXP: collect it to level up");
            Term("Tutorial/Page/Survive", "Now survive the horde");
            Term("Tutorial/Header/Objective", "Objective");
            Term("Tutorial/Objective/Dash", "Dash {[Objective]}");
            Term("Tutorial/Objective/Kill", "Defeat the enemy {[Objective]}");
            Term("Tutorial/Objective/Exp", "Collect EXP to level up");
            Term("Tutorial/Objective/Survive", "Survive {[Objective]}");
            Term("Tutorial/Complete/Title", "Tutorial complete");
            Term("Tutorial/Complete/Hub", "Back to Hub");
            Term("Tutorial/Hint/Move", "WASD: move");
            Term("Tutorial/Hint/Dash", "Space: dash");
            Term("Tutorial/Page/Grid", "Place the new weapon on a slot of the grid");
        }

        /// <summary>The completion window: a title and a button back to the hub.</summary>
        static void MakeCompleteWindow()
        {
            if (AddressableCatalog.Contains(CompleteWindow)) return;
            AddTerms();
            var prefab = Make.Prefab("Tutorial Complete Window", go =>
            {
                go.Ensure<CanvasGroup>();
                go.Ensure<UIWindow>();
                go.UiImg("Background");
                go.UiText("Title", "Tutorial/Complete/Title");
                var hub = go.UiButton("Back to Hub", "Tutorial/Complete/Hub");
                hub.OnPressed.AddPersistentListener(hub.gameObject.Add<LevelLoader>(("_targetScene", ESceneType.HUB)), "GoToLevel");
            }, typeof(RectTransform));
            Make.Addressable(CompleteWindow, prefab);
        }

        static TutorialPage Page(string term, Object target = null, string method = null, object argument = null)
        {
            var open = new UnityEvent();
            if (target != null && argument == null) open.AddPersistentListener(target, method);
            else if (target != null) open.AddPersistentListener(target, method, argument);
            return new TutorialPage { Description = new LocalizedString(term), Sprite = Make.Blank, OnOpen = open, OnClose = new UnityEvent() };
        }

        static TutorialCreator Creator(GameObject parent, string name, string window, ECanvasType canvas, string header, params TutorialPage[] pages) =>
            parent.Child(name).Add<TutorialCreator>(("_tutorialWindowReference", new AssetReferenceGameObject(window)), ("_canvasType", canvas),
                ("_hideOtherWindows", false), ("_header", new LocalizedString(header)), ("_pages", new List<TutorialPage>(pages)));

        static UnityEvent Calls(Tutorial tutorial, params (Object target, string method, object argument)[] calls)
        {
            var e = new UnityEvent();
            foreach (var (target, method, argument) in calls)
                if (argument == null) e.AddPersistentListener(target ?? tutorial, method);
                else e.AddPersistentListener(target ?? tutorial, method, argument);
            return e;
        }

        static GameObject Hidden(GameObject parent, string name)
        {
            var go = parent.UiRect(name);
            go.Add<Image>().sprite = Make.Blank;
            go.SetActive(false);
            return go;
        }

        public static void Build(Rig rig)
        {
            World.Make();
            MakeCompleteWindow();
            var root = new GameObject("Tutorial");
            // The scene has no boss timetable, but the hero's weapons ask the boss spawner whether a fight is on.
            root.Child("BossSpawner").Add<BossSpawner>(("_bossSpawn", new List<BossSpawn>()));

            // The arena the tutorial plays in, and the spawner of its scripted enemies and EXP.
            var arena = root.Child("Arena");
            arena.SetActive(false);
            var bias = root.Child("Bias");
            bias.transform.position = new Vector3(0, 6, 0);
            var spawner = root.Child("TutorialSpawner").Add<TutorialSpawner>(
                ("_immobileEnemySpawn", new EnemySpawn { RelativeSpawnChance = 1f, PooledEnemy = World.Enemies["Imp"] }),
                ("_genericEnemySpawn", new EnemySpawn { RelativeSpawnChance = 1f, PooledEnemy = World.Enemies["Imp"] }),
                ("_expDropData", World.IntDrop(EDropType.EXP, 1, 1)), ("_biasPosition", bias.transform), ("_distanceSquaredToActivateBias", 4f));

            // HUD highlights and the level-up grid's slot blockers, hidden until a section shows them.
            var overlay = rig.Canvas.UiRect("Tutorial Highlights");
            var beat = Hidden(overlay, "Beat Highlight");
            var dash = Hidden(overlay, "Dash Highlight");
            var exp = Hidden(overlay, "EXP Highlight");
            var weaponBlocker = Hidden(overlay, "Weapon Slots Blocker");
            var abilityBlocker = Hidden(overlay, "Ability Slots Blocker");

            var data = rig.GameData.gameObject;
            var tutorial = data.Add<Tutorial>();   // sections call into it, so it exists before they are wired
            var creators = root.Child("Creators");
            const ECanvasType Main = ECanvasType.Main, Objective = ECanvasType.Tutorial;
            const string Popup = UIWindows.Tutorial, Goal = UIWindows.TutorialObjective, Welcome = "Tutorial/Header/Welcome", Header = "Tutorial/Header/Objective";

            TutorialCreator ObjectiveCreator(string name, string term, string method) { var c = Creator(creators, name, Goal, Objective, Header); c.Set("_pages", new List<TutorialPage> { Page(term, tutorial, method, c.gameObject) }); return c; }
            var intro = Creator(creators, "Intro", Popup, Main, Welcome, Page("Tutorial/Page/Move"), Page("Tutorial/Page/Dash"));
            var dashGoal = ObjectiveCreator("Dash Objective", "Tutorial/Objective/Dash", "PerformMultipleDashes");
            var beatPopup = Creator(creators, "Beat", Popup, Main, Welcome, Page("Tutorial/Page/Beat"), Page("Tutorial/Page/Exp"));
            var expGoal = ObjectiveCreator("Exp Objective", "Tutorial/Objective/Exp", "OpenALevelupWindow");   // done when the level-up's window opens
            var killGoal = ObjectiveCreator("Kill Objective", "Tutorial/Objective/Kill", "KillOneEnemy");
            var survivePopup = Creator(creators, "Survive", Popup, Main, Welcome, Page("Tutorial/Page/Survive"));
            var surviveGoal = ObjectiveCreator("Survive Objective", "Tutorial/Objective/Survive", "SurviveGivenTime");

            TutorialSection Section(TutorialCreator creator, int pages, UnityEvent onActivate, UnityEvent onComplete) =>
                new TutorialSection { TutorialCreator = creator, PagesToShow = new Vector2Int(0, pages - 1), OnActivate = onActivate, OnComplete = onComplete };
            var sections = new List<TutorialSection>
            {
                Section(intro, 2, Calls(tutorial, (null, "HighlightDash", null)), Calls(tutorial, (null, "EnableMovement", null), (null, "OpenNext", null))),
                Section(dashGoal, 1, new UnityEvent(), Calls(tutorial, (null, "HideDashHighlight", null), (null, "OpenNext", null))),
                Section(beatPopup, 2, Calls(tutorial, (null, "HighlightBeat", null), (null, "HighlightExp", null)),
                    Calls(tutorial, (null, "HideBeatHighlight", null), (null, "HideExpHighlight", null), (null, "PreviewBeat", null), (null, "OpenNext", null))),
                Section(expGoal, 1, Calls(tutorial, (spawner, "SpawnExp", 3f)), Calls(tutorial, (null, "OpenNextOnResume", null))),   // after the level-up it brings
                Section(killGoal, 1, Calls(tutorial, (spawner, "SpawnImmoblileEnemy", 4f)), Calls(tutorial, (null, "OpenNext", null))),   // its EXP comes after the EXP section's
                Section(survivePopup, 1, new UnityEvent(), Calls(tutorial, (null, "ActivateSpawner", null), (null, "OpenNext", null))),
                Section(surviveGoal, 1, new UnityEvent(), Calls(tutorial, (null, "Complete", null))),
            };
            tutorial.Set("_tutorials", sections).Set("_requiredAmountOfDashes", RequiredDashes).Set("_timeToSurvive", TimeToSurvive)
                .Set("_prepareCompleteWindow", true).Set("_completeWindowReference", new AssetReferenceGameObject(CompleteWindow)).Set("_completeHidesOtherWindows", true)
                .Set("_arena", arena).Set("_tutorialSpawner", spawner)
                .Set("_beatHighlight", beat).Set("_dashHighlight", dash).Set("_expHighlight", exp)
                .Set("_weaponSlotsBlocker", weaponBlocker).Set("_abilitySlotsBlocker", abilityBlocker)
                .Set("_completeSinSCO", new List<SinSCO>());

            // Start-of-run control hints on the HUD, fading some seconds after the game starts.
            var hints = rig.Canvas.UiRect("Start Of Run Hints");
            var images = new List<FadeInAndOutImage>();
            var texts = new List<FadeInAndOutUIText>();
            foreach (var (name, term) in new[] { ("Move", "Tutorial/Hint/Move"), ("Dash", "Tutorial/Hint/Dash") })
            {
                var icon = hints.UiImg(name + " Icon");
                images.Add(icon.gameObject.Add<FadeInAndOutImage>(("_image", icon)));
                var text = hints.UiText(name + " Text", term);
                texts.Add(text.gameObject.Add<FadeInAndOutUIText>(("_text", (TMP_Text)text), ("_localizedText", text.GetComponent<Localize>())));
            }
            hints.Add<StartOfRunInputUI>(("_imageFades", images), ("_textFades", texts), ("_timeUntilFade", 5f), ("_shouldFade", true));
        }

        /// <summary>Joins the tutorial to the level-up flow that the scene's UI builds after it: placing a new weapon opens the
        /// grid tutorial (once), whose page points the player at the grid slot that carries TutorialForcedSelected.</summary>
        public static void JoinLevelUp(Rig rig)
        {
            var xp = (XPUIController)rig.MainStack;
            var tutorial = rig.GameData.GetComponent<Tutorial>();
            var grid = Creator(rig.Root, "Grid Tutorial", UIWindows.TutorialObjective, ECanvasType.Tutorial, "Tutorial/Header/Welcome",
                Page("Tutorial/Page/Grid", tutorial, nameof(Tutorial.ForceSelectWeaponSlot)));
            Serialized.Get<List<TutorialPage>>(grid, "_pages")[0].OnOpen.AddPersistentListener(tutorial, nameof(Tutorial.EquipASkill), grid.gameObject);   // done once the weapon is placed
            grid.Set("_completedStatisticKey", "GridTutorialComplete");
            xp.Set("_gridTutorial", grid);
            tutorial.Set("_uixpController", xp);
        }
    }

    public static partial class Scenes
    {
        static partial void AddTutorialContent(Rig rig) => TutorialLevel.Build(rig);
    }
}
