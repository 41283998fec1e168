// The world of a run: chunks, props and their beat pulses, statuses, waves, enemies, drops, XP, breakables and shrines
// (jobs 7, 8, 26, 28, 29, 36-39, 59).
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class WorldTests : Session
    {
        static T[] Live<T>() where T : Object => Object.FindObjectsByType<T>(FindObjectsSortMode.None);
        /// <summary>Those in use and those waiting in their pools.</summary>
        static T[] Pooled<T>() where T : Object => Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        static Vector2 HeroAt => Hero.Instance.transform.position;
        static void PutHero(Vector2 at) { Hero.Instance.transform.position = at; Engine.Step(); }

        /// <summary>In a run, with the hero invincible (the game's cheat) so that the waves don't end it.</summary>
        static void InSafeRun() { InRun(); Cheats.SetInvincible(true); }

        /// <summary>Runs until the condition holds, clicking through the level-ups that the hero's kills bring meanwhile.</summary>
        static bool RunOn(System.Func<bool> condition, float seconds) =>
            RunUntil(() => { if (Top is SinWindow or LevelUpWindow) ThroughLevelUps(); return condition(); }, seconds);

        static Enemy FirstEnemy()
        {
            Assert.True(RunUntil(() => EnemySpawner.Instance.SpawnedEnemies.Count > 0), "no enemy spawned");
            return EnemySpawner.Instance.SpawnedEnemies[0].GetComponent<Enemy>();
        }

        [Fact] // job 7
        public void ChunksSurroundTheHeroAndFollowHim()
        {
            InSafeRun();
            Assert.Equal(9, Live<ChunkController>().Length);
            Assert.NotEmpty(Live<Breakable>());
            PutHero(new Vector2(60, 0));
            Assert.True(RunUntil(() => Live<ChunkController>().Any(c => (Vector2)c.transform.position == new Vector2(200, 0)), 2f), "no chunk east of the new centre");
            Assert.Equal(9, Live<ChunkController>().Length);
        }

        [Fact] // job 8
        public void LampLightsWhileTheHeroStandsInIt()
        {
            InSafeRun();
            var lamp = Live<ActivateObjectWhileInside>().OrderBy(l => Vector2.Distance(l.transform.position, HeroAt)).First();
            var glow = lamp.transform.Find("Glow").gameObject;
            PutHero(lamp.transform.position);
            Assert.True(RunUntil(() => glow.activeSelf, 2f), "the lamp did not light on the beat");
            PutHero(Vector2.zero);
            Assert.True(RunUntil(() => !glow.activeSelf, 2f), "the lamp stayed lit");
        }

        [Fact] // job 59: between every two beats the tree swells, the lamp brightens and the flowers fade, and each falls back
        public void PropsPulseOnEveryBeat()
        {
            InRun();
            EnemySpawner.Instance.SpawningEnabled = false;   // nothing more to kill, so no later level-up pauses the beats
            EnemySpawner.Instance.DestoyAllEnemies();
            ThroughLevelUps();
            var props = Live<ChunkController>().OrderBy(c => Vector2.Distance(c.transform.position, HeroAt)).First().transform.Find("Environment");
            var tree = props.Find("Tree");
            var light = props.Find("Lamp/Light").GetComponent<UnityEngine.Rendering.Universal.Light2D>();
            var flowers = props.Find("Flowers").GetComponent<SpriteRenderer>();
            // each prop at its pulse's peak, then at rest: one peak per beat, each beat
            var marks = new System.Func<bool>[] { () => tree.localScale.x > 1.15f, () => tree.localScale.x < 1.05f,
                () => light.intensity > 1.8f, () => light.intensity < 1.2f, () => flowers.color.a < 0.5f, () => flowers.color.a > 0.9f };
            var seen = new bool[marks.Length];
            var peaks = new int[3];
            var resting = new bool[3];
            int beats = 0, pulses = 0;
            PaceController.Instance.BeatEvent.AddListener(() => { beats++; if (seen.All(s => s)) pulses++; System.Array.Clear(seen); });
            Assert.True(RunUntil(() =>
            {
                for (int i = 0; i < marks.Length; i++) seen[i] |= marks[i]();
                for (int p = 0; p < 3; p++)
                    if (marks[2 * p + 1]()) resting[p] = true;
                    else if (resting[p] && marks[2 * p]()) { peaks[p]++; resting[p] = false; }
                return beats == 8;
            }, 8f), "the beats stopped");
            Assert.InRange(pulses, 7, 8);
            Assert.All(peaks, n => Assert.InRange(n, 7, 8));
        }

        [Fact] // job 28
        public void WavesSpawnAroundTheHeroAndKeepTheMinimum()
        {
            InSafeRun();
            var first = FirstEnemy();
            Assert.InRange(Vector2.Distance(first.transform.position, HeroAt), 10f, 14f);
            Assert.True(RunOn(() => EnemySpawner.Instance.SpawnedEnemies.Count(e => e.GetComponent<EnemyZigZag>() != null) >= 4, 12f), "the 10 s burst event did not come");
            int before = EnemySpawner.Instance.SpawnedEnemies.Count;
            foreach (var e in EnemySpawner.Instance.SpawnedEnemies.ToArray()) e.GetComponent<Enemy>().Health.Kill(null);
            Assert.True(RunUntil(() => EnemySpawner.Instance.SpawnedEnemies.Count >= 3, 2f), "the minimum enemy count was not kept");

            // an elite that a boss fight clears comes back after it (the boss's arrival and end raised as BossSpawner raises them)
            EnemySpawner.Instance.AddToRespawn(Host.World.Enemies["EliteImp"]);
            Assert.True(RunOn(() => Live<Enemy>().Any(e => e.enabled && e.IsElite), 3f), "no elite came");
            BossSpawner.Instance.OnBossFightActivated(0);
            EnemySpawner.Instance.DestoyAllEnemies();
            RunOn(() => false, 0.5f);
            Assert.DoesNotContain(Live<Enemy>(), e => e.enabled && e.IsElite);
            BossSpawner.Instance.OnBossFightDeactivated(0);
            Assert.True(RunOn(() => Live<Enemy>().Any(e => e.enabled && e.IsElite), 8f), "the elite did not come back after the boss");
        }

        [Fact] // job 29
        public void EnemiesChaseTheHeroAndDieWithAFade()
        {
            InSafeRun();
            var enemy = FirstEnemy();
            float start = Vector2.Distance(enemy.transform.position, HeroAt);
            Engine.Run(1f);
            Assert.True(Vector2.Distance(enemy.transform.position, HeroAt) < start - 0.5f, "the enemy did not close in");
            enemy.Health.Kill(null);
            Assert.True(RunOn(() => !EnemySpawner.Instance.SpawnedEnemies.Contains(enemy.transform), 3f), "the dead enemy was not returned to its pool");

            // a dying Drum Snail turns to face where it moves
            string error = null;
            Application.logMessageReceived += (message, stack, type) => error ??= type == LogType.Exception ? message : null;
            EnemySpawner.Instance.AddToRespawn(Host.World.Enemies["DrumSnail"]);
            Assert.True(RunOn(() => Live<DrumSnailEnemy>().Any(e => e.enabled), 3f), "no Drum Snail came");
            Live<DrumSnailEnemy>().First(e => e.enabled).Health.Kill(null);
            // a Flappy Speaker's shot: its art faces where it flies, upright under the camera, animated at the music's tempo
            EnemySpawner.Instance.AddToRespawn(Host.World.Enemies["FlappySpeaker"]);
            Assert.True(RunOn(() => Live<EnemyRanged>().Any(e => e.enabled), 3f), "no Flappy Speaker came");
            var speaker = Live<EnemyRanged>().First(e => e.enabled);
            speaker.Health.IsImmune = true;   // out of the hero's reach while it aims
            PutHero((Vector2)speaker.transform.position + Vector2.right * 4f);
            ProjectileAnimation Flying() => Live<ProjectileAnimation>().FirstOrDefault(a => a.GetComponentInParent<Projectile>().MoveDirection.x != 0f);
            Assert.True(RunOn(() => Flying() != null, 3f), "the Flappy Speaker did not shoot");
            var art = Flying();
            Engine.Step(); Engine.Step();
            var flight = art.GetComponentInParent<Projectile>().MoveDirection;
            Assert.True(flight.x != 0f && flight.x > 0 == art.SpriteRenderer.flipX, "the shot's art does not face its flight");
            Assert.True(Quaternion.Angle(MainCamera.Instance.CameraRotationQuaternion, art.transform.rotation) < 1f, "the shot's art turned with it");
            Assert.Equal(PaceController.Instance.BPM / 80f, art.GetComponent<Animator>().GetFloat("AnimationSpeed"));
            // a Maggy waiting in its pool can't be set off: its activation range is on only while it is out
            EnemySpawner.Instance.AddToRespawn(Host.World.Enemies["Maggy"]);
            Assert.True(RunOn(() => Live<KamikazeEnemy>().Any(e => e.enabled), 3f), "no Maggy came");
            var maggies = Pooled<KamikazeEnemy>();
            Assert.Contains(maggies, m => !m.enabled);
            Assert.All(maggies, m => Assert.Equal(m.enabled, m.transform.Find("Activation").gameObject.activeSelf));
            RunOn(() => false, 0.5f);
            Assert.Null(error);
        }

        [Fact] // job 26: slow stacks up to its cap, wears off after its beats and gives the speed back
        public void SlowStacksToItsCapAndExpires()
        {
            InSafeRun();
            var enemy = FirstEnemy();
            float speed = enemy.CharacterStats.GetBuffedStat(ECharacterStatType.MovementSpeed).GetAmount();
            enemy.Health.ApplyStatus(EStatusType.Slow, 3);
            enemy.Health.ApplyStatus(EStatusType.Slow, 3);
            Assert.Equal(5, ((StackingStatusEffect)enemy.Health.GetStatus(EStatusType.Slow)).GetStackAmount());
            Assert.True(enemy.CharacterStats.GetBuffedStat(ECharacterStatType.MovementSpeed).GetAmount() < speed);
            Assert.True(RunUntil(() => !enemy.Health.AffectedByStatus(EStatusType.Slow), 5f), "slow never expired");
            Assert.Equal(speed, enemy.CharacterStats.GetBuffedStat(ECharacterStatType.MovementSpeed).GetAmount(), 3);
        }

        [Fact] // job 26: poison hurts on every beat
        public void PoisonDamagesOnBeats()
        {
            InSafeRun();
            var enemy = FirstEnemy();
            enemy.Health.ApplyStatus(EStatusType.Poison, 1);
            Assert.True(RunUntil(() => enemy.Health.CurrentHealth < enemy.Health.MaxHealth, 2f), "poison did not tick");
        }

        [Fact] // jobs 36 and 37: a killed enemy drops EXP that the hero collects into his bar
        public void KilledEnemyDropsExpThatTheHeroCollects()
        {
            InSafeRun();
            var enemy = FirstEnemy();
            float filled = -1;
            Hero.Instance.HeroXPController.OnExpModified += f => filled = f;
            Vector2 at = enemy.transform.position;
            enemy.Health.Kill(null);
            ExpDrop Dropped() => Live<ExpDrop>().FirstOrDefault(d => d.enabled && Vector2.Distance(d.transform.position, at) < 1f);
            Assert.True(RunUntil(() => Dropped() != null, 1f), "no EXP dropped");
            PutHero(Dropped().transform.position);
            Assert.True(RunUntil(() => filled > 0f, 3f), "the EXP was not collected into the bar");
        }

        [Fact] // job 37: enough EXP at once raises several levels in a row
        public void EnoughExpRaisesSeveralLevels()
        {
            InSafeRun();
            var xp = Hero.Instance.HeroXPController;
            int levels = 0;
            xp.OnLevelup += () => levels++;
            xp.UpdateExperience(40);
            Assert.True(RunUntil(() => levels >= 1, 3f), "no level-up");
            Assert.True(xp.TryConsumeMultiLevel(), "the second level was not queued");
        }

        [Fact] // jobs 36, 43, 47: a killed elite drops a chest and a meta resource; the chest grants its rarity's upgrades and currency, the meta pop-up counts the resource
        public void EliteDropsAChestAndAMetaResource()
        {
            InSafeRun();
            EnemySpawner.Instance.AddToRespawn(Host.World.Enemies["EliteImp"]);
            Assert.True(RunOn(() => Live<Enemy>().Any(e => e.enabled && e.IsElite), 3f), "no elite came");
            var elite = Live<Enemy>().First(e => e.enabled && e.IsElite);
            var xp = Hero.Instance.HeroXPController;
            var chest = new ChestData();
            xp.OnTreasureAquired += d => chest = d;
            int currency = xp.GetNewCurrency(ECurrencyType.Currency);
            Vector2 at = elite.transform.position;
            elite.Health.Kill(null);
            Engine.Step();
            PutHero(at);
            Assert.True(RunOn(() => Top is TreasureWindow, 2f), "no chest dropped");
            Assert.True(RunUntil(() => { InputDevices.Press("UI/OpenChest"); Engine.Step(); InputDevices.Release("UI/OpenChest"); return UIInput.Find("Continue") != null; }, 30f), "the chest did not open");
            Assert.True(RunUntil(() => { UIInput.Click("Continue"); return Top == null && !PaceController.Instance.IsPaused; }, 5f), "the run did not resume");
            Assert.NotEqual(EChestRarity.Invalid, chest.Rarity);
            Assert.InRange(chest.FreeUpgrades, 1, 5);
            Assert.InRange(chest.Currency, 50, 500);
            Assert.True(xp.GetNewCurrency(ECurrencyType.Currency) - currency >= chest.Currency, "the chest's currency was not granted");
            var metas = new[] { ECurrencyType.MetaBassExtract, ECurrencyType.MetaRhythmPowder, ECurrencyType.MetaScreamEssence, ECurrencyType.MetaShreddingOil };
            Assert.Equal(1, metas.Sum(xp.GetNewCurrency));
            Assert.Contains(Live<PopUpResource>()[0].GetComponentsInChildren<TMPro.TextMeshProUGUI>(), t => t.name == "Amount" && t.text == "1");
        }

        [Fact] // job 36: luck-weighted drops never come without luck
        public void LuckDropsNeedLuck()
        {
            InSafeRun();
            int failed = 0;
            DropSpawner.Instance.OnDropSpawnChanceFailed += (t, p) => failed++;
            DropSpawner.Instance.SpawnDropWithChance(HeroAt, Host.World.LuckDrop(EDropType.Magnet, 1, 1, 1f));
            Assert.Equal(Hero.Instance.PlayerStats.GetBuffedStat(ECharacterStatType.Luck).GetAmount() > 0 ? 0 : 1, failed);
        }

        [Fact] // job 38
        public void BrokenCrateDropsLootAndIsRemembered()
        {
            InSafeRun();
            var crate = Live<Breakable>().OrderBy(b => Vector2.Distance(b.transform.position, HeroAt)).First();
            var health = crate.GetComponent<Health>();
            EDropType? rolled = null;   // now and then a health pack: the roll spawns it or fails
            DropSpawner.Instance.OnDropSpawnChanceFailed += (type, _) => rolled ??= type;
            health.TakeDamage(new DamageData { PhysicalDamage = 100 });
            Assert.True(rolled == EDropType.HealthPercentage || Live<HealPercentageSetDrop>().Any(d => d.enabled), "no health pack rolled");
            Assert.False(crate.GetComponent<Collider2D>().enabled);
            Assert.Equal(1, StatisticsHelper.GetInt("BreakablesBroken"));
            var at = crate.transform.position;
            Assert.True(ChunkManager.Instance.GetBrokenBreakables(new Vector2Int((int)(at.x * 10), (int)(at.y * 10))));
        }

        static float Stat(ECharacterStatType stat) => Hero.Instance.PlayerStats.GetBuffedStat(stat).GetAmount();
        static void InteractAt(Component construction)
        {
            PutHero(construction.transform.position);
            Engine.Step();
            InputDevices.Press("Player/Interact");
            Engine.Step();
            InputDevices.Release("Player/Interact");
        }

        /// <summary>A construction from its pool, placed at a point as a chunk places it (job 73: its label shows once out of the pool).</summary>
        static T Placed<T>(PoolableObjectReference construction, Vector2 at) where T : Component
        {
            var point = new GameObject("Construction point").transform;
            point.position = at;
            PooledObjects.Instance.AcquireObject(construction, new ConstructionContext(null, false, point));
            Assert.Equal(1f, point.GetComponentInChildren<CanvasGroup>().alpha);
            return point.GetComponentInChildren<T>();
        }

        /// <summary>Takes a shrine's offer: its window pauses the run, the choice closes it and the run resumes.</summary>
        static void Choose(Component shrine, string choice)
        {
            InteractAt(shrine);
            Assert.True(RunUntil(() => Ready(Object.FindAnyObjectByType<ShrineWindow>()) && PaceController.Instance.IsPaused, 2f), "no shrine window");
            Assert.True(UIInput.Click(choice));
            Assert.True(RunUntil(() => Object.FindAnyObjectByType<ShrineWindow>() == null && !PaceController.Instance.IsPaused, 2f), "the run did not resume");
        }

        [Fact] // job 39: each shrine of the chunks offers its buffs in the window and the choice buffs the hero, then the run resumes
               // (a plain one; one for 10 health; one with a small buff beside the big one; one that slows first, then buffs for a while); an altar buffs at once
        public void ShrineAndAltarBuffOnInteract()
        {
            InSafeRun();
            EnemySpawner.Instance.SpawningEnabled = false;   // no level-up comes in between
            EnemySpawner.Instance.DestoyAllEnemies();
            ThroughLevelUps();
            var kinds = new[] { Host.World.Shrine, Host.World.PaymentShrine, Host.World.ChanceShrine, Host.World.DelayedShrine };
            Assert.Equal(kinds, Enumerable.Range(0, ChunkManager.Instance.ShrineCount).Select(ChunkManager.Instance.GetShrine));
            Assert.All(Pooled<InteractableConstruction>().Where(c => c.transform.parent == null), c => Assert.Equal(0f, c.GetComponent<CanvasGroup>().alpha));
            var at = HeroAt + new Vector2(0, -15);
            float Offered() => Stat(ECharacterStatType.Damage) + Stat(ECharacterStatType.MovementSpeed) + Stat(ECharacterStatType.Luck);
            float before = Offered();
            Choose(Placed<BuffSelectionOnInteract>(kinds[0], at), "Choice 1");
            Assert.Equal(before + 10f, Offered(), 3);

            float health = Hero.Instance.HeroHealth.CurrentHealth;
            Choose(Placed<PaymentBuffSelectionOnInteract>(kinds[1], at + new Vector2(12, 0)), "Choice 1");
            Assert.Equal(health - 10f, Hero.Instance.HeroHealth.CurrentHealth, 3);

            float damage = Stat(ECharacterStatType.Damage);
            Choose(Placed<ChanceBuffSelectionOnInteract>(kinds[2], at + new Vector2(24, 0)), "Choice 2");
            Assert.Equal(damage + 30f, Stat(ECharacterStatType.Damage), 3);

            float Gains() => Stat(ECharacterStatType.Damage) + Stat(ECharacterStatType.Luck) + Stat(ECharacterStatType.MaxHealth);
            float speed = Stat(ECharacterStatType.MovementSpeed), gains = Gains();
            Choose(Placed<DelayedBuffSelectionOnInteract>(kinds[3], at + new Vector2(36, 0)), "Choice 1");
            Assert.Equal(speed - 2f, Stat(ECharacterStatType.MovementSpeed), 3);
            Assert.True(RunUntil(() => Stat(ECharacterStatType.MovementSpeed) > speed - 1f, 4f), "the slow did not turn into the buff");
            Assert.Equal(gains + 20f, Gains(), 3);
            Assert.True(RunUntil(() => Mathf.Abs(Gains() - gains) < 0.01f, 10f), "the timed buff did not end");

            var altar = Live<InstantBuffOnInteract>().FirstOrDefault(a => a.transform.parent != null);
            Assert.True(altar != null, "no altar in the chunks around the hero");
            speed = Stat(ECharacterStatType.MovementSpeed);
            InteractAt(altar);
            Assert.True(RunUntil(() => Stat(ECharacterStatType.MovementSpeed) > speed, 1f), "no buff");
            Assert.True(altar.GetComponent<InteractableConstruction>().HasInteracted);
        }
    }
}
