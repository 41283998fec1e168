// The skills of a run (jobs 17-21, 23-25, 27): weapons, abilities, grid buffs, rarity and passives, added as the
// level-up applies a picked card (PlayerSkills.AddWeapon/AddPassive, upgrades through HeroXPController.SelectChoice)
// and fired by the beat clock.
using System.Collections.Generic;
using System.Linq;
using Host;
using Peldedex.UI;
using StandIn;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SkillsTests : Session
    {
        static PlayerSkills Skills_ => Hero.Instance.PlayerSkills;

        /// <summary>In a quiet run: the hero kept alive by the console's invincibility (true damage still hurts), auto-aim off,
        /// the waves held and cleared as during a boss fight; the run's first level-up (the console's) is clicked through (first
        /// card, first free slot) and what it placed is discarded from the grid, so the grid starts empty and nothing pauses the beats.</summary>
        static void Run()
        {
            InRun();
            Cheats.SetInvincible(true);
            Assert.True(RunUntil(() => InputDistributor.Instance.GetInputs() != EInputType.None), "inputs never enabled");
            BootScene.AutoAim.CurrentValue = false;
            EnemySpawner.Instance.SpawningEnabled = false;
            EnemySpawner.Instance.DestoyAllEnemies();
            Cheats.LevelUp();
            ThroughLevelUps();
            for (int i = 0; i < PlayerSkills.MAX_ACTIVE_WEAPON_AMOUNT; i++)
                if (Skills_.ActiveWeapons[i] != null) Skills_.RemoveWeapon(i); // the HUD's discard
        }

        /// <summary>What the level-up applies once the player picked a card (new skills through PlayerSkills, upgrades through HeroXPController.SelectChoice).</summary>
        static PlayerActive AddWeapon(string name, int slot, ERarity rarity = ERarity.Common)
        {
            Skills_.AddWeapon(Skills.Weapons[name], true, slot, rarity);
            Assert.True(RunUntil(() => Skills_.ActiveWeapons[slot] != null, 2), name + " was not added");
            return Skills_.ActiveWeapons[slot];
        }

        static T AddPassive<T>(string name) where T : PlayerPassive
        {
            int count = Skills_.Passives.Count;
            Skills_.AddPassive(Skills.Passives[name]);
            Assert.True(RunUntil(() => Skills_.Passives.Count > count, 2), name + " was not added");
            return Assert.IsType<T>(Skills_.Passives.Last());
        }

        /// <summary>Sturdy targets on the enemies' layer, next to the hero; records the hits they take (origin name, amount, crit).</summary>
        static List<(string origin, float amount, bool crit)> TargetNextToHero(params Vector2[] offsets)
        {
            var hits = new List<(string, float, bool)>();
            using (Engine.BuildingScene())
            foreach (var offset in offsets)
            {
                var go = new GameObject("Target") { layer = Skills.EnemyLayer };
                go.transform.position = Hero.Instance.transform.position + (Vector3)offset;
                go.Add<Rigidbody2D>(("bodyType", RigidbodyType2D.Kinematic));
                go.Add<CircleCollider2D>(("m_Radius", 0.5f));
                var stats = go.Add<CharacterStats>(("_baseStats", new Dictionary<ECharacterStatType, BaseStat> { [ECharacterStatType.MaxHealth] = new BaseStat(1e7f) }));
                var health = go.Add<Health>(("_linkedStats", stats), ("_renderers", new List<SpriteRenderer>()));
                health.OnDamaged += (amount, crit, _, origin) => hits.Add((origin != null ? origin.name : "", amount, crit));
            }
            return hits;
        }

        /// <summary>The first of the given slots that PlayerSkills did not draw as empowered (an empowered slot scales the buffs it receives).</summary>
        static int Plain(params int[] slots) => slots.First(i => !Skills_.IsEmpowered(i));

        [Fact] // job 17
        public void SkillsJoinTheGridAndFireOnTheirBeatColumn()
        {
            Run();
            Assert.Equal(PlayerSkills.MAX_INACTIVE_WEAPON_AMOUNT, Skills_.ActiveWeapons.Count); // the 12 slots and the discard
            var thrash = AddWeapon("Thrash", 4); // column 1
            var fired = new List<int>();
            Skills_.OnWeaponFired += (main, weapon) => { if (weapon == thrash) fired.Add(Skills_.WeaponIndex); };
            Assert.True(RunUntil(() => fired.Count >= 2, 6));
            Assert.All(fired, column => Assert.Equal(1, column));

            Skills_.SwapWeapons(4, 10); // the HUD's drag and drop: to column 3
            Assert.Equal(3, Skills_.GetWeaponBeatIndex(thrash));
            fired.Clear();
            Assert.True(RunUntil(() => fired.Count >= 1, 4));
            Assert.Equal(3, fired[0]);

            // the mouse, auto-aim off: the main weapon's notes head for the cursor, which stays on the screen below and beside the hero
            Vector2 shot = default;
            Skills_.MainWeapon.OnUse += (_, position, _) => shot = position - (Vector2)Hero.Instance.transform.position;
            foreach (var way in new[] { Vector2.down, Vector2.left, Vector2.right })
            {
                Vector2 cursor = Camera.main.WorldToScreenPoint(Hero.Instance.transform.position + (Vector3)(way * 3));
                Assert.True(new Rect(0, 0, Screen.width, Screen.height).Contains(cursor), $"the cursor {way} of the hero is off the screen at {cursor}");
                InputDevices.SetValue("Player/Point", cursor);
                shot = default;
                Assert.True(RunUntil(() => shot != default, 2), "the main weapon did not fire");
                Assert.True(Vector2.Angle(way, shot) < 10f, $"the shot went {shot}, the cursor is {way}");
            }

            // auto-aim: Player/AutoAim turns the setting on, then the main weapon's shots head for the nearest enemy
            InputDevices.Press("Player/AutoAim");
            Engine.Step();
            InputDevices.Release("Player/AutoAim");
            Assert.True(BootScene.AutoAim.CurrentValue, "Player/AutoAim did not turn auto-aim on");
            EnemySpawner.Instance.SpawningEnabled = true;
            Assert.True(RunUntil(() => EnemySpawner.Instance.SpawnedEnemies.Count > 0, 10), "no enemy came");
            Vector2 hero = Hero.Instance.transform.position, toEnemy = default;
            shot = default;
            Skills_.MainWeapon.OnUse += (_, position, _) => // the shot leaves the hero on its way
                toEnemy = (Vector2)EnemySpawner.Instance.SpawnedEnemies.OrderBy(e => ((Vector2)e.position - hero).sqrMagnitude).First().position - hero;
            Assert.True(RunUntil(() => shot != default, 2), "the main weapon did not fire");
            Assert.True(Vector2.Angle(toEnemy, shot) < 10f, $"the shot went {shot}, the nearest enemy is at {toEnemy}");
        }

        [Fact] // jobs 18, 26, 27: every weapon fires; the areas (Expunge's status burst too), Dead Weight's tiles and Ice Queen's cone hurt the targets in them;
               // payloads waiting in their pools hurt nothing and go back to them once
        public void EveryAttackWeaponFiresItsPayload()
        {
            Run();
            var hits = TargetNextToHero(new Vector2(1, 0), new Vector2(-2, 2), new Vector2(-2, -2), new Vector2(2.5f, 2.5f), new Vector2(2.5f, -2.5f));
            var names = Skills.Weapons.Where(w => w.Value.heroWeapon.WeaponTags.HasFlag(EPlayerWeaponTags.Weapon)).Select(w => w.Key).ToList();
            var shot = new HashSet<string>();
            var payloads = new[] { "Thrash", "Unhallowed Ground", "Dead Weight Tile", "Ice Queen Cone", "Expunge" };
            bool Hurt(string payload) => hits.Any(h => h.origin.StartsWith(payload) && h.amount > 0);
            for (int first = 0; first < names.Count; first += PlayerSkills.MAX_ACTIVE_WEAPON_AMOUNT) // as many rounds as the grid needs
            {
                var round = names.Skip(first).Take(PlayerSkills.MAX_ACTIVE_WEAPON_AMOUNT).ToList();
                for (int i = 0; i < round.Count; i++)
                {
                    var weapon = AddWeapon(round[i], i);
                    string name = round[i];
                    weapon.OnPostShoot += _ => shot.Add(name);
                }
                Assert.True(RunUntil(() => round.All(shot.Contains), 8), "silent: " + string.Join(", ", round.Except(shot)));
                RunUntil(() => payloads.Where(p => round.Any(p.StartsWith)).All(Hurt), 10); // the mortars land at random: some rounds miss the targets
                for (int i = 0; i < round.Count; i++) Skills_.RemoveWeapon(i);
            }
            foreach (var payload in payloads)
                Assert.True(Hurt(payload), payload + " hurt no target");

            // a target that walks over the payloads waiting in their pools (at the start point, where runtime pools make them, and
            // where they were spent) takes nothing from them, and none goes back to its pool twice
            var pools = Serialized.Get<Dictionary<PoolableObjectReference, ActivePool>>(PooledObjects.Instance, "_activePools").Values
                .Select(p => Serialized.Get<Queue<ManuallyInitialized>>(p, "_availableObjects")).Where(q => q.Any(m => m.GetComponent<Damage>())).ToList();
            var walker = Object.FindObjectsOfType<Health>().First(h => h.name == "Target");
            var fromWaiting = new List<string>();
            walker.OnDamaged += (_, _, _, origin) => { if (origin == null || origin.TryGetComponent(out Damage d) && !d.enabled) fromWaiting.Add(origin?.name); };
            foreach (var spot in pools.SelectMany(q => q).Select(m => (Vector2)m.transform.position).Distinct().ToList())
            {
                walker.transform.position = spot;
                Engine.Run(0.05f);
            }
            Assert.Empty(fromWaiting);
            Assert.All(pools, waiting => Assert.Equal(waiting.Count, waiting.Distinct().Count()));
        }

        [Fact] // job 19
        public void AbilitiesForceFireAndTradeHealth()
        {
            Run();
            var thrash = AddWeapon("Thrash", 4);  // column 1, fired by its own beat...
            AddWeapon("Fury Of The Storm", 1);    // ...and forced from column 0 (shape: the column to its right)
            int shots = 0;
            thrash.OnPostShoot += _ => shots++;
            var bonded = AddWeapon("Bonded By Blood", 7); // column 2: pays health each time
            float paid = 0;
            Hero.Instance.HeroHealth.OnDamaged += (amount, _, _, origin) => { if (origin == bonded.gameObject) paid += amount; };
            int beats = 0;
            PaceController.Instance.BeatEvent.AddListener(() => beats++);
            Assert.True(RunUntil(() => beats >= 8, 8));
            Assert.True(shots >= 4, $"thrash fired {shots} times in 8 beats");
            Assert.True(paid > 0, "Bonded By Blood took no health");

            AddWeapon("Heavy Crowns", 10); // column 3, next to Bonded By Blood: the main weapon's buff lives on its own beat only
            var buffed = new HashSet<int>();
            Skills_.MainWeapon.OnPreShoot += (_, changes) => { if (changes.ContainsStat(EWeaponStatType.Damage) && changes.GetStat(EWeaponStatType.Damage).GetAmount() > 0) buffed.Add(Skills_.WeaponIndex); };
            beats = 0;
            Assert.True(RunUntil(() => beats >= 8, 8));
            Assert.Equal(new[] { 3 }, buffed);
        }

        [Fact] // jobs 37, 40, 42: whichever sin comes first, its first level-up offers its new skills (abilities and passives wait for a weapon)
        public void EverySinOffersAWeaponAtTheFirstLevelUp()
        {
            InRun(); // no skill yet
            var data = GameDataTouchpoint.Instance.GameData;
            foreach (var sin in data.SinPool.Append(data.DevilPool))
                Assert.True(Hero.Instance.HeroXPController.GetChoices(sin).Any(c => c is NewWeaponChoice w && sin.Weapons.Contains(w.Weapon)), sin.Sin + " offers no weapon");
        }

        [Fact] // job 20
        public void AbilityBuffsItsNeighboursAndTheMainWeapon()
        {
            Run();
            int slot = Plain(1, 4, 7); // a middle-row slot the run did not empower: its buffs are not scaled by the empowerment
            var near = AddWeapon("Inhuman Rampage", slot); // the hero runs faster by one share more per buff it receives
            float Speed() => Hero.Instance.PlayerStats.GetBuffedStat(ECharacterStatType.MovementSpeed).GetAmount();
            float speed = Speed();
            var far = AddWeapon("Holy Sword", slot == 7 ? 1 : 10);
            float mainDamage = Skills_.MainWeapon.GetStat(EWeaponStatType.Damage).GetAmount();
            float nearDamage = near.GetStat(EWeaponStatType.Damage).GetAmount(), farDamage = far.GetStat(EWeaponStatType.Damage).GetAmount();
            AddWeapon("Beautiful People", slot - 1); // the top of its column
            Assert.Equal(nearDamage + 2, near.GetStat(EWeaponStatType.Damage).GetAmount(), 3);
            Assert.Equal(farDamage, far.GetStat(EWeaponStatType.Damage).GetAmount(), 3);
            Assert.Equal(mainDamage + 1, Skills_.MainWeapon.GetStat(EWeaponStatType.Damage).GetAmount(), 3);
            Assert.Equal(1, near.AmountOfBuffsReceived);
            Assert.Equal(speed + 0.5f, Speed(), 3);

            AddWeapon("Beautiful People", slot + 1); // a second one around the same slot (its column's bottom): the buffs stack
            Assert.Equal(nearDamage + 4, near.GetStat(EWeaponStatType.Damage).GetAmount(), 3);
            Assert.Equal(2, near.AmountOfBuffsReceived);
            Assert.Equal(speed + 1f, Speed(), 3);
        }

        [Fact] // job 21
        public void RarityUpgradesRaiseStatsAndUnlockBuffs()
        {
            Run();
            var common = AddWeapon("Laser", 0);
            var rare = AddWeapon("Laser", 6, ERarity.Rare); // a new card rolled at Rare: +2 damage per step
            Assert.Equal(common.PlayerSkillStats.GetBaseStat(EWeaponStatType.Damage).GetAmount() + 2 * 2, rare.PlayerSkillStats.GetBaseStat(EWeaponStatType.Damage).GetAmount(), 3);

            var pride = AddWeapon("Beautiful People", 3);
            var neighbour = AddWeapon("Holy Sword", Plain(4, 1, 7));
            float before = neighbour.GetStat(EWeaponStatType.Damage).GetAmount(), critBefore = neighbour.GetStat(EWeaponStatType.CritChance).GetAmount();
            int buffs = pride.Buffs.Count;
            var description = pride.GetComponent<DescriptionFunctionalityBuff>();
            foreach (var step in new[] { ERarity.Uncommon, ERarity.Rare, ERarity.Epic })
                Hero.Instance.HeroXPController.SelectChoice(new WeaponUpgradeChoice(pride)); // the level-up's "upgrade" card, once per rarity step
            Assert.Equal(ERarity.Epic, pride.Rarity);
            Assert.True(description.enabled, "the Rare description did not switch on");
            Assert.Equal(buffs + 1, pride.Buffs.Count); // the Epic buff joined
            Assert.Equal(before + 3, neighbour.GetStat(EWeaponStatType.Damage).GetAmount(), 3); // the +2 buff grew by 1 per step
            Assert.Equal(critBefore + 10, neighbour.GetStat(EWeaponStatType.CritChance).GetAmount(), 3);

            float levelled = neighbour.GetStat(EWeaponStatType.Damage).GetAmount();
            Hero.Instance.HeroXPController.LevelUp(1); // Holy Sword's WeaponBuffByLevel: +1 damage each level
            Assert.True(RunUntil(() => neighbour.GetStat(EWeaponStatType.Damage).GetAmount() > levelled, 3), "Holy Sword did not grow with the level");
            Assert.Equal(levelled + 1, neighbour.GetStat(EWeaponStatType.Damage).GetAmount(), 3);
        }

        [Fact] // job 23
        public void ScramBlastsTheTargetsAroundTheHeroAndAfterimageSpeedsAnEvade()
        {
            Run();
            var hits = TargetNextToHero(new Vector2(0.5f, 0));
            AddPassive<ScramPassive>("Scram");
            Assert.True(RunUntil(() => hits.Any(h => h.origin.StartsWith("Scram")), 10), "no Scram blast hit");

            AddPassive<AfterImagePassive>("Afterimage");
            var stats = Hero.Instance.PlayerStats;
            float speed = stats.GetBuffedStat(ECharacterStatType.MovementSpeed).GetAmount();
            stats.UpdateStaticStatBuff(ECharacterStatType.Evasion, new BaseStatUpgrade(EValueScalingMethod.Additive, 100f));
            Assert.Equal(0f, Hero.Instance.HeroHealth.TakeDamage(new DamageData { PhysicalDamage = 10 })); // evaded
            Assert.True(stats.GetBuffedStat(ECharacterStatType.MovementSpeed).GetAmount() > speed, "no evade buff");
        }

        [Fact] // job 24: Appetite for Destruction stacks per crate broken, Impermanence per drop and holds while they come,
               // Terminal Velocity while the hero moves
        public void StackingPassivesGrowWithTheirEvents()
        {
            Run();
            var appetite = AddPassive<AppetiteForDestructionPassive>("Appetite For Destruction");
            float walking = Hero.Instance.PlayerStats.GetBuffedStat(ECharacterStatType.MovementSpeed).GetAmount();
            var crate = Object.FindObjectsOfType<Breakable>().First(b => b.GetComponent<Collider2D>().enabled);
            crate.GetComponent<Health>().TakeDamage(new DamageData { PhysicalDamage = 100 });
            Assert.Equal(1, appetite.GetStackCount());
            Assert.True(Hero.Instance.PlayerStats.GetBuffedStat(ECharacterStatType.MovementSpeed).GetAmount() > walking, "breaking a crate gave no speed");
            Assert.True(RunUntil(() => appetite.GetStackCount() == 0, 1), "the stack outlived its idle time");
            Assert.Equal(walking, Hero.Instance.PlayerStats.GetBuffedStat(ECharacterStatType.MovementSpeed).GetAmount(), 3);

            var impermanence = AddPassive<ImpermenencePassive>("Impermanence");
            for (int i = 0; i < 6; i++) DropSpawner.Instance.OnDropCollected(EDropType.EXP);   // as a collected drop reports itself
            Assert.Equal(5, impermanence.GetStackCount());
            RunUntil(() => false, 5);
            DropSpawner.Instance.OnDropCollected(EDropType.EXP);
            Assert.False(RunUntil(() => impermanence.GetStackCount() == 0, 5), "the stacks ran out while drops still came");

            var velocity = AddPassive<TerminalVelocityPassive>("Terminal Velocity");
            float speed = Hero.Instance.PlayerStats.GetBuffedStat(ECharacterStatType.MovementSpeed).GetAmount();
            RunUntil(() => false, 2);
            Assert.Equal(0, velocity.GetStackCount()); // standing still
            InputDevices.SetValue(BootScene.MoveAction, new Vector2(1, 0));
            Assert.True(RunUntil(() => velocity.GetStackCount() >= 2, 6), "no stacks while moving");
            Assert.True(Hero.Instance.PlayerStats.GetBuffedStat(ECharacterStatType.MovementSpeed).GetAmount() > speed);
        }

        [Fact] // job 25
        public void ReignInBloodRaisesTheMinimalEnemyCount()
        {
            Run();
            float before = EnemySpawner.Instance.AdditionalMinimalEnemyModifier;
            AddPassive<ReignInBloodPassive>("Reign In Blood");
            Assert.Equal(before + 0.1f, EnemySpawner.Instance.AdditionalMinimalEnemyModifier, 3);
        }

        [Fact] // job 27
        public void PoisonTipBurstsWhenItsLifetimeEnds()
        {
            Run();
            AddWeapon("Poison Tip", 0); // its projectiles carry a SpawnOnLifetimeEnded: a burst where they expire
            Assert.True(RunUntil(() => Object.FindObjectsOfType<AOE>().Any(a => a.name.StartsWith("Poison Burst") && a.gameObject.activeInHierarchy), 10), "no burst");
        }

        [Fact] // jobs 27, 36, 38: a main weapon note breaks a Clayman into its burst and a shard that bursts where it lands; Blow Me Away's gale pushes an enemy;
               // Sink Fist's fist sends the EXP it passes to the hero
        public void ClaymenBreakGalesPushAndFistsFetch()
        {
            Run();
            AddWeapon("Clayman", 0);
            ClaymanBreakable clay = null;
            Assert.True(RunUntil(() => (clay = Object.FindObjectsOfType<ClaymanBreakable>().FirstOrDefault(c => Serialized.Get<InitializationContext>(c, "_initializationContext") != null)) != null, 4), "no Clayman");
            int broken = StatisticsHelper.GetInt(StatisticsHelper.CLAYMAN_BREAKABLES_BROKEN_KEY);
            InputDevices.SetValue("Player/Point", (Vector2)Camera.main.WorldToScreenPoint(Hero.Instance.transform.position + Vector3.left * 12)); // the notes fly left
            clay.transform.position = Hero.Instance.transform.position + Vector3.left * 2; // in the way of the next note
            Assert.True(RunUntil(() => StatisticsHelper.GetInt(StatisticsHelper.CLAYMAN_BREAKABLES_BROKEN_KEY) > broken, 4), "no note broke the Clayman");
            Assert.True(RunUntil(() => Object.FindObjectsOfType<Projectile>().Any(p => p.name.StartsWith("Clayman Shard") && p.enabled), 1), "no shard flew off");
            Assert.True(RunUntil(() => Object.FindObjectsOfType<AOE>().Any(a => a.name.StartsWith("Clayman Shard Burst") && a.enabled), 1), "the shard did not burst where it landed");
            Skills_.RemoveWeapon(0);

            EnemySpawner.Instance.SpawningEnabled = true;
            Assert.True(RunUntil(() => EnemySpawner.Instance.SpawnedEnemies.Count > 0, 10), "no enemy came");
            EnemySpawner.Instance.SpawningEnabled = false;
            var enemy = EnemySpawner.Instance.SpawnedEnemies[0].GetComponent<Enemy>();
            enemy.transform.position = Hero.Instance.transform.position + Vector3.right;
            AddWeapon("Blow Me Away", 0);
            Assert.True(RunUntil(() => Serialized.Get<KnockbackData>(enemy.GetComponent<EnemyMovement>(), "_knockback")?.SqrMagnitude() >= 4f, 4), "the gale gave the enemy no push"); // its force of 2 (a note's is 1)
            Skills_.RemoveWeapon(0);
            enemy.transform.position = Hero.Instance.transform.position + Vector3.right * 5; // out of the hero's reach
            Vector2 at = enemy.transform.position;
            enemy.Health.Kill(null);
            ExpDrop drop = null;
            Assert.True(RunUntil(() => (drop = Object.FindObjectsOfType<ExpDrop>().FirstOrDefault(d => d.enabled && Vector2.Distance(d.transform.position, at) < 1f)) != null, 1), "no EXP dropped");
            AddWeapon("Sink Fist", 0);
            Projectile fist = null;
            Assert.True(RunUntil(() => (fist = Object.FindObjectsOfType<Projectile>().FirstOrDefault(p => p.name.StartsWith("Sink Fist") && p.enabled
                && Vector2.Distance(p.transform.position, Hero.Instance.transform.position) > 4)) != null, 6), "no fist went out");
            int fetched = StatisticsHelper.GetInt(StatisticsHelper.SINKFIST_PICKUP_KEY);
            drop.transform.position = fist.transform.position; // in the fist's way, out of the hero's reach
            Assert.True(RunUntil(() => StatisticsHelper.GetInt(StatisticsHelper.SINKFIST_PICKUP_KEY) > fetched, 1), "the fist did not take the EXP");
            Assert.True(RunUntil(() => !drop.enabled || !drop.gameObject.activeInHierarchy, 4), "the EXP did not reach the hero");
        }

        [Fact] // job 75: a skill's activation plays its pooled burst
        public void ThrashPlaysItsBurstWhenItFires()
        {
            Run();
            AddWeapon("Thrash", 0);
            Assert.True(RunUntil(() => Object.FindObjectsOfType<VFXObject>().Any(v => v.name.StartsWith("Thrash Burst") && v.enabled && v.GetComponent<ParticleSystem>().isPlaying
                && Vector2.Distance(v.transform.position, Hero.Instance.transform.position) < 0.5f), 4), "no burst at the hero");
        }

        [Fact] // rules: crits multiply the damage by the weapon's crit damage
        public void CritsMultiplyTheDamage()
        {
            Run();
            var hits = TargetNextToHero(new Vector2(1, 0));
            var thrash = AddWeapon("Thrash", 0);
            Hero.Instance.PlayerStats.UpdateStaticStatBuff(ECharacterStatType.CritChance, new BaseStatUpgrade(100, 1));
            float damage = thrash.GetStat(EWeaponStatType.Damage).GetAmount(), critDamage = thrash.GetStat(EWeaponStatType.CritDamage).GetAmount();
            Assert.True(RunUntil(() => hits.Any(h => h.origin.StartsWith("Thrash")), 6));
            var hit = hits.First(h => h.origin.StartsWith("Thrash"));
            Assert.True(hit.crit);
            Assert.Equal(damage * critDamage, hit.amount, 2);
        }
    }
}
