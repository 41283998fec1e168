// The run's windows and HUD as the host builds them, driven through inputs, clicks and the game's console commands.
using System.Linq;
using System.Text.RegularExpressions;
using Peldedex.UI;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class UITests : Session
    {
        static bool Shows(string text) => UIInput.Look().Any(l => l.Contains(text));
        static bool Paused => PaceController.Instance.IsPaused;

        /// <summary>In a run with the hero kept alive by the console's invincibility, so that windows are not cut short by a death.</summary>
        static void InSafeRun()
        {
            InRun();
            Cheats.SetInvincible(true);
            Assert.True(RunUntil(() => InputDistributor.Instance.GetInputs() != EInputType.None), "inputs never enabled");
        }

        /// <summary>
        /// Down for one step and up for one step, so each call is a separate press; the chest
        /// mashing relies on this.
        /// </summary>
        static void Press(string action) { InputDevices.Press(action); Engine.Step(); InputDevices.Release(action); Engine.Step(); }

        /// <summary>Levels up and goes through the sin window when it comes; returns the choice window, open and usable.</summary>
        static LevelUpWindow OpenChoices()
        {
            Cheats.LevelUp();
            // A level-up may open the sin window first; either counts as the level-up window.
            Assert.True(RunUntil(() => Ready(Top) && Top is SinWindow or LevelUpWindow), "no level-up window opened");
            if (Top is SinWindow)
            {
                Assert.True(UIInput.Click("Continue"));
                Assert.True(RunUntil(() => Ready(Top) && Top is LevelUpWindow), "the choice window did not follow the sin");
            }
            return (LevelUpWindow)Top;
        }

        /// <summary>Picks the card of a new weapon; returns the slot confirmation, open and usable.</summary>
        static UIWindow OpenPlacement()
        {
            var choices = OpenChoices();
            // Three cards. First throws when none offers a new weapon, which fails the test.
            int card = Enumerable.Range(0, 3).First(i => choices.GetLevelChoice(i) is NewWeaponChoice);
            // Card labels are 1-based, so index 0 is "Card 1".
            Assert.True(UIInput.Click($"Card {card + 1}"));
            // The slot confirmation is a second LevelUpWindow, so it must be a window other than
            // the choice window.
            Assert.True(RunUntil(() => Top is LevelUpWindow w && w != choices && Ready(w)), "no slot confirmation");
            Assert.True(Shows("Place your skill on the grid"));
            return Top;
        }

        /// <summary>Picks the card of a new weapon and confirms it on the first free slot; returns the weapon's grid index.</summary>
        static int PlaceNewWeapon()
        {
            var free = OpenPlacement().GetComponentsInChildren<LockInSkillButton>().First(b => b.name.StartsWith("Slot") && b.Button.interactable);
            Assert.True(UIInput.Click(free));
            Assert.True(RunUntil(() => Top == null && !Paused), "the game did not resume");
            // The clicked slot's private _index is the weapon's index in ActiveWeapons.
            return Serialized.Get<int>(free, "_index");
        }

        [Fact] // jobs 40, 41, 42: level-up → sin → choice → slot → the weapon is on the grid and the HUD, the game resumes
        public void LevelUpPutsTheChosenWeaponOnTheGridAndResumes()
        {
            InSafeRun();
            var skills = Hero.Instance.PlayerSkills;
            int slot = PlaceNewWeapon();
            var weapon = skills.ActiveWeapons[slot];
            Assert.NotNull(weapon);
            // Inactive sub-slots are included so that the HUD's order lines up with the grid
            // index.
            var hud = Object.FindAnyObjectByType<WeaponsUIController>().GetComponentsInChildren<WeaponUISubSlotController>(true)[slot];
            Assert.Same(weapon, hud.LinkedWeapon);
        }

        [Fact] // job 42: a reroll is paid from LevelUpRerolls and is refused once they are spent
        public void RerollIsPaidByTheRerollStat()
        {
            InSafeRun();
            var stats = Hero.Instance.PlayerStats;
            float rerolls = stats.GetBuffedStat(ECharacterStatType.LevelUpRerolls).GetAmount();
            Assert.True(rerolls >= 1);
            OpenChoices();
            // rerolls is a float, so a fractional amount rounds the number of clicks up: 1.5 gives
            // two clicks (i = 0, 1).
            for (int i = 0; i < rerolls; i++)
            {
                Assert.True(UIInput.Click("Reroll"), $"reroll {i + 1} refused");
                Engine.Step();
            }
            Assert.Equal(0f, stats.GetBuffedStat(ECharacterStatType.LevelUpRerolls).GetAmount());
            Assert.False(UIInput.Click("Reroll"));
        }

        [Fact] // jobs 43, 5, 76: a chest opens the treasure window over the paused game; the chest falls in and shakes as it is
               // mashed open (the window's tweens); Continue resumes
        public void TreasureChestIsMashedOpen()
        {
            InSafeRun();
            // GetUninitializedObject skips the constructor, so every field but DropType keeps its
            // default.
            var chest = (DropData)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(DropData)); // as the inspector holds a drop
            chest.DropType = EDropType.Treasure;
            DropSpawner.Instance.SpawnWithoutChance(Hero.Instance.transform.position, chest);
            Assert.True(RunUntil(() => Top is TreasureWindow), "no treasure window");
            Assert.True(Paused);
            var image = Top.transform.Find("Chest");
            // A y inside (1, 150) counts as fallen in; there are 2 s for it.
            Assert.True(RunUntil(() => image.localPosition.y is > 1f and < 150f, 2f), "the chest did not fall in");
            float shake = 0f;
            // Presses once per check and keeps the largest tilt. DeltaAngle turns the 0–360 Euler
            // z into a signed angle, so 350° counts as a 10° tilt.
            Assert.True(RunUntil(() => { Press("UI/OpenChest"); shake = Mathf.Max(shake, Mathf.Abs(Mathf.DeltaAngle(0f, image.localRotation.eulerAngles.z))); return UIInput.Find("Continue") != null; }, 30f), "mashing did not open the chest");
            Assert.True(shake > 1f, "mashing did not shake the chest");
            Assert.True(Shows("Continue"));
            // Continue is clicked on every check until the window is gone and the game unpaused.
            Assert.True(RunUntil(() => { UIInput.Click("Continue"); return Top == null && !Paused; }), "the game did not resume after the treasure");
        }

        [Fact] // jobs 44, 5: Pause opens the pause window; Resume resumes and goes back
        public void PauseAndResume()
        {
            InSafeRun();
            Press("Global/Pause");
            Assert.True(RunUntil(() => Ready(Top)), "no pause window");
            Assert.True(Paused);
            Assert.True(Shows("Paused"));
            Assert.True(UIInput.Click("Resume"));
            Assert.True(RunUntil(() => !Paused), "the game did not resume");
            // The window may close after the game resumes; up to 3 s are allowed.
            Assert.True(RunUntil(() => Top == null, 3f), "the pause window stayed open");
        }

        [Fact] // jobs 45, 62, 5: Tab pauses and shows the run overview with the skills' run stats (the damage a weapon dealt); so does the run's end
        public void TabShowsTheRunOverview()
        {
            InSafeRun();
            Hero.Instance.PlayerSkills.AddWeapon(Host.Skills.Weapons["Thrash"], true, 0, ERarity.Common); // as the level-up places it
            Assert.True(RunUntil(() => EnemySpawner.Instance.SpawnedEnemies.Count > 0), "no enemy came");
            var enemy = EnemySpawner.Instance.SpawnedEnemies[0];
            enemy.position = Hero.Instance.transform.position + Vector3.right; // into Thrash's reach, too sturdy for the main weapon to kill first
            enemy.GetComponent<CharacterStats>().UpdateStaticStatBuff(ECharacterStatType.MaxHealth, new BaseStatUpgrade(EValueScalingMethod.Additive, 1e6f));
            // Run stats store damage per weapon under "WeaponDamage" plus the weapon type as an
            // int.
            Assert.True(RunUntil(() => GameDataTouchpoint.Instance.RunStats.TryGetFloat("WeaponDamage" + (int)EPlayerWeaponType.Thrash, out _)), "no damage recorded for Thrash");
            Press("Global/Tab");
            // Each row reads name | number | number | mm:ss. The .* also requires the Pulse row to
            // come before the Thrash row in the visible text.
            Assert.True(RunUntil(() => Ready(Top) && Regex.IsMatch(string.Join(" | ", UIInput.Look()), @"Pulse \| \d+ \| \d+ \| \d\d:\d\d .*Thrash \| \d+ \| \d+ \| \d\d:\d\d")),
                "no overview: " + string.Join(" | ", UIInput.Look())); // their DPS, damage and time held
            Assert.True(Paused);
            Assert.True(Shows("Run Overview"));

            Assert.True(UIInput.Click("Resume")); // and the run-end window, after the run
            Cheats.DamagePlayer(100000f);
            Assert.True(RunUntil(() => Shows("[Run Stats]"), 15f), "the game-over buttons never came");
            Assert.True(UIInput.Click("Run Stats"));
            Assert.True(RunUntil(() => Top is RunEndStatsWindow && Regex.IsMatch(string.Join(" | ", UIInput.Look()), @"Thrash \| \d+ \| \d+ \| \d\d:\d\d")),
                "the run-end stats show no damage for Thrash: " + string.Join(" | ", UIInput.Look()));
        }

        [Fact] // rule of job 5: no pause window over the level-up windows
        public void PauseIsRefusedDuringALevelUp()
        {
            InSafeRun();
            var choices = OpenChoices();
            Press("Global/Pause");
            // A full second in which a pause window would have opened if the press had been taken.
            Engine.Run(1f);
            Assert.Same(choices, Top);
            Assert.False(Shows("Paused"));
        }

        [Fact] // jobs 46, 76: death → game over (popping in) → run-end stats → back to the hub
        public void DeathShowsGameOverThenRunStats()
        {
            InRun();
            Cheats.DamagePlayer(100000f);
            Assert.True(RunUntil(() => Top is GameOverWindow), "no game-over window");
            // The pop-in must push the scale past 1.01 within 3 s.
            Assert.True(RunUntil(() => Top.transform.localScale.x > 1.01f, 3f), "the window did not pop in"); // job 76
            Assert.True(RunUntil(() => Shows("[Run Stats]"), 15f), "the game-over buttons never came");
            Assert.True(Shows("Game Over"));
            Assert.Equal("Game Over Art 0", Top.transform.Find("Character Art").GetComponent<Image>().sprite.name);   // job 53: the selected character's art
            Assert.True(UIInput.Click("Run Stats"));
            Assert.True(RunUntil(() => Top is RunEndStatsWindow && Ready(Top)), "no run-end stats");
            Assert.True(Shows("Enemies killed"));
            Assert.True(UIInput.Click("Back to Hub"));
            // The scene type alone is set before loading ends, so the Complete state is awaited
            // too.
            Assert.True(RunUntil(() => SceneLoader.SceneType == ESceneType.HUB && SceneLoader.CurrentLoadingState == EInitializationStep.Complete), "not back in the hub");
        }

        [Fact] // job 14: the health bar and its text follow the hero's health, the hurt vignette flashes; a temporary buff shows its icon while it lasts
        public void VitalsFollowTheHero()
        {
            InSafeRun();
            var health = Hero.Instance.HeroHealth;
            Cheats.DamagePlayer(5f);
            Engine.Step();
            var bar = Object.FindAnyObjectByType<PlayerHealthBar>().GetComponent<Slider>();
            // To three decimals: 95 of 100 health gives 0.95.
            Assert.Equal(health.CurrentHealth / health.MaxHealth, bar.value, 3);
            // The text shows rounded whole numbers, e.g. "95 / 100".
            Assert.True(Shows($"{Mathf.RoundToInt(health.CurrentHealth)} / {Mathf.RoundToInt(health.MaxHealth)}"));

            var icon = Object.FindAnyObjectByType<HUD>().transform.Find("Temporary Buffs/MovementSpeed Buff/Icon");
            Assert.False(icon.gameObject.activeInHierarchy);
            Hero.Instance.PlayerStats.AddTemporaryStatBuff(ECharacterStatType.MovementSpeed); // as an altar's buff begins
            // Checked with no step between, so the icon turns on at the call itself.
            Assert.True(icon.gameObject.activeInHierarchy);
            Hero.Instance.PlayerStats.RemoveTemporaryStatBuff(ECharacterStatType.MovementSpeed);
            Assert.False(icon.gameObject.activeInHierarchy);
        }

        [Fact] // job 47: the reroll counter follows the LevelUpRerolls stat
        public void RerollCounterFollowsTheStat()
        {
            InSafeRun();
            Cheats.AddPlayerRerolls(2);
            float rerolls = Hero.Instance.PlayerStats.GetBuffedStat(ECharacterStatType.LevelUpRerolls).GetAmount();
            Engine.Run(2f);
            // Include finds the resources panel even while it is inactive.
            var counter = Object.FindAnyObjectByType<AlwaysActiveResources>(FindObjectsInactive.Include).transform.Find("Rerolls/Amount").GetComponent<TMPro.TMP_Text>();
            // Only the whole part shows: 3.0 rerolls read "3".
            Assert.Equal(((int)rerolls).ToString(), counter.text);
        }

        [Fact] // job 13: a number spawned by the text displayer shows, then fades back into its pool; hits and heals spawn theirs
               // (poison green), and no hit shows one with the setting off
        public void FloatingNumberShowsThenFades()
        {
            InSafeRun();
            TextDisplayer.Instance.SpawnText(Vector3.zero, Quaternion.identity, "123", Color.white);
            Engine.Run(0.3f);
            Assert.True(Shows("123"));
            Engine.Run(2f);
            Assert.False(Shows("123"));

            EnemySpawner.Instance.SpawningEnabled = false;   // nothing more to kill, so no level-up pauses the numbers' fade
            EnemySpawner.Instance.DestoyAllEnemies();
            ThroughLevelUps();
            Cheats.DamagePlayer(37);
            Cheats.HealPlayer(23);
            Assert.True(RunUntil(() => Shows("37") && Shows("23"), 0.5f), "no hit or heal number: " + string.Join(", ", UIInput.Look()));
            Hero.Instance.HeroHealth.ApplyStatus(EStatusType.Poison, 1);
            // Poison numbers are pure green (r 0, g 1, b 0). Only active pooled fading texts
            // count.
            Assert.True(RunUntil(() => Object.FindObjectsByType<TMPro.TextMeshProUGUI>(FindObjectsSortMode.None)
                .Any(t => t.GetComponent<FadeInAndOutUITextPooled>() != null && t.gameObject.activeInHierarchy && t.color.r == 0 && t.color.g == 1 && t.color.b == 0), 2f), "no green poison number");
            Host.BootScene.ShowDamageNumbers.CurrentValue = false;
            Cheats.DamagePlayer(41);
            // After the setting is switched off, no "41" may appear for half a second.
            Assert.False(RunUntil(() => Shows("41"), 0.5f));
        }

        [Fact] // jobs 22, 42: the HUD grid shows the weapon placed at level-up in its slot; on the next placement grid it is
               // dragged to a free slot and then onto the discard slot; an owned passive throws nothing there
        public void GridShowsThePlacedWeapon()
        {
            InSafeRun();
            var errors = new System.Collections.Generic.List<string>();
            // Errors are collected as well as exceptions, since the drags with an owned passive
            // must log neither.
            Application.logMessageReceived += (message, _, type) => { if (type is LogType.Exception or LogType.Error) errors.Add(message); };
            var skills = Hero.Instance.PlayerSkills;
            skills.AddPassive(Host.Skills.Passives.Values.First());
            int slot = PlaceNewWeapon();
            var slots = Object.FindAnyObjectByType<WeaponsUIController>().GetComponentsInChildren<WeaponUISubSlotController>(true);
            // The private _linkedWeapon may catch up after the placement, so up to 2 s are
            // allowed.
            Assert.True(RunUntil(() => Serialized.Get<PlayerActive>(slots[slot], "_linkedWeapon") == skills.ActiveWeapons[slot], 2f));
            Assert.True(RunUntil(() => slots[slot].GetComponent<Animator>().GetBool("BeatTrigger"), 3f), "its slot never pulsed on its beat");

            var weapon = skills.ActiveWeapons[slot];
            var grid = OpenPlacement().GetComponentsInChildren<WeaponUISubSlotController>(true);
            // Indices 0–11 are the grid; index 12 is the discard slot dragged onto below.
            int free = Enumerable.Range(0, 12).First(i => skills.ActiveWeapons[i] == null);
            Assert.True(UIInput.Drag(grid[slot].DraggableWeapon.gameObject, grid[free].gameObject));
            Assert.Same(weapon, skills.ActiveWeapons[free]);
            Assert.Null(skills.ActiveWeapons[slot]);
            Assert.True(UIInput.Drag(grid[free].DraggableWeapon.gameObject, grid[12].gameObject), "no discard slot to drop on");
            Assert.Same(weapon, skills.ActiveWeapons[12]);
            Assert.Null(skills.ActiveWeapons[free]);
            Assert.Empty(errors);
        }

        [Fact] // job 10: the start-of-run dash hint, a sprite in the world, shows the dash glyph of the device in use
        public void DashHintShowsTheGlyphOfTheDevice()
        {
            InRun();
            var hint = GameObject.Find("Dash Hint").GetComponent<SpriteRenderer>();
            Assert.True(RunUntil(() => hint.sprite.name == "Keyboard space", 1f));
            InputDevices.Use(DeviceKind.PlayStation);
            Assert.True(RunUntil(() => hint.sprite.name == "PlayStation buttonSouth", 1f));
        }

        [Fact] // job 71: a window opened over another hides it; going back shows it again
        public void WindowStackHidesAndUnhides()
        {
            InSafeRun();
            Press("Global/Pause");
            Assert.True(RunUntil(() => Ready(Top)));
            var pause = Top;
            // Opens the Tab window by its address straight over the pause window.
            UIWindow.Open(new UnityEngine.AddressableAssets.AssetReferenceGameObject("UI/Tab"));
            Assert.True(RunUntil(() => Top != pause && Ready(Top)));
            Assert.True(pause.IsHidden);
            UIWindow.Back();
            Assert.True(RunUntil(() => Top == pause && !pause.IsHidden));
            Assert.True(Shows("Paused"));
        }
    }
}
