// Bosses (jobs 30-35): the game's BossSpawner brings Conquest, War, Death and The Meggy in turn from the timetable
// that host/Bosses builds; Cheats (the game's debug entry point) skips the run's time ahead, keeps the hero alive and
// deals the final blow, as a tester at the console would.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class BossTests : Session
    {
        static BossSpawner Spawner => BossSpawner.Instance;
        static bool Shows(string text) => UIInput.Look().Any(l => l.Contains(text));
        /// <summary>
        /// Failure text for asserts: whether a level-up is on, whether the game is paused, and
        /// every visible line.
        /// </summary>
        static string Screen => $"levelling {Hero.Instance.HeroXPController.IsLevelingUp}, paused {PaceController.Instance.IsPaused}: " + string.Join(" | ", UIInput.Look());

        /// <summary>Runs the game, going through any level-up as a player would: continue past the sin, take the first
        /// card, put it on the first free slot of the grid.</summary>
        static bool Play(Func<bool> until, float seconds) => RunUntil(() =>
        {
            var top = Peldedex.UI.UICanvas.GetCanvasWindowStack(Peldedex.UI.ECanvasType.Main)?.TopWindow;
            // Acts only every 15th frame so each click has frames to take effect before the next;
            // other frames just check `until`.
            if (Hero.Instance != null && Hero.Instance.HeroXPController.IsLevelingUp && top != null && Engine.Frame % 15 == 0)
            {
                var buttons = top.GetComponentsInChildren<LockInSkillButton>().Where(b => b.Button.interactable).ToList();
                var slot = buttons.FirstOrDefault(b => b.name.StartsWith("Slot"));
                var card = buttons.FirstOrDefault(b => b.name.StartsWith("Card"));
                // The branches follow a level-up: a free slot while the placement prompt shows, a
                // card before it, and Continue when neither (the sin screen).
                if (Shows("Place your skill") && slot != null) UIInput.Click(slot);
                else if (card != null && !Shows("Place your skill")) UIInput.Click(card);
                else UIInput.Click("Continue");
            }
            return until();
        }, seconds);

        /// <summary>In a run with an invincible hero, skips the clock to one second before boss number `index` and waits for its fight.</summary>
        static Transform FightBoss(int index)
        {
            InRun();
            Cheats.SetInvincible(true);
            // StartTimes are summed up to the wanted boss and the time already spent fighting is
            // added; with starts 60 and 120 and 40 s of fighting, the clock is set to 219, a
            // second before boss 1.
            Cheats.SetTime(Host.BossKit.StartTimes.Take(index + 1).Sum() - 1f + Spawner.TimeSpentBossFighting);
            // 30 s covers the remaining second plus any level-ups played through on the way.
            Assert.True(Play(() => Spawner.IsInFight, 30f), $"boss {index} did not arrive");
            return Spawner.CurrentBoss;
        }

        /// <summary>Plays and collects the states a boss part goes through, the hero standing still and open to harm until
        /// the boss's attacks first take his health down (then invincible again); `hurt` says whether they did.</summary>
        static HashSet<T> StatesOver<T>(float seconds, Func<T> state, out bool hurt)
        {
            var seen = new HashSet<T>();
            var health = Hero.Instance.HeroHealth;
            float before = health.CurrentHealth;
            bool hit = false;
            // No move input is given, so the hero stands still while open to harm.
            Cheats.SetInvincible(false);
            // The predicate never returns true, so the part always plays its full time;
            // invincibility returns at the first loss of health so the hit is recorded without the
            // hero dying.
            Play(() => { seen.Add(state()); if (!hit && health.CurrentHealth < before) { hit = true; Cheats.SetInvincible(true); } return false; }, seconds);
            Cheats.SetInvincible(true);
            hurt = hit;
            return seen;
        }

        [Fact] // job 30: the first boss arrives at its time with its music and named health bar, tougher in a harder run (job 52), bringing its own imps; its death removes the arena, shows the window, buffs the hero, leaves its drops and counts in the run's statistics (job 62)
        public void FirstBossArrivesWithItsMusicAndItsDeathBuffsTheHero()
        {
            InRun();
            Cheats.SetInvincible(true);
            // Difficulty 1 gives the boss 1.25 times its MaxHealth stat, checked below.
            StatisticsHelper.SetInt(StatisticsHelper.CURRENT_DIFFICULTY_KEY, 1);
            Play(() => false, 2f);
            // Two seconds into the run no boss has come.
            Assert.False(Spawner.IsInFight);
            // No boss has been fought yet, so unlike FightBoss no fight time is added to the
            // clock.
            Cheats.SetTime(Host.BossKit.StartTimes[0] - 1f);
            Assert.True(Play(() => Spawner.IsInFight, 30f));
            var boss = Spawner.CurrentBoss;
            Assert.NotNull(boss.GetComponent<Conquest>());
            Assert.Equal("Boss Conquest", FmodBanks.GetParameterLabel(Host.BootScene.MusicParameter));
            Assert.Single(UnityEngine.Object.FindObjectsByType<BossArena>(FindObjectsSortMode.None));
            Assert.Equal(1f, ClaimableHealthBar.Instance.GetComponent<CanvasGroup>().alpha);
            Assert.True(Play(() => UIInput.Look().Contains("Conquest"), 1f), "the boss bar shows no name");
            var bossHealth = boss.GetComponent<Boss>().Health;
            // Precision 1 compares to one decimal place.
            Assert.Equal(1.25f * boss.GetComponent<CharacterStats>().GetStatValue(ECharacterStatType.MaxHealth), bossHealth.MaxHealth, 1);
            // Waits past the first second of the fight as well as for an enemy to be spawned.
            Assert.True(Play(() => EnemySpawner.Instance.SpawnedEnemies.Count > 0 && Spawner.ElapsedBossTime > 1f, 10f), "Conquest brought no imps");

            float maxHealth = Hero.Instance.HeroHealth.MaxHealth;
            // A blow of 1e6 is meant to kill in one hit.
            Cheats.DamageTarget(boss.gameObject, 1e6f, false);
            Assert.True(Play(() => Shows("Boss Defeated!"), 10f), "no boss-defeated window");
            Assert.True(Play(() => Spawner.CurrentBoss == null && !UnityEngine.Object.FindObjectsByType<BossArena>(FindObjectsSortMode.None).Any(), 15f));
            Assert.True(Hero.Instance.HeroHealth.MaxHealth > maxHealth);
            // Index 1 means the spawner has moved on to the next boss.
            Assert.Equal(1, Spawner.CurrentSpawnIndex);
            Assert.Equal(1, StatisticsHelper.GetInt("TotalCarlosesKilled"));
            Assert.True(GameDataTouchpoint.Instance.RunStats.GetFloat("TotalCarlosesKilledTime") > 0f);
            // Only drops within 4 units of where the boss stood count; other pickups on the field
            // are left out.
            var drops = UnityEngine.Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None).Where(d => Vector2.Distance(d.transform.position, boss.position) < 4f)
                .OfType<IAmPickup>().Select(d => d.GetDropType()).ToList(); // where it fell
            Assert.Contains(EDropType.Health, drops);
            Assert.Contains(EDropType.Treasure, drops);
        }

        [Fact]
        // job 31: Conquest's two hands count beats and pick Metal Fingers and the other attacks between moves; they hurt the hero
        public void ConquestHandsPickMetalFingersAndOtherAttacks()
        {
            Assert.NotNull(FightBoss(0).GetComponent<Conquest>());
            // One array per frame of the enabled hands' states; a length of 2 means both hands
            // were out together.
            var seen = StatesOver(25f, () => UnityEngine.Object.FindObjectsByType<Hand>(FindObjectsSortMode.None).Where(h => h.enabled).Select(h => h.ConquestState).ToArray(), out bool hurt);
            Assert.True(hurt, "Conquest's attacks never hurt the hero");
            var states = seen.SelectMany(s => s).ToHashSet();
            Assert.True(seen.Any(s => s.Length == 2), "the two hands did not come");
            Assert.Contains(EConquestState.MetalFingers, states);
            Assert.Contains(states, s => s is EConquestState.TheSnap or EConquestState.TheWalk or EConquestState.SeismicFist);
            Assert.Contains(states, s => s is EConquestState.Idle or EConquestState.MoveNear);
        }

        [Fact]
        // job 32: War, a later boss at its tier, alternates moving to the hero and its attacks, which hurt him; burning dumpsters stand around it
        public void WarMovesThenAttacksAmongItsDumpsters()
        {
            var war = FightBoss(1).GetComponent<War>();
            Assert.NotNull(war);
            Assert.Equal("Boss War", FmodBanks.GetParameterLabel(Host.BootScene.MusicParameter));
            Assert.True(war.Health.MaxHealth > war.GetComponent<CharacterStats>().GetStatValue(ECharacterStatType.MaxHealth), "War, a later boss, came without its tier");
            bool zone = false;   // the damage zone War walks with
            // Private fields are read by name through Serialized; renaming "_lastState" or
            // "_spawnedDumpsters" in the game breaks these tests only at run time.
            var states = StatesOver(15f, () => { zone |= war.GetComponentsInChildren<AuraEnemy>().Any(); return Serialized.Get<EWarState>(war, "_lastState"); }, out bool hurt);
            Assert.True(hurt, "War's attacks never hurt the hero");
            Assert.True(zone, "War walked at the hero without its damage zone");
            Assert.Contains(EWarState.MoveToPlayerClose, states);
            Assert.True(states.Any(s => s is EWarState.DivideAndConquer or EWarState.TheComingStorm or EWarState.SunKiller), Screen);
            var dumpsters = Serialized.Get<List<Dumpster>>(war, "_spawnedDumpsters");
            Assert.Equal(4, dumpsters.Count);
            Assert.Contains(dumpsters, d => d.IsEnabled);
        }

        [Fact]
        // job 33: Death picks close- or long-range attacks on beats; they hurt the hero
        public void DeathPicksItsAttacksOnBeats()
        {
            var death = FightBoss(2).GetComponent<Death>();
            Assert.NotNull(death);
            var states = StatesOver(30f, () => Serialized.Get<EDeathState>(death, "_lastState"), out bool hurt);
            Assert.True(hurt, "Death's attacks never hurt the hero");
            // Invalid is left out, so at least two real states must have been seen.
            Assert.True(states.Count(s => s != EDeathState.Invalid) >= 2, string.Join(",", states));
        }

        [Fact]
        // job 34 and the end of job 30: The Meggy attacks and her imps fight, hurting the hero; beating her, the final boss, completes the game
        public void TheMeggyAndHerImpsFightAndHerDefeatCompletesTheGame()
        {
            var meggy = FightBoss(3).GetComponent<TheMeggy>();
            Assert.NotNull(meggy);
            // The true argument includes inactive imps; the array is taken once, so imps made
            // later are not watched.
            var imps = meggy.GetComponentsInChildren<Imp>(true);
            var impStates = new HashSet<EImpState>();
            var states = StatesOver(15f, () => { foreach (var imp in imps) impStates.Add(imp.ImpState); return Serialized.Get<EMeggyState>(meggy, "_lastState"); }, out bool hurt);
            Assert.True(hurt, "The Meggy's attacks never hurt the hero");
            Assert.True(states.Count(s => s != EMeggyState.Invalid) >= 2, string.Join(",", states));
            Assert.Contains(impStates, s => s is EImpState.ImpTackle or EImpState.ImpishTricks);
            Assert.Contains(EImpState.Returning, impStates);
            // The Meggy's object is inactive during her Flat Press; the final blow waits until it
            // is active again.
            Assert.True(Play(() => meggy.gameObject.activeSelf, 10f), "The Meggy did not come down from her Flat Press");

            bool complete = false;
            // Subscribed before the blow so the event cannot be missed.
            Spawner.OnFinalBossFightDeactivated += _ => complete = true;
            Cheats.DamageTarget(meggy.gameObject, 1e6f, false);
            Assert.True(Play(() => complete, 20f), "the final boss did not complete the game");
            Assert.True(Play(() => Peldedex.UI.UICanvas.GetCanvasWindowStack(Peldedex.UI.ECanvasType.Main).TopWindow is GameOverWindow, 3f), "the game-complete window did not open");
        }

        [Fact] // job 35: the weighted picker tries more often after each miss and never repeats the pattern it just used
        public void MultiEnemyAttackRaisesItsChanceAndExcludesTheLastPattern()
        {
            var meggy = FightBoss(3).GetComponent<TheMeggy>();
            var picker = meggy.GetComponentsInChildren<MultiEnemyAttack>(true).First();
            // Reset and ClearEstimate start a fresh round, so the first-estimate rule below
            // applies.
            picker.Reset();
            picker.ClearEstimate();
            Assert.False(picker.EstimateAttack(0)); // the first estimate of a round always misses
            picker.ClearEstimate();
            var tries = Enumerable.Range(0, 4).Select(_ => { picker.ClearEstimate(); return picker.EstimateAttack(0); }).ToList();
            Assert.Contains(true, tries); // 25% more per miss: by the fifth try it hits for sure

            var hero = Hero.Instance.transform;
            // A Queue enumerates oldest first, so Last() is the pattern just used.
            var used = Serialized.Get<Queue<EnemyAttack>>(picker, "_enemyAttackCooldownQueue");
            EnemyAttack last = null;
            for (int i = 0; i < 8; i++)
            {
                picker.ClearEstimate();
                while (!picker.EstimateAttack(0)) picker.ClearEstimate();
                Assert.True(picker.TryAttack(hero, 0));
                var picked = used.Last();
                // last is null on the first pass, so only later picks are really compared.
                Assert.NotSame(last, picked);
                last = picked;
                // One step between attacks lets each attack start before the next pick.
                Engine.Step();
            }
        }
    }
}
