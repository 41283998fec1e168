using System.IO;
using Host;
using Peldedex;
using StandIn;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The start and the run's plumbing: boot, scenes, game data, music, pooling, coroutines.
    public class CoreTests : Session
    {
        static bool HubLoaded() => SceneLoader.SceneType == ESceneType.HUB && SceneLoader.CurrentLoadingState == EInitializationStep.Complete;

        // Job 2: the scene's touchpoint loads the GameData through Addressables, and the loader prepares then starts the game.
        [Fact]
        public void BootLoadsTheHubAndStartsItsGame()
        {
            bool prepared = false, started = false;
            Assert.True(RunUntil(() =>
            {
                // The handlers are attached once the touchpoint exists; both flags are cleared so
                // only events after attaching count.
                if (GameDataTouchpoint.Instance != null && !prepared)
                {
                    GameDataTouchpoint.Instance.OnPreStartGame += () => prepared = true;
                    // started is true only if the pre-start event came first, which checks the
                    // order of the two.
                    GameDataTouchpoint.Instance.OnStartGame += () => started = prepared;
                    prepared = started = false;
                }
                return HubLoaded();
            }));
            Assert.NotNull(GameDataTouchpoint.Instance.GameData);
            Assert.True(started);
            Assert.False(GameDataTouchpoint.Instance.IsPreGame);
        }

        // Job 58: the music plays at the registered tempo and its beats are published; the state follows the scene.
        [Fact]
        public void MusicPublishesBeatsAtTheTempoOfTheSection()
        {
            Assert.True(RunUntil(HubLoaded));
            int beats = 0;
            FMODMusicPlayer.Instance.OnBeatEvent += () => beats++;
            Engine.Run(6f);
            Assert.Equal((int)Host.BootScene.HubBpm, FMODMusicPlayer.Instance.BPM);
            // Nine to eleven beats in 6 s fits a tempo near 100 per minute (10 beats) with a beat
            // of slack either way; another HubBpm needs another range.
            Assert.InRange(beats, 9, 11);

            FMODMusicPlayer.Instance.SwitchMusic(MusicState.Combat1);
            Engine.Run(1f);
            Assert.Equal((int)Host.BootScene.CombatBpm, FMODMusicPlayer.Instance.BPM);
        }

        // Job 60 through the start: the loader reads the save at boot, and quitting writes it.
        [Fact]
        public void SaveIsLoadedAtBootAndWrittenOnQuit()
        {
            Assert.True(RunUntil(HubLoaded));
            SaveData.SetInt("RunCount", 5);
            Application.Quit();

            // Changed in memory after quitting, so only a boot that rereads the written save
            // brings 5 back.
            SaveData.SetInt("RunCount", 0);
            Host.Game.Boot();
            Assert.Equal(5, SaveData.GetInt("RunCount"));
        }
    
        // Job 73: a pre-warmed pool hands out an initialized object, takes it back when it soft-destroys, and reuses it.
        [Fact]
        public void PoolHandsOutAndReusesItsObjects()
        {
            Assert.True(RunUntil(HubLoaded));
            var prefab = Host.Make.Prefab("Orb", go =>
            {
                var visual = go.Child("Visual");
                go.Add<DisableWhenWaitingInPool>(("_objectsToToggle", new System.Collections.Generic.List<GameObject> { visual }));
                // This short life is what sends the orb back to its pool during the 2 s run below.
                go.Add<SoftDestroyAfterTime>(("_totalLifeTime", new BeatSecondVariable(0.5f, false)));
            }, typeof(ManuallyInitialized));
            var orb = Host.Make.Poolable("Test/Orb", prefab, 1);
            PooledObjects.Instance.AddToStartingPool(orb);
            Assert.True(RunUntil(() => !PooledObjects.Instance.IsUpdatingPool));

            ManuallyInitialized first = null, second = null, third = null;
            PooledObjects.Instance.AcquireObject(orb, new InitializationContext(null), o => first = o);
            Assert.NotNull(first);
            // Child 0 is Visual, which DisableWhenWaitingInPool shows while the object is out.
            Assert.True(first.transform.GetChild(0).gameObject.activeSelf);

            Engine.Run(2f);   // back in its pool after its time, where it waits (not released again)
            Assert.False(first.transform.GetChild(0).gameObject.activeSelf);
            PooledObjects.Instance.AcquireObject(orb, new InitializationContext(null), o => second = o);
            // The pool of one hands back the same instance it took back.
            Assert.Same(first, second);
            PooledObjects.Instance.AcquireObject(orb, new InitializationContext(null), o => third = o);
            // With its single object out, the pool has to make another, which may take frames.
            Assert.True(RunUntil(() => third != null, 1f));
            Assert.NotSame(first, third);
        }

        // Job 77: plain objects run coroutines through the shared behaviour, and can stop them.
        [Fact]
        public void CoroutinesRunForPlainObjects()
        {
            int ticks = 0;
            System.Collections.IEnumerator Count() { while (true) { ticks++; yield return null; } }
            var routine = CoroutinesForNonBehaviours.StartThisCoroutine(Count());
            Engine.Run(0.1f);
            CoroutinesForNonBehaviours.StopThisCoroutine(routine);
            int stopped = ticks;
            Engine.Run(0.1f);
            // More than one tick shows it ran over several frames, not once.
            Assert.True(stopped > 1);
            Assert.Equal(stopped, ticks);
        }
    
        // Job 70: objects gated by build type or scene are off where they don't belong: the debug log overlay in this
        // retail build, the in-run HUD in the hub.
        [Fact]
        public void GatedObjectsAreOffWhereTheyDontBelong()
        {
            Assert.True(RunUntil(HubLoaded));
            Assert.False(Object.FindAnyObjectByType<Peldedex.Logs.OnScreenLogGUI>(FindObjectsInactive.Include).gameObject.activeSelf);
            Assert.False(Host.Scenes.Current.Hud.activeSelf);
        }
    
        // Job 4: in a run the beat clock ticks at the music's tempo, stops while the game is paused (as a level-up pauses
        // it) and resumes on a beat.
        [Fact]
        public void BeatClockTicksStopsWhilePausedAndResumes()
        {
            InRun();
            var pace = PaceController.Instance;
            int beats = 0;
            pace.BeatEvent.AddListener(() => beats++);
            // Half a second between beats is 120 per minute.
            Assert.Equal(0.5f, pace.TimeBetweenBeats);
            // Entering the run counts it once.
            Assert.Equal(1, StatisticsHelper.GetInt("RunCount"));
            Assert.True(RunUntil(() => beats >= 2, 3f));
            pace.PauseGame();

            int paused = beats;
            Engine.Run(1f);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(paused, beats);

            pace.ResumeGame();
            Assert.True(RunUntil(() => beats > paused, 1.5f));
            Assert.Equal(1f, Time.timeScale);
        }

        // Job 68: the debug commands act on the run: buffs reach the hero's stats, and every enemy is killed.
        [Fact]
        public void CheatsBuffTheHeroAndClearTheEnemies()
        {
            InRun();
            Cheats.SetInvincible(true);
            var stats = Hero.Instance.PlayerStats;
            float speed = stats.GetBuffedStat(ECharacterStatType.MovementSpeed).GetAmount();
            Cheats.AddPlayerSpeed(2f);
            Cheats.ModifyPlayerSpeed(1.5f);
            // The addition applies before the multiplier: a speed of 4 becomes (4 + 2) * 1.5 = 9.
            Assert.Equal((speed + 2f) * 1.5f, stats.GetBuffedStat(ECharacterStatType.MovementSpeed).GetAmount(), 3);

            Assert.True(RunUntil(() => EnemySpawner.Instance.SpawnedEnemies.Count > 0, 10f));
            Cheats.KillAllEnemies();
            Assert.True(RunUntil(() => EnemySpawner.Instance.SpawnedEnemies.Count == 0, 1f));
        }

        // Job 74: the camera follows the hero as he walks, and its view shakes for the time the console asks.
        [Fact]
        public void CameraFollowsTheHeroAndShakes()
        {
            InHub();
            Engine.Run(0.5f);
            InputDevices.SetValue(Host.BootScene.MoveAction, Vector2.right);
            Engine.Run(1f);
            var hero = Hero.Instance.transform.position;
            // A second of walking right takes the hero past x = 2; the camera must stay within 1.5
            // of him.
            Assert.True(hero.x > 2f);
            Assert.True(Mathf.Abs(MainCamera.Instance.transform.position.x - hero.x) < 1.5f);

            var view = MainCamera.Instance.GetComponent<CameraShake>().camTransform;
            Cheats.ShakeScreen(1);
            // Cast to Vector2 so only the x and y of the shake are measured.
            Assert.True(RunUntil(() => ((Vector2)view.localPosition).magnitude > 0.1f, 0.5f), "the view did not shake");
            Assert.True(RunUntil(() => (Vector2)view.localPosition == Vector2.zero, 1.5f), "the shake did not stop");
        }
    }
}
