// A session of the game as the host starts it, in a data folder of its own; the engine is global, so tests run one at a time.
using System;
using System.IO;
using StandIn;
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

        /// <summary>From the hub, loads the game scene as the start portal does, and waits until the run started.</summary>
        protected static void InRun()
        {
            InHub();
            SceneLoader.LoadScene(ESceneType.Gamescene);
            Assert.True(RunUntil(() => Arrived(ESceneType.Gamescene)), "the run did not start");
        }
    }
}
