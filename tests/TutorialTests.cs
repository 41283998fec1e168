// The guided tutorial level as the host builds it: its sections of pop-ups and objectives, played through inputs and clicks.
using System.Linq;
using Peldedex.UI;
using StandIn;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class TutorialTests : Session
    {
        /// <summary>
        /// A substring match on any visible line, so "1 / 2" also matches a longer line that
        /// contains it.
        /// </summary>
        static bool Shows(string text) => UIInput.Look().Any(l => l.Contains(text));
        static UIWindow TopOf(ECanvasType canvas) => UICanvas.GetCanvasWindowStack(canvas)?.TopWindow;

        /// <summary>From the hub, enters the tutorial by its button and waits until the first pop-up is open and usable.</summary>
        static TutorialWindow InTutorial()
        {
            InHub();
            Assert.True(UIInput.Click("Tutorial"));
            // Both the scene switch and a usable top window are awaited, since the callers click
            // or press on the pop-up right after this.
            Assert.True(RunUntil(() => SceneLoader.SceneType == ESceneType.Tutorial && Ready(TopOf(ECanvasType.Main))), "the tutorial's first pop-up did not open");
            return Assert.IsType<TutorialWindow>(TopOf(ECanvasType.Main));
        }

        static void Dash()
        {
            // Waits for a full charge, so the press is never spent on an empty one.
            Assert.True(RunUntil(() => Hero.Instance.HeroMovement.CurrentDashAmount >= 1f), "no dash charge");
            InputDevices.Press("Player/Dash");
            Engine.Step();
            InputDevices.Release("Player/Dash");
            // Half a second for the dash and its count to land before the next check.
            Engine.Run(0.5f);
        }

        // Job 64: the tutorial pop-up shows its pages one by one (Next, Previous) and closes after the last.
        [Fact]
        public void PopupPagesThroughAndCloses()
        {
            var window = InTutorial();
            Assert.True(Shows("Move with WASD") && Shows("1 / 2"), string.Join(" | ", UIInput.Look()));
            Assert.True(UIInput.Click("Next"));
            Assert.True(Shows("Dash with Space") && Shows("2 / 2"));
            Assert.True(UIInput.Click("Previous"));
            Assert.True(Shows("Move with WASD") && Shows("1 / 2"));
            Assert.True(UIInput.Click("Next"));
            // While the pop-up is open, Player is absent from the inputs.
            Assert.Equal(EInputType.UI | EInputType.Global | EInputType.TutorialUI, InputDistributor.Instance.GetInputs());   // the hero rests while it is open
            InputDevices.Press("TutorialUI/Continue");                // the tutorial's Continue input presses Next
            Engine.Run(0.1f);
            InputDevices.Release("TutorialUI/Continue");
            // A destroyed Unity object compares equal to null, so this holds once the window is
            // destroyed.
            Assert.True(RunUntil(() => window == null), "the pop-up did not close");
            Assert.True(RunUntil(() => InputDistributor.Instance.GetInputs() == (EInputType.Player | EInputType.UI | EInputType.Global)), "the hero's inputs did not come back");
            Assert.False(Shows("Dash with Space"));
        }

        // Job 64: Close shuts the pop-up at once, on whichever page, and the tutorial goes on to its first objective.
        [Fact]
        public void PopupClosesAtOnceByItsClose()
        {
            var window = InTutorial();
            Assert.True(UIInput.Click("Close"));
            Assert.True(RunUntil(() => window == null), "the pop-up did not close");
            Assert.True(RunUntil(() => Shows("Dash 0/3")), "the dash objective did not open: " + string.Join(" | ", UIInput.Look()));
            Assert.False(Shows("2 / 2"));
        }

        // Job 63: after the intro the dash objective counts the hero's dashes; done, it closes and the next section opens;
        // the sections after it (beat and EXP, the EXP that brings a level-up with its grid placement, kill, survive) come
        // in that order, the grid tutorial closed by its Close, and lead to the completion window and back to the hub.
        [Fact]
        public void ObjectivesRunThroughAndLeadBackToTheHub()
        {
            var errors = new System.Collections.Generic.List<string>();
            // Collects the exceptions logged anywhere during the playthrough; they are checked
            // only at the end.
            Application.logMessageReceived += (message, _, type) => { if (type == LogType.Exception) errors.Add(message); };
            InTutorial();
            UIInput.Click("Next");
            // The second Next is pressed on the last page, so it closes the pop-up.
            UIInput.Click("Next");
            Assert.True(RunUntil(() => Ready(TopOf(ECanvasType.Tutorial))), "the dash objective did not open");
            Assert.True(Shows("Dash 0/3"), string.Join(" | ", UIInput.Look()));

            InputDevices.SetValue(Host.BootScene.MoveAction, new Vector2(1, 0));
            Dash();
            Assert.True(Shows("Dash 1/3"), string.Join(" | ", UIInput.Look()));
            Dash();
            Dash();
            Assert.True(RunUntil(() => Shows("fire on the beat")), "the next section did not start: " + string.Join(" | ", UIInput.Look()));
            Assert.Null(TopOf(ECanvasType.Tutorial));

            // The move held through the dashes is released here, before the section loop.
            InputDevices.SetValue(Host.BootScene.MoveAction, Vector2.zero);
            var sections = new[] { "fire on the beat", "Enemies drop EXP", "Collect EXP", "Level Up!", "Place the new weapon", "Defeat the enemy", "survive the horde" };
            var seen = new System.Collections.Generic.List<string>();
            bool completed = false, pointed = false;
            // Note always returns false, so it can record sections inside the loop condition
            // without ending the loop, and RunUntil(Note, 0.5f) always runs the full half second
            // while still recording.
            bool Note() { seen.AddRange(sections.Where(s => Shows(s) && !seen.Contains(s))); return false; }
            // At most 90 rounds. Each round first records the sections shown, then tries Back to
            // Hub. The assignment in the condition ends the loop on the first click that succeeds
            // and leaves completed true.
            for (int i = 0; i < 90 && !Note() && !(completed = UIInput.Click("Back to Hub")); i++)
            {
                if (Shows("Place the new weapon"))                                   // job 64: the grid tutorial points at its slot; closed, it goes
                {
                    // |= makes one round with the selection on Slot 1-1 enough, whatever is
                    // selected later.
                    pointed |= UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject?.name == "Slot 1-1";
                    UIInput.Click(TopOf(ECanvasType.Tutorial).transform.Find("Close"));
                }
                if (Shows("Survive 0/"))   // the horde held: a level-up whose anticipation meets the survive objective's end closes the
                {                          // complete window with its own (both on the main stack; the game's, noted)
                    EnemySpawner.Instance.SpawningEnabled = false;
                    EnemySpawner.Instance.DestoyAllEnemies();
                }
                if (Ready(Top) && Top is LevelUpWindow w)                           // the level-ups that the EXP brings: a card, then a slot
                    _ = UIInput.Click(w.GetComponentsInChildren<LockInSkillButton>().FirstOrDefault(b => b.name.StartsWith("Slot") && b.Button.interactable)) || UIInput.Click("Card 1");
                // Next is only clicked when there is no Continue to click.
                _ = UIInput.Click("Continue") || UIInput.Click("Next");
                RunUntil(Note, 0.5f);
            }
            Assert.True(completed, "the tutorial did not complete: " + string.Join(" | ", UIInput.Look()));
            // Compares sequences, so each section must first show in exactly the listed order;
            // Note adds a section only the first time it is seen.
            Assert.Equal(sections, seen);
            Assert.True(pointed, "the grid tutorial did not point at the slot");
            Assert.Empty(errors);
            InHub();
        }
    }
}
