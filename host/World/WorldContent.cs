// The game and tutorial scenes' world, as the editor holds it: the enemy spawner and its wave table, the enemy prefabs
// (one per enemy behaviour), the drop spawner and its pickups, the status effect data, the chunk manager with its map
// chunks, breakables, constructions (shrines, altars) and props that pulse with the beat, and the level pools. Every
// object is the game's own class.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using StandIn;
using UnityEngine;

namespace Host
{
    /// <summary>The project's physics layers used by the world (the tag manager's names).</summary>
    public static class WorldLayers
    {
        // The hero, enemy and pickup layers are the player's (PlayerLayers); the world adds its own.
        public const int Player = PlayerLayers.Player, Enemy = PlayerLayers.Enemy, Pickup = PlayerLayers.Pickup, WorldObjects = 11, Chunk = 12;
        /// <summary>
        /// Builds a bit mask by OR-ing 1 &lt;&lt; layer for each layer given. For example,
        /// Mask(WorldObjects, Chunk) = 2048 | 4096 = 6144. Repeating a layer changes nothing, and
        /// an empty call gives 0, which selects no layer. Layers must be 0 to 31, because C# masks
        /// an int shift count to its low five bits, so 32 would wrap to bit 0.
        /// </summary>
        public static int Mask(params int[] layers) { int m = 0; foreach (var l in layers) m |= 1 << l; return m; }

        /// <summary>
        /// Only the two layers this class adds are named here. Physics filtering works on the
        /// numbers, so the names only matter where a layer is looked up by name.
        /// </summary>
        public static void Name()
        {
            // Both names are fixed strings, so calling Name again on a later session rewrites the
            // same values.
            LayerMask.SetLayerName(WorldObjects, "WorldObjects");
            LayerMask.SetLayerName(Chunk, "Chunk");
        }
    }

    /// <summary>The world's data assets, made once per session and shared by the game and tutorial scenes.</summary>
    public static class World
    {
        /// <summary>
        /// Keyed by the prefab name passed to Add in MakeEnemies ("Imp", "EliteImp", …). Spawn and
        /// the respawn and summon wiring look names up here with the indexer, so a name missing
        /// from this map throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, PoolableObjectReference> Enemies { get; private set; }
        /// <summary>
        /// One pooled prefab for each drop type built in MakeDrops. The game scene copies this map
        /// into its DropSpawner.
        /// </summary>
        public static Dictionary<EDropType, PoolableObjectReference> Drops { get; private set; }
        /// <summary>
        /// Built in MakeStatuses, in the order listed there. MakeEnemies later finds the Infected
        /// entry by type to give it its summon.
        /// </summary>
        public static List<StatusEffectSco> Statuses { get; private set; }
        /// <summary>
        /// All three are assigned in MakeChunks, which runs after MakeEnemies.
        /// </summary>
        public static PoolableObjectReference Chunk, Breakable, MultiBreakable;
        /// <summary>
        /// EnemyShot and EnemyBlast are made first in MakeEnemies because enemy fills copy them
        /// into their fields while the prefabs are built. The constructions come from MakeChunks.
        /// </summary>
        public static PoolableObjectReference Shrine, Altar, HealConstruction, MagnetConstruction, EnemyShot, EnemyBlast;
        /// <summary>The shrine's variants (job 39): buffs for a price, a sure buff beside a gamble, a debuff that turns into a buff.</summary>
        public static PoolableObjectReference PaymentShrine, ChanceShrine, DelayedShrine;
        /// <summary>The event effects of the world's objects (job 75): an enemy's puff as it goes, a construction's glow
        /// until it is used and its burst when it is, the smoke of a kamikaze's blast and its embers as it ends.</summary>
        public static PoolableObjectReference EnemyPuff, ConstructionGlow, ConstructionBurst, BlastSmoke, BlastEmbers;
        /// <summary>
        /// Three spawn periods built in MakeWaves. Their SpawnData hold the pool references from
        /// Enemies, so this must be built after MakeEnemies.
        /// </summary>
        public static List<EnemySpawnPeriod> Waves { get; private set; }

        /// <summary>Serialized plain data (the game's classes without default constructors), as the inspector holds it.</summary>
        public static T Data<T>(params (string field, object value)[] fields) where T : class
        {
            // GetUninitializedObject runs no constructor or field initializer, so every field not
            // named in the call keeps its zero or null default. Each name/value pair is then
            // written through Set, in the order given.
            var d = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
            foreach (var (f, v) in fields) d.Set(f, v);
            return d;
        }

        /// <summary>
        /// A counted drop between min and max. It is used for one EXP per enemy, 1 to 3 small coins
        /// per breakable part, and 1 to 2 small coins under Midas Touch. Chance defaults to 1.
        /// </summary>
        public static DropDataInt IntDrop(EDropType type, int min, int max, float chance = 1f) =>
            Data<DropDataInt>(("DropType", type), ("_minimumValue", min), ("_maximumValue", max), ("_chance", chance),
                ("_minPositionOffset", Vector2.zero), ("_maxPositionOffset", Vector2.zero));

        /// <summary>
        /// Same fields as IntDrop plus _usesLuck set to true. No position offsets are written, so
        /// they stay at the uninitialized default.
        /// </summary>
        public static LuckDropData LuckDrop(EDropType type, int min, int max, float chance) =>
            Data<LuckDropData>(("DropType", type), ("_minimumValue", min), ("_maximumValue", max), ("_chance", chance), ("_usesLuck", true));

        /// <summary>
        /// Wraps each amount in a new BaseStat keyed by its stat type. The indexer assigns, so a
        /// type listed twice keeps the later amount instead of throwing.
        /// </summary>
        static Dictionary<T, BaseStat> Stats<T>(params (T type, float amount)[] stats)
        {
            var d = new Dictionary<T, BaseStat>();
            foreach (var (t, a) in stats) d[t] = new BaseStat(a);
            return d;
        }

        /// <summary>
        /// The order of these steps matters. MakeVFX comes first because enemy and construction
        /// prefabs copy EnemyPuff, ConstructionGlow and ConstructionBurst. MakeStatuses precedes
        /// MakeEnemies, which links the Infected status to the Spegg pool. MakeEnemies precedes
        /// MakeWaves, whose Spawn reads Enemies by name.
        /// </summary>
        public static void Make()
        {
            // Skips the build only when Enemies exists and the catalog still lists the meadow
            // chunk's key. If either check fails, every asset is built again and every static
            // reference is replaced.
            if (Enemies != null && StandIn.AddressableCatalog.Contains("World/Chunk/Meadow")) return;
            WorldLayers.Name();
            MakeVFX();
            MakeStatuses();
            MakeDrops();
            MakeEnemies();
            MakeChunks();
            MakeWaves();
        }

        #region Event VFX (job 75)
        static void MakeVFX()
        {
            // The enemy puff gets a pool of 16 because any enemy can play it as it goes, and
            // several can go at once.
            EnemyPuff = Scenes.PooledVFX("World/VFX/EnemyPuff", 0.5f, poolSize: 16);
            // The glow loops and has the largest pool here (20). One glow plays on each spawned
            // construction until that construction is used.
            ConstructionGlow = Scenes.PooledVFX("World/VFX/ConstructionGlow", 1f, loops: true, poolSize: 20);
            ConstructionBurst = Scenes.PooledVFX("World/VFX/ConstructionBurst", 0.5f);
            BlastSmoke = Scenes.PooledVFX("World/VFX/BlastSmoke", 0.5f);
            BlastEmbers = Scenes.PooledVFX("World/VFX/BlastEmbers", 0.5f);
        }
        #endregion

        /// <summary>Difficulties 1 to 3, each adding a quarter (job 52).</summary>
        public static Dictionary<int, T> PerDifficulty<T>(Func<BaseStatUpgrade, T> value)
        {
            var d = new Dictionary<int, T>();
            for (int i = 1; i <= 3; i++) d[i] = value(new BaseStatUpgrade(EValueScalingMethod.AddedMultiplicative, 0.25f));
            return d;
        }

        #region Statuses (job 26)
        static void MakeStatuses()
        {
            // Makes one status asset under "World/Status/" plus the type's name. It sets the type
            // and a duration in beats, then writes the extra fields in order, so an extra
            // "_duration" would overwrite the beat duration.
            StatusEffectSco S<T>(EStatusType type, float beats, params (string, object)[] fields) where T : StatusEffectSco =>
                Host.Make.Asset<T>("World/Status/" + type, s =>
                {
                    s.Set("_statusType", type).Set("_duration", new BeatSecondVariable(beats, true));
                    foreach (var (f, v) in fields) s.Set(f, v);
                });
            // Frozen lasts 2 beats and the others 4. Infected's summon is left unset here because
            // the Spegg pool doesn't exist yet, and MakeEnemies fills it in afterwards.
            Statuses = new List<StatusEffectSco>
            {
                S<PoisonStatusEffectSco>(EStatusType.Poison, 4, ("_damagePerBeat", 2f), ("_maxHealthPercentileDamage", 0.01f)),
                S<SlowStatusEffectSco>(EStatusType.Slow, 4, ("_maxAmountOfStacks", 5), ("_slowAmountPerStack", 10f)),
                S<VulnerableStatusEffectSco>(EStatusType.Vulnerable, 4, ("_maxAmountOfStacks", 5), ("_damageReductionPerstack", 5f), ("_reductionBreakPerStack", 5f)),
                S<DodgeStatusEffectSco>(EStatusType.Dodge, 4),
                S<DevilrusStatusEffectSco>(EStatusType.Devilrus, 4, ("_maxAmountOfStacks", 5), ("_expIncreasePerStack", 20f)),
                S<FrozenStatusEffectSco>(EStatusType.Frozen, 2, ("_miniBossMaxHealthPercentileDamage", 5f), ("_bossMaxHealthPercentileDamage", 1f)),
                S<MidasTouchStatusEffectSco>(EStatusType.MidasTouch, 4, ("_dropData", IntDrop(EDropType.CurrencySmall, 1, 2))),
                S<InfectedStatusEffectSco>(EStatusType.Infected, 4, ("_summonLimit", 3)),
            };
        }
        #endregion

        #region Drops (job 36)
        static void MakeDrops()
        {
            // Shared base of every pickup: the pickup layer, a sprite, and a trigger circle of
            // radius 0.3. Fill runs last, so it can read the SpriteRenderer added here.
            GameObject Pickup(string name, Action<GameObject> fill) => Host.Make.Prefab(name, go =>
            {
                go.layer = WorldLayers.Pickup;
                go.Add<ManuallyInitialized>(("_collectManualInitializes", true));
                go.Add<SpriteRenderer>(("m_Sprite", Host.Make.Blank));
                go.Add<CircleCollider2D>(("m_IsTrigger", true), ("m_Radius", 0.3f));
                fill(go);
            });
            // Builds a counted pickup under "World/Drop/" plus the name, with a pool of 3. Its
            // zero-gravity Rigidbody2D keeps the top-down pickup from falling, and it is handed to
            // IntDrop so the drop can move it.
            PoolableObjectReference Int(EDropType type, string name) => Host.Make.Poolable("World/Drop/" + name, Pickup(name, go =>
            {
                var body = go.Add<Rigidbody2D>(("gravityScale", 0f));
                go.Add<IntDrop>(("_dropType", type), ("_rigidbody", body));
            }), 3);

            // Every EDropType the game spawns gets one entry keyed by that type. EXP has the
            // largest pool (30) because each enemy prefab drops one EXP on death. Magnet has no
            // rigidbody, and the treasure chest's three rarities rise from 1 to 5 free upgrades
            // and from 50–100 to 300–500 currency.
            Drops = new Dictionary<EDropType, PoolableObjectReference>
            {
                [EDropType.EXP] = Host.Make.Poolable("World/Drop/Exp", Pickup("Exp", go =>
                {
                    // Zero gravity, as with the other pickups, since the world is seen from above.
                    go.Add<Rigidbody2D>(("gravityScale", 0f));
                    // The renderer is the one Pickup added before calling fill, so GetComponent
                    // finds it here.
                    go.Add<ExpDrop>(("_dropType", EDropType.EXP), ("_renderer", go.GetComponent<SpriteRenderer>()), ("_shinySprite", Host.Make.Blank));
                }), 30),
                [EDropType.Health] = Int(EDropType.Health, "Health"),
                [EDropType.HealthLifeTime] = Int(EDropType.HealthLifeTime, "HealthLifeTime"),
                [EDropType.CurrencySmall] = Int(EDropType.CurrencySmall, "CurrencySmall"),
                [EDropType.CurrencyMedium] = Int(EDropType.CurrencyMedium, "CurrencyMedium"),
                [EDropType.CurrencyLarge] = Int(EDropType.CurrencyLarge, "CurrencyLarge"),
                [EDropType.BassExtract] = Int(EDropType.BassExtract, "BassExtract"),
                [EDropType.RhythmPowder] = Int(EDropType.RhythmPowder, "RhythmPowder"),
                [EDropType.ScreamEssence] = Int(EDropType.ScreamEssence, "ScreamEssence"),
                [EDropType.ShreddingOil] = Int(EDropType.ShreddingOil, "ShreddingOil"),
                [EDropType.Magnet] = Host.Make.Poolable("World/Drop/Magnet", Pickup("Magnet", go => go.Add<MagnetDrop>()), 5),
                [EDropType.HealthPercentage] = Host.Make.Poolable("World/Drop/HealthPercentage", Pickup("HealthPercentage", go => go.Add<HealPercentageSetDrop>(
                    ("_dropType", EDropType.HealthPercentage), ("_amount", 25), ("_rigidbody", go.Add<Rigidbody2D>(("gravityScale", 0f))))), 5),   // a quarter of the health
                [EDropType.Treasure] = Host.Make.Poolable("World/Drop/Treasure", Pickup("Treasure", go => go.Add<TreasureChestDrop>(("_dropData", new Dictionary<EChestRarity, ChestRarityData>
                {
                    [EChestRarity.Common] = new ChestRarityData { Rarity = EChestRarity.Common, FreeUpgrades = 1, MinCurrency = 50, MaxCurrency = 100 },
                    [EChestRarity.Epic] = new ChestRarityData { Rarity = EChestRarity.Epic, FreeUpgrades = 3, MinCurrency = 150, MaxCurrency = 250 },
                    [EChestRarity.Legendary] = new ChestRarityData { Rarity = EChestRarity.Legendary, FreeUpgrades = 5, MinCurrency = 300, MaxCurrency = 500 },
                }))), 3),
            };
        }
        #endregion

        #region Enemies (job 29)
        /// <summary>The meta resources' drop table, each luck-weighted at the given chance (SpawnMetaDropOnDeath).</summary>
        static List<LuckDropData> MetaDrops(float chance) => new List<LuckDropData> { LuckDrop(EDropType.BassExtract, 1, 1, chance),
            LuckDrop(EDropType.RhythmPowder, 1, 1, chance), LuckDrop(EDropType.ScreamEssence, 1, 1, chance), LuckDrop(EDropType.ShreddingOil, 1, 1, chance) };

        /// <summary>An enemy prefab: the Enemy subclass with its stats, health and its numbers, movement, contact aura (off while pooled), EXP and rare meta drops.</summary>
        static GameObject EnemyPrefab<T>(string name, float hp, float speed, EMovementPattern pattern, Action<GameObject, T> fill = null, EEnemyType kind = EEnemyType.Imp) where T : Enemy =>
            Host.Make.Prefab(name, go =>
            {
                // Put on the enemy layer, which the Spegg projectile's hit mask selects.
                go.layer = WorldLayers.Enemy;
                go.Add<ManuallyInitialized>(("_collectManualInitializes", true));
                // Every enemy deals 5 damage; only health and speed vary by type, for example Imp
                // 10/2, EliteImp 60/2 and DrumSnail 20/1.5.
                var stats = go.Add<CharacterStats>(("_baseStats", Stats((ECharacterStatType.MaxHealth, hp), (ECharacterStatType.MovementSpeed, speed), (ECharacterStatType.Damage, 5f))));
                // Only max health and damage scale with difficulty. Within each difficulty the
                // same upgrade object is stored under both stats.
                go.Add<StatModificationsForDifficultyManual>(("_statModifications", PerDifficulty(d => new Dictionary<ECharacterStatType, BaseStatUpgrade>
                    { [ECharacterStatType.MaxHealth] = d, [ECharacterStatType.Damage] = d })));   // each difficulty past normal: a quarter more
                go.Add<Rigidbody2D>(("gravityScale", 0f));
                // A solid body collider. The contact trigger below reaches 0.1 further (0.6), so
                // it can overlap the hero while the solid colliders hold the two apart.
                go.Add<CircleCollider2D>(("m_Radius", 0.5f));
                var movement = go.Add<EnemyMovement>(("_movementPattern", pattern));
                // The sprite sits on the "Pivot" child, which the enemy rotates. Animation() and
                // DrumSnail's fill find this child by that exact name, so renaming it breaks them.
                var pivot = go.Child("Pivot");
                var sprite = pivot.Add<SpriteRenderer>(("m_Sprite", Host.Make.Blank));
                // Health is linked to the stats above for its maximum and to the same movement and
                // sprite the enemy uses.
                var health = go.Add<EnemyHealth>(("_linkedStats", stats), ("_movement", movement), ("_renderers", new List<SpriteRenderer> { sprite }), ("_linkedParent", go.transform));
                go.Add<DisplayHealthChanges>(("_gradient", DamageColours()));
                // Every enemy drops exactly one EXP on death.
                go.Add<SpawnIntDropOnDeath>(("_data", IntDrop(EDropType.EXP, 1, 1)));
                // Each of the four meta resources rolls at 0.01. The elite replaces this table
                // with one at 0.25.
                go.Add<SpawnMetaDropOnDeath>(("_data", MetaDrops(0.01f)));
                // Kind defaults to Imp, so EliteImp is counted as an Imp, marked apart only by its
                // _isElite flag.
                go.Add<UpdateKillStatOnDeath>(("_enemyType", kind));
                // Reads EnemyPuff, so MakeVFX must have run before any enemy prefab is built.
                go.Add<PlayFXOnSoftDestroy>(("_onActivateVFX", EnemyPuff), ("_linkedScaleAndPosition", go.transform));
                var contact = go.Child("Contact");
                contact.layer = WorldLayers.Enemy;
                contact.Add<CircleCollider2D>(("m_IsTrigger", true), ("m_Radius", 0.6f));
                // The contact aura damages only the player layer and reads its damage from the
                // enemy's own stats.
                var aura = contact.Add<AuraEnemy>(("_characterStats", stats), ("_enemyLayer", (LayerMask)WorldLayers.Mask(WorldLayers.Player)), ("latency", 0.5f), ("_origin", go));
                go.Add<DisableWhenWaitingInPool>(("_objectsToToggle", new List<GameObject> { contact }));   // no contact damage while it waits in the pool
                // The enemy gets the same movement, health and sprite list as the parts above, and
                // uses the contact child as its weapon.
                var enemy = go.Add<T>(("_renderers", new List<SpriteRenderer> { sprite }), ("_rotationPivot", pivot.transform), ("_movement", movement),
                    ("_enemyWeapon", contact), ("_health", health), ("_deathDuration", new BeatSecondVariable(0.1f)), ("_fadeDuration", new BeatSecondVariable(0.1f)));
                // Fill runs after every component above exists. That is what lets the fills fetch
                // UpdateKillStatOnDeath, SpawnMetaDropOnDeath, the child AuraEnemy and the Pivot.
                fill?.Invoke(go, enemy);
            });

        /// <summary>The damage numbers' colours by amount (DisplayHealthChanges): white for small hits, yellow, red from 300 on.</summary>
        public static Gradient DamageColours()
        {
            // A new Gradient is made per call, so no two enemy prefabs share one. The colour keys
            // sit at 0, 0.2 and 1 on the gradient's 0–1 scale; how a hit's amount maps onto that
            // scale is up to DisplayHealthChanges. Alpha is 1 at both ends, so the numbers never
            // turn transparent.
            var g = new Gradient();
            g.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.yellow, 0.2f), new GradientColorKey(Color.red, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
            return g;
        }

        /// <summary>
        /// Only damage differs between callers: 5 for the shot and Spegg, 10 for Maggy's blast.
        /// Every other stat is fixed at speed 6, lifetime 8 and one each of pierce, area and count.
        /// </summary>
        static InitialStats WeaponStats(GameObject go, float damage) => go.Add<InitialStats>(("_baseStats", Stats(
            (EWeaponStatType.Damage, damage), (EWeaponStatType.ProjectileSpeed, 6f), (EWeaponStatType.Lifetime, 8f), (EWeaponStatType.ProjectilePierce, 1f),
            (EWeaponStatType.Area, 1f), (EWeaponStatType.ProjectileCount, 1f))));

        /// <summary>
        /// Needs the "Pivot" child and the EnemyMovement that EnemyPrefab adds before fill runs. If
        /// Find returns null, reading .gameObject throws.
        /// </summary>
        static EnemyAnimation Animation(GameObject go)
        {
            var art = go.transform.Find("Pivot").gameObject;
            art.Add<Animator>();
            return art.Add<EnemyAnimation>(("_enemyMovement", go.GetComponent<EnemyMovement>()));
        }

        /// <summary>
        /// The shot and blast pools are built first, because the ranged, kamikaze and snail fills
        /// copy them into their fields. The enemies follow, and the Infected status is linked to
        /// Spegg last.
        /// </summary>
        static void MakeEnemies()
        {
            // the shot's collider is off while it waits in its pool (Skills.Hit); the blast's DamagingArea requires its collider on its own object
            GameObject Shot(string name, bool hit, Action<GameObject> fill) => Host.Make.Prefab(name, go =>
            {
                // Enemy shots sit on the enemy layer and hit only the player mask.
                go.layer = WorldLayers.Enemy;
                var mi = go.Add<ManuallyInitialized>(("_collectManualInitializes", true));
                (hit ? Skills.Hit(go) : go).Add<CircleCollider2D>(("m_IsTrigger", true), ("m_Radius", 0.3f));
                // Fill runs after the collider is placed, so the projectile components see it.
                fill(go);
            });
            // A pool of 20, shared by every ranged enemy and the drum snail.
            EnemyShot = Host.Make.Poolable("World/Enemy/Shot", Shot("EnemyShot", true, go =>
            {
                // The shot flies straight in the direction it was aimed.
                var shot = go.Add<Projectile>(("_enemyLayer", (LayerMask)WorldLayers.Mask(WorldLayers.Player)),
                    ("_manuallyInitialized", go.GetComponent<ManuallyInitialized>()), ("_targetingType", EProjectileTargeting.MoveInTargetDirection));
                // its art turns to face where it flies, upright under the camera, animated at the music's tempo
                var art = go.Child("Art");
                art.Add<SpriteRenderer>(("m_Sprite", Host.Make.Blank));
                art.Add<Animator>();
                art.Add<ProjectileAnimation>(("_projectile", shot));
            }), 20);
            // Hit is false, so the trigger goes on the blast's own object, where DamagingArea
            // needs it. The pool holds 10.
            EnemyBlast = Host.Make.Poolable("World/Enemy/Blast", Shot("EnemyBlast", false, go =>
            {
                go.Add<SpriteRenderer>(("m_Sprite", Host.Make.Blank));
                // The blast damages only the player layer.
                go.Add<DamagingArea>(("_enemyLayer", (LayerMask)WorldLayers.Mask(WorldLayers.Player)), ("_manuallyInitialized", go.GetComponent<ManuallyInitialized>()));
                // a beat after the blast its smoke rises and its scorch mark shows; embers fly as it ends
                go.Add<PlayFXOnDamageLifetimeElapsed>(("_onActivateVFX", BlastEmbers), ("_linkedScaleAndPosition", go.transform));
                // The delay of 1 beat (true flag, as with the status durations) starts the smoke
                // after the hit itself.
                go.Add<PlayFXAfterTime>(("_onActivateVFX", BlastSmoke), ("_linkedScaleAndPosition", go.transform), ("_activationDelay", new BeatSecondVariable(1f, true)));
                // The scorch child starts without a sprite and gets one after the same 1-beat
                // delay.
                go.Add<ShowSpriteAfterTime>(("_renderer", go.Child("Scorch").Add<SpriteRenderer>()), ("_sprite", Host.Make.Blank), ("_activationDelay", new BeatSecondVariable(1f, true)));
            }), 10);

            // A new map on each build. Add assigns by name, so a repeated name would replace the
            // earlier pool. Each enemy pool holds 8.
            Enemies = new Dictionary<string, PoolableObjectReference>();
            void Add(string name, GameObject prefab) => Enemies[name] = Host.Make.Poolable("World/Enemy/" + name, prefab, 8);

            // The elite's RespawnPostBoss has to point at the elite's own pool, but that pool
            // reference only exists once Add returns. The fill therefore stores the component
            // here, and it is wired up just after.
            RespawnPostBoss respawn = null;
            // The basic enemy: 10 health, speed 2, walking straight at its target.
            Add("Imp", EnemyPrefab<Enemy>("Imp", 10f, 2f, EMovementPattern.MoveToTarget));
            // Six times the Imp's health at the same speed, with elite drops.
            Add("EliteImp", EnemyPrefab<Enemy>("EliteImp", 60f, 2f, EMovementPattern.MoveToTarget, (go, e) =>
            {
                // an elite always drops a chest and a meta resource
                e.Set("_isElite", true);
                // The kill counter also records the kill as an elite's.
                go.GetComponent<UpdateKillStatOnDeath>().Set("_isElite", true);
                // Raises each meta resource's chance from 0.01 to 0.25.
                go.GetComponent<SpawnMetaDropOnDeath>().Set("_data", MetaDrops(0.25f));
                // A chest at chance 1, alongside the EXP and meta drops every enemy has.
                go.Add<SpawnRandomDropOnDeath>(("_data", new List<LuckDropData> { LuckDrop(EDropType.Treasure, 1, 1, 1f) }));
                respawn = go.Add<RespawnPostBoss>();   // an elite that a boss fight clears comes back after it
            }));
            // Points the stored respawn component at the elite's own pool, now that Add has
            // registered it.
            respawn.Set("_objectToRespawn", Enemies["EliteImp"]);
            // A ranged enemy that fires the shared EnemyShot from its own position, up to 8 away,
            // with weapon damage 5, and is animated through its Pivot.
            Add("FlappySpeaker", EnemyPrefab<EnemyRanged>("FlappySpeaker", 8f, 2f, EMovementPattern.MoveToTarget, (go, e) =>
                e.Set("_projectileToFire", EnemyShot).Set("_weaponStats", WeaponStats(go, 5f)).Set("_spawnPoint", go.transform)
                 .Set("_enemyAnimation", Animation(go)).Set("_attackRange", 8f), EEnemyType.FlappySpeaker));
            // Zigzags toward its target at speed 3 and attacks with the contact aura that
            // EnemyPrefab put on its "Contact" child.
            Add("GuitarCase", EnemyPrefab<EnemyZigZag>("GuitarCase", 12f, 3f, EMovementPattern.ZigZagToTarget, (go, e) =>
                e.Set("_attack", go.GetComponentInChildren<AuraEnemy>()).Set("_animation", Animation(go)), EEnemyType.GuitarCase));
            // The kamikaze enemy. A player entering its radius-3 "Activation" trigger sets it off,
            // and it spawns EnemyBlast with weapon damage 10.
            Add("Maggy", EnemyPrefab<KamikazeEnemy>("Maggy", 6f, 2.5f, EMovementPattern.MoveToTarget, (go, e) =>
            {
                // A separate child keeps this wide trigger apart from the 0.6 contact trigger, so
                // each checks its own radius.
                var range = go.Child("Activation");
                range.Add<CircleCollider2D>(("m_IsTrigger", true), ("m_Radius", 3f));
                go.Add<SetEnabledInPool>(("_target", range), ("_earlyInitialize", true));   // its range is off while it waits in the pool
                e.Set("_animation", Animation(go)).Set("_damageReference", EnemyBlast).Set("_weaponStats", WeaponStats(go, 10f))
                 .Set("_activationCondition", range.Add<EventCollider>(("_interactingLayers", (LayerMask)WorldLayers.Mask(WorldLayers.Player))));
            }, EEnemyType.Maggy));
            // Built like Animation() but with DrumSnailAnimation. The snail fires EnemyShot with
            // damage 5 and is the slowest enemy (1.5).
            Add("DrumSnail", EnemyPrefab<DrumSnailEnemy>("DrumSnail", 20f, 1.5f, EMovementPattern.MoveToTarget, (go, e) =>
            {
                var art = go.transform.Find("Pivot").gameObject;
                art.Add<Animator>();
                e.Set("_animation", art.Add<DrumSnailAnimation>(("_enemyMovement", go.GetComponent<EnemyMovement>()))).Set("_damageReference", EnemyShot).Set("_weaponStats", WeaponStats(go, 5f));
            }, EEnemyType.DrumSnail));
            // Not an EnemyPrefab: a projectile on the player layer that hits the enemy mask. It is
            // summoned by the Infected status rather than by any wave, though it is still pooled
            // through Add with 8.
            Add("Spegg", Host.Make.Prefab("Spegg", go =>
            {
                go.layer = WorldLayers.Player;
                go.Add<ManuallyInitialized>(("_collectManualInitializes", true));
                // The trigger goes through Skills.Hit, as with the enemy shot, so its collider
                // follows the pooled state.
                Skills.Hit(go).Add<CircleCollider2D>(("m_IsTrigger", true), ("m_Radius", 0.3f));   // off while it waits in its pool
                var sprite = go.Add<SpriteRenderer>(("m_Sprite", Host.Make.Blank));
                go.Add<Animator>();
                go.Add<SpeggProjectile>(("_enemyLayer", (LayerMask)WorldLayers.Mask(WorldLayers.Enemy)), ("_manuallyInitialized", go.GetComponent<ManuallyInitialized>()),
                    ("_animator", go.GetComponent<Animator>()), ("_spriteRenderer", sprite), ("_fallbackStats", WeaponStats(go, 5f)));
            }));
            ((InfectedStatusEffectSco)Statuses.Find(s => s is InfectedStatusEffectSco)).Set("_summonToSpawn", Enemies["Spegg"]);
        }
        #endregion

        #region Waves (job 28)
        /// <summary>
        /// Looks the pool up by enemy name, so an unknown name throws here while the waves are
        /// built. The weight defaults to 1.
        /// </summary>
        static EnemySpawn Spawn(string enemy, float chance = 1f) => new EnemySpawn { RelativeSpawnChance = chance, PooledEnemy = Enemies[enemy] };

        /// <summary>
        /// Three periods of 30, 60 and 600 seconds. Each one raises the minimum enemy count (3, 8,
        /// 15) and shortens the spawn interval (2, 1.5, 1).
        /// </summary>
        static void MakeWaves()
        {
            // Every spawn lands 12 from the player within a radius of 3. Rate type and amount vary
            // per wave.
            SpawnData Data(ESpawnRateType rate, float amount, params EnemySpawn[] enemies) => new SpawnData
            {
                SpawnRateType = rate, Enemies = new List<EnemySpawn>(enemies), AmountOfSpawns = amount, SpawnType = ESpawnType.DistanceFromPlayer,
                SpawnDistance = 12f, SpawnAreaRadius = 3f,
            };
            // In the later periods the weights sum to 1. For example, in the last period Imp has
            // 0.3, Flappy Speaker and Guitar Case 0.2 each, and Maggy and Drum Snail 0.15 each.
            // The first period only spawns Imps, plus a burst of 4 Guitar Cases at 10 and an elite
            // at 20.
            Waves = new List<EnemySpawnPeriod>
            {
                new EnemySpawnPeriod { WaveDuration = 30f, MinimalEnemyCount = 3, SpawnInterval = 2f,
                    WaveSpawnData = Data(ESpawnRateType.SpawnsPerSecond, 1, Spawn("Imp")),
                    Events = new List<SpawnData> { With(Data(ESpawnRateType.SpawnsPerBurst, 4, Spawn("GuitarCase")), 10f), With(Data(ESpawnRateType.SpawnsPerBurst, 1, Spawn("EliteImp")), 20f) } },
                new EnemySpawnPeriod { WaveDuration = 60f, MinimalEnemyCount = 8, SpawnInterval = 1.5f,
                    WaveSpawnData = Data(ESpawnRateType.SpawnsPerBurst, 2, Spawn("Imp", 0.4f), Spawn("FlappySpeaker", 0.2f), Spawn("GuitarCase", 0.2f), Spawn("Maggy", 0.1f), Spawn("DrumSnail", 0.1f)),
                    Events = new List<SpawnData> { With(Data(ESpawnRateType.SpawnsPerBurst, 1, Spawn("EliteImp")), 30f) } },
                new EnemySpawnPeriod { WaveDuration = 600f, MinimalEnemyCount = 15, SpawnInterval = 1f,
                    WaveSpawnData = Data(ESpawnRateType.SpawnsPerBurst, 3, Spawn("Imp", 0.3f), Spawn("FlappySpeaker", 0.2f), Spawn("GuitarCase", 0.2f), Spawn("Maggy", 0.15f), Spawn("DrumSnail", 0.15f)),
                    Events = new List<SpawnData> { With(Data(ESpawnRateType.SpawnsPerBurst, 1, Spawn("EliteImp")), 60f) } },
            };
        }

        /// <summary>
        /// Sets the time on the same object and returns it. Each Data call builds a new SpawnData,
        /// so no two events share one.
        /// </summary>
        static SpawnData With(SpawnData data, float time) { data.SpawnTime = time; return data; }
        #endregion

        #region Chunks, breakables and constructions (jobs 7, 8, 38, 39)
        /// <summary>A pooled breakable: the MultiBreakable root places itself on the spawn point and sets up its breakable parts.</summary>
        static GameObject BreakablePrefab(string name, int parts) => Host.Make.Prefab(name, go =>
        {
            // The root holds no collider or health; only its parts can be hit.
            go.Add<ManuallyInitialized>(("_collectManualInitializes", true));
            var linked = new List<Breakable>();
            // Parts are 0.8 apart along x, the width of their boxes, so three parts sit touching
            // at x 0, 0.8 and 1.6.
            for (int i = 0; i < parts; i++)
            {
                var part = go.Child("Part " + i);
                // Put on the enemy layer so the same hit masks that strike enemies strike
                // breakables.
                part.layer = WorldLayers.Enemy;
                part.transform.localPosition = new Vector3(i * 0.8f, 0, 0);
                // Each part has 5 health, independent of the others.
                var stats = part.Add<CharacterStats>(("_baseStats", Stats((ECharacterStatType.MaxHealth, 5f))));
                part.Add<BoxCollider2D>(("m_Size", new Vector2(0.8f, 0.8f)));
                var sprite = part.Add<SpriteRenderer>(("m_Sprite", Host.Make.Blank));
                part.Add<Health>(("_linkedStats", stats), ("_renderers", new List<SpriteRenderer> { sprite }), ("_linkedParent", part.transform));
                // Every part drops 1 to 3 small coins when broken.
                part.Add<SpawnIntDropOnDeath>(("_data", IntDrop(EDropType.CurrencySmall, 1, 3)));
                // Written through Data because DropData has no default constructor; chance 0.1.
                part.Add<SpawnDropOnDeath>(("_data", Data<DropData>(("DropType", EDropType.HealthPercentage), ("_chance", 0.1f),
                    ("_minPositionOffset", Vector2.zero), ("_maxPositionOffset", Vector2.zero))));   // now and then a health pack
                // The same sprite renderer is shared with Health and swapped between whole and
                // broken.
                linked.Add(part.Add<Breakable>(("_renderer", sprite), ("_completeSprite", Host.Make.Blank), ("_brokenSprite", Host.Make.Blank)));
            }
            // The root gets every part in creation order.
            go.Add<MultiBreakable>(("_linkedBreakables", linked));
        });

        static GameObject ConstructionPrefab(string name, EConstructionCategory category, Action<GameObject> effect) => Host.Make.Prefab(name, go =>
        {
            // Constructions sit on their own world-object layer, not the enemy or pickup layers.
            go.layer = WorldLayers.WorldObjects;
            go.Add<ManuallyInitialized>(("_collectManualInitializes", true));
            go.Add<CanvasGroup>();
            // Fades the CanvasGroup added above while pooled, which hides the name label.
            go.Add<AlphalessWhenWaitingInPool>();   // its name label is unseen while it waits in the pool
            var sprite = go.Add<SpriteRenderer>(("m_Sprite", Host.Make.Blank));
            // Interaction needs the hero within 2, while the description shows from 5. Both use
            // the player-only mask below.
            var range = go.Child("InteractRange");
            range.Add<CircleCollider2D>(("m_IsTrigger", true), ("m_Radius", 2f));
            var display = go.Child("DisplayRange");
            display.Add<CircleCollider2D>(("m_IsTrigger", true), ("m_Radius", 5f));
            var mask = (LayerMask)WorldLayers.Mask(WorldLayers.Player);
            // UI children need a RectTransform, so it is given when the child is made.
            var canvas = go.Child("Canvas", typeof(RectTransform));
            canvas.Add<Canvas>();
            var label = canvas.Child("Name", typeof(RectTransform));
            label.Add<TMPro.TextMeshProUGUI>();
            // The fading text is wired to the label's own TextMeshPro and RectTransform.
            var text = label.Add<FadeInAndOutUIText>(("_text", label.GetComponent<TMPro.TextMeshProUGUI>()), ("_rectTransform", label.GetComponent<RectTransform>()));
            // Localized keys come from the name. For example, "Shrine" reads "World/Shrine" and
            // "World/ShrineResponse".
            go.Add<InteractableConstruction>(("_constructionCategory", category),
                ("_interactableName", new I2.Loc.LocalizedString("World/" + name)), ("_interactableResponse", new I2.Loc.LocalizedString("World/" + name + "Response")),
                ("_interactableVisuals", new List<InteractableVisual> { new InteractableVisual { Renderer = sprite, InteractableSprite = Host.Make.Blank, NonInteractableSprite = Host.Make.Blank } }),
                ("_interactionCollider", range.Add<EventCollider>(("_interactingLayers", mask))),
                ("_descriptionCollider", display.Add<EventCollider>(("_interactingLayers", mask))),
                ("_textOnOwnedCanvas", text));
            // Reads ConstructionGlow and ConstructionBurst, so MakeVFX must have run first.
            go.Add<PlayFXOnSpawnInteractable>(("_onActivateVFX", ConstructionGlow), ("_linkedScaleAndPosition", go.transform));
            go.Add<PlayFxOnInteract>(("_onActivateVFX", ConstructionBurst), ("_linkedScaleAndPosition", go.transform));
            // Effect runs last, so its component is added after the interactable it works beside.
            effect(go);
        });

        /// <summary>
        /// Builds the breakables and constructions first, then the chunk.
        /// </summary>
        static void MakeChunks()
        {
            // Both pools use the same builder. The crate has one part (pool 20), the barrels three
            // (pool 10).
            Breakable = Host.Make.Poolable("World/Breakable/Crate", BreakablePrefab("Crate", 1), 20);
            MultiBreakable = Host.Make.Poolable("World/Breakable/Barrels", BreakablePrefab("Barrels", 3), 10);

            // Three 10-point additive buffs (damage, speed, luck), each with a duration of 0
            // beats. The basic shrine makes its own window reference; the variants share the one
            // below.
            Shrine = Host.Make.Poolable("World/Construction/Shrine", ConstructionPrefab("Shrine", EConstructionCategory.Shrine, go => go.Add<BuffSelectionOnInteract>(
                ("_interactionBuffs", new List<InteractionBuff> { MakeBuff(ECharacterStatType.Damage, 10f, 0f), MakeBuff(ECharacterStatType.MovementSpeed, 10f, 0f), MakeBuff(ECharacterStatType.Luck, 10f, 0f) }),
                ("_selectionWindow", new UnityEngine.AddressableAssets.AssetReferenceGameObject(ShrineWindowKey)))), 5);
            // One reference object shared by the three shrine variants.
            var window = new UnityEngine.AddressableAssets.AssetReferenceGameObject(ShrineWindowKey);
            // Damage +20 and luck +20, each costing 10 health, plus a third choice that grants 50
            // currency. Paid also gives that choice the same 10-health cost.
            PaymentShrine = Host.Make.Poolable("World/Construction/PaymentShrine", ConstructionPrefab("PaymentShrine", EConstructionCategory.Shrine, go => go.Add<PaymentBuffSelectionOnInteract>(
                ("_interactionBuffs", new List<InteractionBuff> { Paid(MakeBuff<PaymentInteractionBuff>(ECharacterStatType.Damage, 20f, 0f)),
                    Paid(MakeBuff<PaymentInteractionBuff>(ECharacterStatType.Luck, 20f, 0f)), Paid(new PaymentInteractionBuff().Set("_currencyRewarded", 50)) }),
                ("_selectionWindow", window))), 5);
            // one of the small buffs at random, beside the big timed one (the last)
            ChanceShrine = Host.Make.Poolable("World/Construction/ChanceShrine", ConstructionPrefab("ChanceShrine", EConstructionCategory.Shrine, go => go.Add<ChanceBuffSelectionOnInteract>(
                ("_interactionBuffs", new List<InteractionBuff> { MakeBuff(ECharacterStatType.Damage, 10f, 0f), MakeBuff(ECharacterStatType.Luck, 10f, 0f),
                    MakeBuff(ECharacterStatType.MaxHealth, 10f, 0f), MakeBuff(ECharacterStatType.Damage, 30f, 32f) }),
                ("_selectionWindow", window))), 5);
            // Each choice first slows for 4 beats, then raises its stat (damage, luck or max
            // health) by 20 for 8 beats.
            DelayedShrine = Host.Make.Poolable("World/Construction/DelayedShrine", ConstructionPrefab("DelayedShrine", EConstructionCategory.Shrine, go => go.Add<DelayedBuffSelectionOnInteract>(
                ("_interactionBuffs", new List<InteractionBuff> { SlowFirst(ECharacterStatType.Damage), SlowFirst(ECharacterStatType.Luck), SlowFirst(ECharacterStatType.MaxHealth) }),
                ("_selectionWindow", window))), 5);
            // The altar grants +20 movement speed for 8 beats straight away, with no selection
            // window.
            Altar = Host.Make.Poolable("World/Construction/Altar", ConstructionPrefab("Altar", EConstructionCategory.Altar, go => go.Add<InstantBuffOnInteract>(
                ("_interactionBuff", MakeBuff(ECharacterStatType.MovementSpeed, 20f, 8f)))), 5);
            // Heal and magnet constructions take no settings beyond their category.
            HealConstruction = Host.Make.Poolable("World/Construction/Well", ConstructionPrefab("Well", EConstructionCategory.SmallConstruction, go => go.Add<HealOnInteract>()), 5);
            MagnetConstruction = Host.Make.Poolable("World/Construction/Lodestone", ConstructionPrefab("Lodestone", EConstructionCategory.SmallConstruction, go => go.Add<MagnetOnInteract>()), 5);

            // A chunk prefab with a pool of 12. The manager lays chunks out 3 by 3.
            Chunk = Host.Make.Poolable("World/Chunk/Meadow", Host.Make.Prefab("Meadow", go =>
            {
                go.layer = WorldLayers.Chunk;
                go.Add<ManuallyInitialized>(("_collectManualInitializes", true));
                // The trigger matches ChunkManager's chunk length and height, so a chunk's area is
                // the size the manager uses to place chunks.
                go.Add<BoxCollider2D>(("m_IsTrigger", true), ("m_Size", new Vector2(ChunkManager._chunkLength, ChunkManager._chunkHeight)));
                var points = new List<ConstructionPoint>();
                var categories = new[] { EConstructionCategory.Shrine, EConstructionCategory.Altar, EConstructionCategory.SmallConstruction };
                // Nine points on a 3×3 grid 30 apart. x = -30 + 30·(i % 3) and y = -23 + 30·(i /
                // 3). For example, i = 4 gives (0, 7). The category also follows i % 3, so the
                // left column is shrines, the middle altars and the right small constructions.
                for (int i = 0; i < 9; i++)
                {
                    var p = go.Child("Construction " + i);
                    p.transform.localPosition = new Vector3(-30 + 30 * (i % 3), -30 + 30 * (i / 3) + 7, 0);
                    points.Add(new ConstructionPoint { Category = categories[i % 3], ConstructionPosition = p.transform });
                }
                var breakables = new List<Transform>();
                // Twelve points 6 apart from x = -33 (i = 0) to x = 33 (i = 11), alternating
                // between y = 4 and y = -4.
                for (int i = 0; i < 12; i++)
                {
                    var p = go.Child("Breakable " + i);
                    p.transform.localPosition = new Vector3(-33 + 6 * i, (i % 2 == 0 ? 4 : -4), 0);
                    breakables.Add(p.transform);
                }
                // The one environment parent handed to ChunkController.
                var props = go.Child("Environment");
                var tree = props.Child("Tree");
                tree.transform.localPosition = new Vector3(0, 12, 0);
                var crown = tree.Add<SpriteRenderer>(("m_Sprite", Host.Make.Blank));
                tree.Add<BoxCollider2D>(("m_IsTrigger", true), ("m_Size", new Vector2(4, 6)));
                // Fades the tree's crown while something is inside its 4×6 trigger.
                tree.Add<EnvironmentObjectFader>(("_spriteRenderers", new List<SpriteRenderer> { crown }));
                var lamp = props.Child("Lamp");
                lamp.transform.localPosition = new Vector3(0, -12, 0);
                lamp.Add<CircleCollider2D>(("m_IsTrigger", true), ("m_Radius", 3f));
                var glow = lamp.Child("Glow");
                glow.Add<SpriteRenderer>(("m_Sprite", Host.Make.Blank));
                // Starts off. The lamp's radius-3 trigger enables it while the player is inside
                // and nothing is disabled.
                glow.SetActive(false);
                lamp.Add<ActivateObjectWhileInside>(("_objectsToEnable", new List<GameObject> { glow }), ("_objectsToDisable", new List<GameObject>()),
                    ("_layerMask", (LayerMask)WorldLayers.Mask(WorldLayers.Player)));
                // On every beat the tree swells, the lamp's light brightens and the flowers fade.
                var rise = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
                var fall = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));
                // Scales the tree to 1.2 in x and y on each beat, leaving z at 1.
                tree.Add<ScaleWithBeatTween>(("_scaleTarget", tree.transform), ("_onBeatScale", new Vector3(1.2f, 1.2f, 1f)), ("_inCurve", rise), ("_outCurve", fall));
                // A separate "Light" child holds the URP 2D light.
                var light = lamp.Child("Light").Add<UnityEngine.Rendering.Universal.Light2D>();
                // Raises the light's intensity to 2 on each beat, always on the beat because
                // random timing is off.
                light.gameObject.Add<LightIntensityWithBeatTween>(("_lightTarget", light), ("_onBeatIntensity", 2f), ("_randomSwitchTiming", false),
                    ("_tweenInCurve", rise), ("_tweenOutCurve", fall));
                // Offset by (2, -2) inside the environment parent.
                var flowers = props.Child("Flowers").Add<SpriteRenderer>(("m_Sprite", Host.Make.Blank));
                flowers.transform.localPosition = new Vector3(2, -2, 0);
                // Drops the flowers to 0.4 transparency on each beat.
                flowers.gameObject.Add<TransparencyWithBeatTween>(("_spriteTarget", flowers), ("_onBeatTransparency", 0.4f), ("_randomSwitchTiming", false),
                    ("_tweenInCurve", rise), ("_tweenOutCurve", fall));
                // Chunks activate only for the player layer and get the construction points,
                // breakable points and environment parent built above.
                go.Add<ChunkController>(("_chunkActivationLayer", (LayerMask)WorldLayers.Mask(WorldLayers.Player)), ("_constructionSpawnPoints", points),
                    ("_breakableSpawnPoints", breakables), ("_environmentParents", new List<Transform> { props.transform }));
            }), 12);
        }

        /// <summary>The addressable key of the Shrine window ("ui" registers it).</summary>
        public const string ShrineWindowKey = "UI/Shrine";

        /// <summary>
        /// The plain-buff form of the generic builder below.
        /// </summary>
        static InteractionBuff MakeBuff(ECharacterStatType stat, float amount, float beats) => MakeBuff<InteractionBuff>(stat, amount, beats);

        /// <summary>
        /// One additive change to a single stat, with a duration in beats; the shrines pass 0 and
        /// the altar 8.
        /// </summary>
        static T MakeBuff<T>(ECharacterStatType stat, float amount, float beats) where T : InteractionBuff, new() => new T()
            .Set("_buffChanges", new Dictionary<ECharacterStatType, BaseStatUpgrade> { [stat] = new BaseStatUpgrade(EValueScalingMethod.Additive, amount) })
            .Set("_duration", new BeatSecondVariable(beats, true));

        /// <summary>
        /// Registers the English text, then returns a reference to the term. Paid and SlowFirst
        /// call this for every buff, so the same term is added again with the same text.
        /// </summary>
        static I2.Loc.LocalizedString Term(string term, string text)
        {
            Localization.AddTerm("en", term, text);
            return new I2.Loc.LocalizedString(term);
        }

        /// <summary>A payment shrine's buff: it costs 10 health.</summary>
        static PaymentInteractionBuff Paid(PaymentInteractionBuff buff) => buff.Set("_healthSpent", 10)
            .Set("_healthCostString", Term("World/Shrine/HealthCost", "{0} health")).Set("_currencyCostString", Term("World/Shrine/CurrencyCost", "{0} coins"));

        /// <summary>A delayed shrine's buff: 2 less speed for 4 beats, then 20 more of the stat for 8 beats.</summary>
        static InteractionDebuffIntoBuff SlowFirst(ECharacterStatType stat) => MakeBuff<InteractionDebuffIntoBuff>(stat, 20f, 8f)
            .Set("_debuffChanges", new Dictionary<ECharacterStatType, BaseStatUpgrade> { [ECharacterStatType.MovementSpeed] = new BaseStatUpgrade(EValueScalingMethod.Additive, -2f) })
            .Set("_debuffDuration", new BeatSecondVariable(4f, true)).Set("_buffDebuffSeparationString", Term("World/Shrine/DebuffThenBuff", "{0}, then {1}"));
        #endregion
    }

    public static partial class Scenes
    {
        /// <summary>
        /// Builds the world assets before anything below reads World's static members.
        /// </summary>
        static partial void AddGameContent(Rig rig)
        {
            World.Make();
            // The run's camera looks down at a tilt: the chunk grid stretches by 1/sin(tilt) and movement follows it.
            // It stands 10 below the floor, so its view's centre meets the floor 10 / tan(30) above it: the offset puts the hero there.
            rig.Camera.Set("_rotation", 30f).Set("_offset", new Vector3(0, -17.32f, 0));
            // One root object holds the statuses, spawners, pools and chunk manager.
            var root = new GameObject("World");
            // Copies the list, so the scene's component does not share World's list, though the
            // assets themselves are the same.
            root.Add<StatusCollection>(("_statusEffects", new List<StatusEffectSco>(World.Statuses)));
            // The drop spawner gets a copy of the map keyed by drop type.
            root.Child("DropSpawner").Add<DropSpawner>(("_dropReferences", new Dictionary<EDropType, PoolableObjectReference>(World.Drops)));
            // The identity function keeps each difficulty's 0.25 upgrade unchanged for the spawn
            // modifiers.
            root.Child("EnemySpawner").Add<EnemySpawner>(("_spawnPeriods", new List<EnemySpawnPeriod>(World.Waves)))
                .gameObject.Add<SpawnerDifficultyModifiers>(("_enemySpawnModifiers", World.PerDifficulty(d => d)));   // and a quarter more enemies
            var pools = new List<PoolableObjectReference> { World.EnemyPuff };   // the first pool waits where the hero starts (ActivePool's offset 0): an effect, not enemies
            // Enemy pools follow the puff in Enemies' enumeration order, Spegg included.
            pools.AddRange(World.Enemies.Values);
            // Then every drop pool.
            pools.AddRange(World.Drops.Values);
            // Then the chunk, breakables, enemy shot and blast, and the four base constructions.
            pools.AddRange(new[] { World.Chunk, World.Breakable, World.MultiBreakable, World.EnemyShot, World.EnemyBlast, World.Shrine, World.Altar, World.HealConstruction, World.MagnetConstruction });
            // The shrine variants are listed with the pools as well as with the chunk manager
            // below.
            pools.AddRange(new[] { World.PaymentShrine, World.ChanceShrine, World.DelayedShrine });
            // The remaining event effects; EnemyPuff is already first.
            pools.AddRange(new[] { World.ConstructionGlow, World.ConstructionBurst, World.BlastSmoke, World.BlastEmbers });
            // The level pool updater gets the whole list.
            root.Child("LevelPools").Add<LevelPoolUpdater>(("_poolObjectReferences", pools));
            // A 3×3 chunk grid. The four shrine types share one list and the two small
            // constructions another, and no spawnables are tied to unlocks.
            root.Child("Chunks").Add<ChunkManager>(("_chunkReferences", new List<PoolableObjectReference> { World.Chunk }),
                ("_constructions", new List<PoolableObjectReference> { World.HealConstruction, World.MagnetConstruction }),
                ("_altars", new List<PoolableObjectReference> { World.Altar }),
                ("_shrines", new List<PoolableObjectReference> { World.Shrine, World.PaymentShrine, World.ChanceShrine, World.DelayedShrine }),
                ("_breakables", new List<PoolableObjectReference> { World.Breakable, World.MultiBreakable }),
                ("_unlockableSpawnables", new Dictionary<int, Dictionary<EChunkSpawnables, PoolableObjectReference>>()),
                ("_chunkRows", 3), ("_chunkCollumns", 3));
        }
    }
}
