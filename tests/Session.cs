// A session of the game as the host starts it, in a data folder of its own; the engine is global, so tests run one at a time.
using System;
using System.IO;
using System.Linq;
using Peldedex.UI;
using StandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public abstract class Session : IDisposable
    {
        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "peldedex-tests", Guid.NewGuid().ToString("N"));

        protected Session()
        {
            UnityEngine.Application.Root = DataFolder;
            UnityEngine.Random.InitState(1234);
            Peldedex.IO.FileAccessAssistant.Initialize();
            Peldedex.SaveData.ClearData();
            Host.Game.Boot();
        }

        public void Dispose()
        {
            Engine.Reset();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }

        /// <summary>Runs frames until the condition holds (true) or the game time runs out (false).</summary>
        protected static bool RunUntil(Func<bool> condition, float seconds = 20f)
        {
            for (int i = 0; i < seconds / Engine.FrameDuration; i++)
            {
                if (condition()) return true;
                Engine.Step();
            }
            return condition();
        }

        static bool Arrived(ESceneType scene) => SceneLoader.SceneType == scene && SceneLoader.CurrentLoadingState == EInitializationStep.Complete
                                                 && Hero.Instance != null && !GameDataTouchpoint.Instance.IsPreGame;

        /// <summary>Waits until the hub is loaded, the hero spawned and the game started there.</summary>
        protected static void InHub() => Assert.True(RunUntil(() => Arrived(ESceneType.HUB)), "the hub did not start");

        /// <summary>From the hub, loads the game scene as the start portal does, and waits until the run started (the hero unhurt).</summary>
        protected static void InRun()
        {
            InHub();
            SceneLoader.LoadScene(ESceneType.Gamescene);
            Assert.True(RunUntil(() => Arrived(ESceneType.Gamescene)), "the run did not start");
            Assert.Equal(Hero.Instance.HeroHealth.MaxHealth, Hero.Instance.HeroHealth.CurrentHealth);   // nothing waiting in a pool hurt him
        }

        protected static UIWindow Top => UICanvas.GetCanvasWindowStack(ECanvasType.Main)?.TopWindow;
        protected static bool Ready(UIWindow w) => w != null && w.GetComponent<CanvasGroup>().interactable;

        /// <summary>Clicks through the level-ups that come (the run's first one comes with its first EXP): the sin window's
        /// Continue, then the first card, into the first free slot; until the game runs on.</summary>
        protected static void ThroughLevelUps()
        {
            for (int level = 0; level < 10 && RunUntil(() => Ready(Top) && Top is SinWindow or LevelUpWindow, level == 0 ? 3 : 1); level++)
            {
                if (Top is SinWindow) { UIInput.Click("Continue"); Assert.True(RunUntil(() => Ready(Top) && Top is LevelUpWindow, 2)); }
                var choices = Top;
                Assert.True(UIInput.Click("Card 1"));
                if (RunUntil(() => Top is LevelUpWindow w && w != choices && Ready(w), 2))
                {
                    var slots = Top;
                    var slot = Top.GetComponentsInChildren<LockInSkillButton>().FirstOrDefault(b => b.name.StartsWith("Slot") && b.Button.interactable);
                    if (slot == null) continue;   // no placement: the next level's choices
                    UIInput.Click(slot);
                    RunUntil(() => Top != slots, 2);
                }
            }
            Assert.True(RunUntil(() => Top == null && !PaceController.Instance.IsPaused, 3), "the level-ups did not close: " + string.Join(", ", UIInput.Look()));
        }
    }
}
