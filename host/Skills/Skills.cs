// The skills of a run, as the editor holds them: one SinSCO per sin (and the Devil) with its WeaponSO and PassiveSco
// assets, each pointing at an addressable skill prefab (the game's PlayerActive / PlayerPassive subclass with its
// InitialStats, grid buffs and rarity upgrades) and at the pooled damage payloads those skills fire.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using StandIn;
using UnityEngine;
using L = I2.Loc.LocalizedString;
using W = EWeaponStatType;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Scenes.Register calls this after MakePlayerAssets and before it registers GameData as an
        /// addressable asset. The sin pools are therefore filled before the GameData asset is
        /// published to the scenes.
        /// </summary>
        static partial void AddSkills(GameData gameData) => Skills.Build(gameData);
    }

    /// <summary>
    /// Builds every skill through static state that the builder methods share. Sin sets _sin and
    /// _current before it runs a sin's fill action. Each Weapon, Ability or Passive call then
    /// appends its asset to _current. Payload records each prefab it makes in _payloads. Credit,
    /// run at the end of each skill prefab's build, stamps those payloads with that skill's type.
    /// The order of calls therefore decides which payloads belong to which skill.
    /// </summary>
    public static class Skills
    {
        /// <summary>The physics layer the weapons aim at (enemies and breakables belong on it).</summary>
        public const string EnemyLayerName = "Enemy";
        /// <summary>
        /// The fallback for when the project has no layer named "Enemy": Build then names this
        /// layer "Enemy" and aims at it.
        /// </summary>
        public const int DefaultEnemyLayer = 8;
        /// <summary>
        /// Resolved again on each Build, so the mask follows whatever layer the project gives the
        /// name to.
        /// </summary>
        public static int EnemyLayer { get; private set; } = DefaultEnemyLayer;
        /// <summary>
        /// A single-bit layer mask, e.g. layer 8 gives 1 &lt;&lt; 8 = 256. It is cast to LayerMask
        /// for every _targetLayer and _enemyLayer set below.
        /// </summary>
        public static int EnemyMask => 1 << EnemyLayer;
        /// <summary>The layer of the skills' payloads: the project's collision matrix keeps it off the hero's layer, so what they touch is never the hero.</summary>
        public const int PlayerDamageLayer = 13;

        /// <summary>Every WeaponSO and PassiveSco built, by skill name.</summary>
        public static readonly Dictionary<string, WeaponSO> Weapons = new();
        /// <summary>
        /// Keyed by skill name and assigned with the indexer, so a second skill with the same name
        /// replaces the first entry. Build empties both dictionaries first.
        /// </summary>
        public static readonly Dictionary<string, PassiveSco> Passives = new();

        /// <summary>
        /// The rarities ByRarity fills, in this order. Every per-rarity table built here has
        /// exactly these seven keys.
        /// </summary>
        static readonly ERarity[] Rarities = { ERarity.Common, ERarity.Uncommon, ERarity.Rare, ERarity.Epic, ERarity.Mythic, ERarity.Legendary, ERarity.Demonic };
        /// <summary>
        /// The sin being built; it forms the middle part of each skill's addressable key, e.g.
        /// "Skills/Lust/Laser".
        /// </summary>
        static ESin _sin;
        /// <summary>
        /// The SinSCO that Active and Passive append to. Sin assigns it before running fill, so
        /// those builders must only be called from inside a sin's fill action.
        /// </summary>
        static SinSCO _current;
        /// <summary>The payloads made since the last skill was built: that skill's damage.</summary>
        static readonly List<GameObject> _payloads = new();

        /// <summary>
        /// The name registries are cleared and the layers set up before any prefab is made, because
        /// every payload and skill reads EnemyMask while it is built. SinPool is appended to, not
        /// replaced.
        /// </summary>
        public static void Build(GameData gameData)
        {
            Weapons.Clear();
            Passives.Clear();
            // NameToLayer returns -1 for an unknown name. In that case the default layer is both
            // assigned and given the name, so later lookups by name find it.
            EnemyLayer = LayerMask.NameToLayer(EnemyLayerName);
            if (EnemyLayer < 0) LayerMask.SetLayerName(EnemyLayer = DefaultEnemyLayer, EnemyLayerName);
            // The payload prefabs are put on this layer, and the next line turns off its contacts
            // with the player layer.
            LayerMask.SetLayerName(PlayerDamageLayer, "PlayerDamage");
            Physics2D.IgnoreLayerCollision(PlayerDamageLayer, PlayerLayers.Player);
            // Scenes.Register creates the list when it makes GameData itself. A GameData from
            // MakePlayerAssets may come without one.
            gameData.SinPool ??= new List<SinSCO>();

            // Each Sin call runs its whole fill action before returning, so the SinSCO added here
            // already holds all its weapons and passives. The pool order is the order of these
            // lines.
            gameData.SinPool.Add(Sin(ESin.Lust, Lust));
            gameData.SinPool.Add(Sin(ESin.Envy, Envy));
            gameData.SinPool.Add(Sin(ESin.Gluttony, Gluttony));
            gameData.SinPool.Add(Sin(ESin.Wrath, Wrath));
            gameData.SinPool.Add(Sin(ESin.Greed, Greed));
            gameData.SinPool.Add(Sin(ESin.Sloth, Sloth));
            gameData.SinPool.Add(Sin(ESin.Pride, Pride));
            // The Devil's skills go into DevilPool alone, not into SinPool.
            gameData.DevilPool = Sin(ESin.Devil, Devil);
        }

        // ---------------------------------------------------------------- the sins

        static void Lust()
        {
            // The payload argument is built before Weapon runs, so it already sits in _payloads
            // when this skill's Credit stamps it. The 0.5 × 8 box becomes the beam's trigger
            // collider.
            Weapon<PlayerWeaponRedPhosphorus>("Red Phosphorus", EPlayerWeaponType.RedPhosphorus, EPlayerWeaponTags.Weapon | EPlayerWeaponTags.Piercing,
                Stats((W.Damage, 6), (W.Lifetime, 1), (W.Area, 1), (W.HitInterval, 0.5f), (W.CritChance, 5), (W.CritDamage, 1.5f)),
                Payload<Beam>("Beam", box: new Vector2(0.5f, 8)));
            // The payload is a long, thin box collider of 0.5 × 10.
            Weapon<PlayerWeaponLaser>("Laser", EPlayerWeaponType.Laser, EPlayerWeaponTags.Weapon | EPlayerWeaponTags.Ranged | EPlayerWeaponTags.Piercing,
                Stats((W.Damage, 8), (W.Lifetime, 1), (W.Area, 1), (W.CritChance, 5), (W.CritDamage, 1.5f)),
                Payload<Laser>("Laser", box: new Vector2(0.5f, 10)));
            // Besides the Damage upgrade that Weapon adds to every weapon, this gets a per-level
            // one. Upgrades(W.Damage, 0, 1) uses step 0 and common 1, so each rarity gets 1 + 0 ×
            // (rank − 1) = 1.
            Weapon<PlayerWeaponHolySword>("Holy Sword", EPlayerWeaponType.SledgehammerJustice, EPlayerWeaponTags.Weapon | EPlayerWeaponTags.Melee,
                Stats((W.Damage, 12), (W.Lifetime, 1), (W.Area, 1.5f), (W.Knockback, 2), (W.CritChance, 10), (W.CritDamage, 2)),
                Payload<HolySword>("Holy Sword", box: new Vector2(1, 3)), (w, go) =>
                    w.AddUpgrade(go.Add<WeaponBuffByLevel>(("_target", go.GetComponent<InitialStats>()), ("_displayHeader", Term("Per level")), ("_statUpgrades", Upgrades(W.Damage, 0, 1))))); // +1 damage each level-up
            // The previewed zone is made inside the passive's prefab build, before Credit, so its
            // damage is credited to Pheromones.
            Passive<PheromonesPassive>("Pheromones", EPlayerPassiveType.Pheromones, (p, _) => p.Set("_damageReference", Previewed<PreviewedAOEForSetTime>("Pheromones Zone")));
            Passive<ScramPassive>("Scram", EPlayerPassiveType.Scram, (p, _) => p.Set("_damageReference", Previewed<PreviewedAOE>("Scram Blast")));
            // No payload is made here, so Credit finds _payloads empty and stamps nothing.
            Passive<LikeAVillainPassive>("Like A Villain", EPlayerPassiveType.LikeAVillain, (p, _) => p.Set("_tag", EPlayerWeaponTags.Weapon).Set("_header", Term("Like A Villain")));
        }

        static void Envy()
        {
            // StatusTypes is stored as the enum cast to int and then held as a float stat.
            Weapon<PlayerProjectileWeapon>("Poison Tip", EPlayerWeaponType.PoisonTip, EPlayerWeaponTags.Weapon | EPlayerWeaponTags.Ranged | EPlayerWeaponTags.Poison,
                Stats((W.Damage, 7), (W.ProjectileCount, 2), (W.ProjectileSpeed, 12), (W.Lifetime, 4), (W.Area, 0.3f), (W.StatusTypes, (int)EStatusType.Poison), (W.StatusStacks, 1)),
                Projectile<StatusBoostedProjectile>("Poison Tip", p =>
                {
                    p.Set("_linkedStatus", EStatusType.Poison);
                    // The burst is built while the projectile prefab is being built, so it lands
                    // in _payloads before the projectile does. Both are credited to Poison Tip.
                    p.gameObject.Add<SpawnOnLifetimeEnded>(("_objectToSpawn", Explosion<DamageAOEWithKnockback>("Poison Burst")));
                }),
                (w, _) => w.Set("_sequenceType", EProjectileSequenceType.MouseFan).Set("_spawnType", EProjectileSpawnType.PlayerPos));
            // RetractableProjectile is given no targeting in a fill, so the Projectile helper sets
            // MoveInTargetDirection for it.
            Weapon<TwoFacedProjectileWeapon>("Two Faced", EPlayerWeaponType.TwoFaced, EPlayerWeaponTags.Weapon | EPlayerWeaponTags.Ranged,
                Stats((W.Damage, 6), (W.ProjectileCount, 1), (W.ProjectileSpeed, 10), (W.Lifetime, 4), (W.Area, 0.3f)),
                Projectile<RetractableProjectile>("Two Faced Blade"),
                (w, _) => w.Set("_sequenceType", EProjectileSequenceType.ShotgunFanMoveDirection).Set("_spawnType", EProjectileSpawnType.PlayerPos));
            // Explosion gives the strike a 0.5 radius circle trigger on a Hit child.
            Weapon<PlayerWeaponTargetedMortar>("Accurate Strike", EPlayerWeaponType.AccurateStrike, EPlayerWeaponTags.Weapon | EPlayerWeaponTags.AOE,
                Stats((W.Damage, 10), (W.ProjectileCount, 1), (W.Area, 1.5f), (W.Lifetime, 0.5f), (W.Knockback, 1)),
                Explosion<DamageAOEWithKnockback>("Accurate Strike"));
            Weapon<PlayerWeaponAura>("Expunge", EPlayerWeaponType.Expunge, EPlayerWeaponTags.Weapon | EPlayerWeaponTags.AOE | EPlayerWeaponTags.Poison,
                Stats((W.Damage, 5), (W.Area, 2), (W.Lifetime, 0.5f)),
                Explosion<StatusBurstArea>("Expunge", a => a.Set("_statusToBurst", EStatusType.Poison))); // poison is burst at once, as damage
            // The evade buff and the status applier are components on the passive's own prefab.
            // The passive holds references to them.
            Passive<AfterImagePassive>("Afterimage", EPlayerPassiveType.AfterImage, (p, go) =>
            {
                // The buff changes only MovementSpeed. It uses the BaseStatUpgrade with three
                // arguments; other stat upgrades here pass two.
                var evade = go.Add<BuffOnEvade>(("_linkedPassive", p), ("_buffChanges", new Dictionary<ECharacterStatType, BaseStatUpgrade> { [ECharacterStatType.MovementSpeed] = new BaseStatUpgrade(0, 1, 0.3f) }));
                p.Set("_evasionBuff", evade).Set("_statusApplier", go.Add<ApplyStatusEffect>());
            });
            // The spread area is a pooled Explosion, credited to Blight along with any other
            // payload made during this passive.
            Passive<BlightPassive>("Blight", EPlayerPassiveType.Blight, (p, _) => p.Set("_relatedStatus", EStatusType.Poison).Set("_pooledSpreadArea", Explosion<StatusSpreadArea>("Blight Spread")));
            Passive<PsychosocialPassive>("Psychosocial", EPlayerPassiveType.Psychosocial, (p, _) => p.Set("_relatedStatusType", EStatusType.Poison).Set("_displayHeader", Term("Psychosocial")));
        }

        static void Gluttony()
        {
            // Built before Regurgitate so it can be handed in as _projectileToSpawn. It stays in
            // _payloads until Regurgitate's Credit, so the crumbs' damage is also recorded as
            // Regurgitate's.
            var crumb = Projectile<Projectile>("Regurgitate Crumb");
            // ProjectilePierce 1 on the main shot. The crumb gets a pierce modification of
            // BaseStatUpgrade(-1, 1) and a damage modification of BaseStatUpgrade(0, 0.5f).
            Weapon<PlayerProjectileWeapon>("Regurgitate", EPlayerWeaponType.Regurgitate, EPlayerWeaponTags.Weapon | EPlayerWeaponTags.Ranged,
                Stats((W.Damage, 9), (W.ProjectileCount, 1), (W.ProjectileSpeed, 9), (W.Lifetime, 4), (W.Area, 0.4f), (W.ProjectilePierce, 1)),
                Projectile<SplittingProjectile>("Regurgitate", p => p.Set("_projectileToSpawn", crumb).Set("_spawnOffset", 0.5f)
                    .Set("_damageModification", new BaseStatUpgrade(0, 0.5f)).Set("_pierceModification", new BaseStatUpgrade(-1, 1))),
                (w, _) => w.Set("_sequenceType", EProjectileSequenceType.MouseFan).Set("_spawnType", EProjectileSpawnType.PlayerPos).Set("_spawnOffset", 1f));
            // ProjectileSpeed 0: the ball is held by RotateAroundPlayer and _parentToHero. Its 2
            // offset matches the weapon's _spawnOffset of 2.
            Weapon<PlayerProjectileWeapon>("Ball N Chain", EPlayerWeaponType.BallNChain, EPlayerWeaponTags.Weapon | EPlayerWeaponTags.Melee,
                Stats((W.Damage, 8), (W.ProjectileCount, 1), (W.ProjectileSpeed, 0), (W.Lifetime, 4), (W.Area, 0.5f), (W.Knockback, 2)),
                Projectile<CircleWithMeProjectile>("Ball N Chain", p => p.Set("_projectileToSpawn", Projectile<Projectile>("Ball N Chain Crumb")).Set("_targetingType", EProjectileTargeting.RotateAroundPlayer).Set("_rotationEuler", 720f).Set("_offset", 2f)),
                (w, _) => w.Set("_sequenceType", EProjectileSequenceType.SingleTargetGiven).Set("_spawnType", EProjectileSpawnType.SpawnAtOffsetTargetingGiven).Set("_spawnOffset", 2f).Set("_parentToHero", true));
            // Aura weapons take their damage from an Explosion payload plus the stats given here.
            Weapon<PlayerWeaponAura>("Thrash", EPlayerWeaponType.Thrash, EPlayerWeaponTags.Weapon | EPlayerWeaponTags.Melee | EPlayerWeaponTags.AOE,
                Stats((W.Damage, 5), (W.Area, 2), (W.Lifetime, 0.5f), (W.Knockback, 3), (W.CritDamage, 2)),
                Explosion<DamageAOEWithKnockback>("Thrash"), (w, go) =>
                {
                    // The VFX reference is also given to LevelPoolUpdater as its pooled object
                    // reference.
                    var burst = Scenes.PooledVFX("Skills/VFX/Thrash Burst", 0.5f);
                    go.Add<PlayFXOnSkillActivate>(("_onActivateVFX", burst));
                    go.Add<LevelPoolUpdater>(("_poolObjectReferences", new List<PoolableObjectReference> { burst }));
                });
            // Buff only sets the Around shape for SubWeaponBuff types, so this heal's 0.2 Area
            // buff covers the eight neighbour slots.
            Ability<HealDependingOnBuffsApplied>("Bigger Portions", EPlayerWeaponType.BiggerPortions, EPlayerWeaponTags.Ability | EPlayerWeaponTags.Healing,
                Stats((W.Healing, 1)), (a, go) => a.AddBuff(Buff<SubWeaponBuff>(go, EBuffType.Static, Around, (W.Area, 0.2f))));
            // Takes a ModifiedPreviewedAOE, so the blast gets a Preview child with a sprite, like
            // every Previewed payload.
            Passive<LimitlessHungerPassive>("Limitless Hunger", EPlayerPassiveType.LimitlessHunger, (p, _) => p.Set("_damageObject", Previewed<ModifiedPreviewedAOE>("Limitless Hunger Blast")));
            Passive<AppetiteForDestructionPassive>("Appetite For Destruction", EPlayerPassiveType.AppetiteForDestruction, (p, _) => p.Set("_displayHeader", Term("Appetite For Destruction")));
            // Only a localized header is set. The passive otherwise runs on the default stats and
            // Damage upgrade that Passive gives every passive.
            Passive<GluttonForPunishmentPassive>("Glutton For Punishment", EPlayerPassiveType.GluttonForPunishment, (p, _) => p.Set("_header", Term("Glutton For Punishment")));
        }

        static void Wrath()
        {
            // a tile previews for DeadWeightAttack's _spawnedDamageLifeTime, then strikes; the attack spawns them every HitInterval until
            // its lifetime, less the pre-explosion offset, runs out
            var shard = Previewed<PreviewedAOEForSetTime>("Dead Weight Tile", t => t.Set("_forcedLifeTime", new BeatSecondVariable(0.45f, false)));
            // _spawnRange is set on the weapon component after Active has added it, through the
            // fill action.
            Weapon<PlayerWeaponMortar>("Dead Weight", EPlayerWeaponType.DeadWeight, EPlayerWeaponTags.Weapon | EPlayerWeaponTags.AOE,
                Stats((W.Damage, 10), (W.ProjectileCount, 2), (W.Area, 1.5f), (W.Lifetime, 6), (W.HitInterval, 1)),
                Explosion<DeadWeightAttack>("Dead Weight", p => p.Set("_damageToSpawn", shard)), (w, _) => w.Set("_spawnRange", 4f));
            // the cone hurts what it touches until its IceQueenAttack ends it; 3 beats leave the breath one beat between wind-up and burst
            Weapon<PlayerWeaponMortar>("Ice Queen", EPlayerWeaponType.IceQueen, EPlayerWeaponTags.Weapon | EPlayerWeaponTags.AOE | EPlayerWeaponTags.Slow,
                Stats((W.Damage, 8), (W.ProjectileCount, 1), (W.Area, 1), (W.Lifetime, 3), (W.StatusTypes, (int)EStatusType.Frozen), (W.StatusStacks, 1)),
                Explosion<IceQueenAttack>("Ice Queen", p => p.Set("_coneAttack", Payload<DamageWithKnockbackOnTriggerEnter>("Ice Queen Cone", c => c.Set("_ignoreLifeTime", true)))), (w, _) => w.Set("_spawnRange", 4f));
            // clay figures stand around the hero; a main weapon note breaks one into a pushing burst and a shard flung away from the note,
            // which bursts again where it reaches the point it was flung at
            Weapon<PlayerWeaponMortar>("Clayman", EPlayerWeaponType.Clayman, EPlayerWeaponTags.Weapon | EPlayerWeaponTags.AOE,
                Stats((W.Damage, 12), (W.ProjectileCount, 1), (W.ProjectileSpeed, 10), (W.Area, 1.5f), (W.Lifetime, 2), (W.Knockback, 3)),
                Clayman(Explosion<KnockBackAOE>("Clayman Burst"), Projectile<Projectile>("Clayman Shard", p => p.Set("_destroyOnMaxPiercePassed", false).Set("_destroyOnTargetReached", true)
                    .gameObject.Add<SpawnOnTargetReached>(("_objectToSpawn", Explosion<DamageAOEWithKnockback>("Clayman Shard Burst"))))), (w, _) => w.Set("_spawnRange", 3f));
            // a gale about the hero that keeps pushing what is in it away for its set time
            Weapon<PlayerWeaponAura>("Blow Me Away", EPlayerWeaponType.BlowMeAway, EPlayerWeaponTags.Weapon | EPlayerWeaponTags.Melee | EPlayerWeaponTags.AOE,
                Stats((W.Area, 2), (W.HitInterval, 0.5f), (W.Knockback, 2)),
                Payload<ContinuousKnockbackAOEForSetTime>("Blow Me Away"));
            // With no fill, this passive is just the shared default stats and the Damage upgrade
            // that Passive adds.
            Passive<DeathGrowlPassive>("Death Growl", EPlayerPassiveType.DeathGrowl);
            Passive<StAngerPassive>("St. Anger", EPlayerPassiveType.StAnger, (p, _) => p.Set("_statsToTryBuff", new List<ECharacterStatType> { ECharacterStatType.Damage }).Set("_displayHeader", Term("St. Anger")));
            // The fill sets StayAtPosition after the Projectile helper has set its default, so
            // StayAtPosition is the value that stays.
            Passive<WreckingBallPassive>("Wrecking Ball", EPlayerPassiveType.WreckingBall, (p, _) => p.Set("_wreckingBallDamage", Projectile<ContinuousPushingProjectile>("Wrecking Ball", q => q.Set("_targetingType", EProjectileTargeting.StayAtPosition))));
            Passive<TerminalVelocityPassive>("Terminal Velocity", EPlayerPassiveType.TerminalVelocity, (p, _) => p.Set("_displayHeader", Term("Terminal Velocity")));
        }

        static void Greed()
        {
            // ShriningProjectile is given minimum percentages of 0.5 for both area and damage.
            Weapon<PlayerProjectileWeapon>("Money Shot", EPlayerWeaponType.MoneyShot, EPlayerWeaponTags.Weapon | EPlayerWeaponTags.Ranged | EPlayerWeaponTags.Piercing,
                Stats((W.Damage, 9), (W.ProjectileCount, 1), (W.ProjectileSpeed, 11), (W.Lifetime, 4), (W.Area, 0.4f), (W.ProjectilePierce, 3)),
                Projectile<ShriningProjectile>("Money Shot", p => p.Set("_minAreaPercentage", 0.5f).Set("_minDamagePercentage", 0.5f)),
                (w, _) => w.Set("_sequenceType", EProjectileSequenceType.MouseFan).Set("_spawnType", EProjectileSpawnType.PlayerPos));
            // the fist grabs the EXP and coins it passes and sends them to the hero
            Weapon<PlayerProjectileWeapon>("Sink Fist", EPlayerWeaponType.SinkFist, EPlayerWeaponTags.Weapon | EPlayerWeaponTags.Ranged,
                Stats((W.Damage, 8), (W.ProjectileCount, 1), (W.ProjectileSpeed, 8), (W.Lifetime, 3), (W.Area, 0.5f), (W.ProjectilePierce, 2)),
                Projectile<Projectile>("Sink Fist", p => p.gameObject.Add<PlayerRemotePickupCollector>(("_pickupLayer", PlayerLayers.PickupMask),
                    ("_targetDropTypes", new List<EDropType> { EDropType.EXP, EDropType.CurrencySmall, EDropType.CurrencyMedium, EDropType.CurrencyLarge }))),
                (w, _) => w.Set("_sequenceType", EProjectileSequenceType.MouseFan).Set("_spawnType", EProjectileSpawnType.PlayerPos));
            // An empty Stats() gives the ability an InitialStats with no base stats. The cost is
            // set to 0.1 of the Currency type.
            Ability<PaidPlayerActive>("Seeing Red", EPlayerWeaponType.SeeingRed, EPlayerWeaponTags.Ability | EPlayerWeaponTags.Buff, Stats(), (a, go) =>
            {
                a.Set("_percentileCost", 0.1f).Set("_currenciesToPay", new List<ECurrencyType> { ECurrencyType.Currency });
                // A Damage change of 0 still puts a Damage entry into the buff's changes, next to
                // a CritChance of 10.
                a.AddBuff(Buff<CurrencyBasedSubWeaponBuff>(go, EBuffType.Dynamic, Around, (W.Damage, 0), (W.CritChance, 10)).Set("_currencyType", ECurrencyType.Currency).Set("_multiplierHeader", Term("Multiplier")));
            });
            // A Dynamic buff covering the Around shape, with changes to Damage (0) and Area (0.1).
            Ability<PlayerWeaponDynamicBuff>("Green Vision", EPlayerWeaponType.GreenVision, EPlayerWeaponTags.Ability | EPlayerWeaponTags.Buff, Stats(), (a, go) =>
                a.AddBuff(Buff<HealthBasedSubWeaponBuff>(go, EBuffType.Dynamic, Around, (W.Damage, 0), (W.Area, 0.1f))));
            // The coins are pooled projectiles aimed with MoveToTarget, which replaces the
            // helper's default targeting.
            Passive<GlitzkriegPassive>("Glitzkrieg", EPlayerPassiveType.Glitzkrieg, (p, _) => p.Set("_relatedDrop", new List<EDropType> { EDropType.EXP }).Set("_pooledProjectiles", Projectile<Projectile>("Glitzkrieg Coin", q => q.Set("_targetingType", EProjectileTargeting.MoveToTarget))));
            // 0.05 × the rarity's integer value, e.g. a rarity whose value is 4 gets 0.2.
            Passive<ImpermenencePassive>("Impermanence", EPlayerPassiveType.Impermancence, (p, _) => p.Set("_activatorDrops", new List<EDropType> { EDropType.EXP }).Set("_maxReductionByRarity", ByRarity(r => 0.05f * (int)r)).Set("_displayHeader", Term("Impermanence")));
            Passive<UsefulSacrificePassive>("Useful Sacrifice", EPlayerPassiveType.UsefulSacrifice, (p, _) =>
            {
                // GetUninitializedObject makes the instance without running any constructor or
                // field initializer. Fields not set here keep their zero or null defaults.
                var drop = (DropDataInt)RuntimeHelpers.GetUninitializedObject(typeof(DropDataInt));
                drop.DropType = EDropType.EXP;
                drop.Set("_chance", 1f).Set("_minimumValue", 1).Set("_maximumValue", 2);
                // Each rarity maps to (value, 2 × value), e.g. a rarity whose value is 3 gets (3,
                // 6).
                p.Set("_relatedDrop", new List<EDropType> { EDropType.EXP }).Set("_dropData", drop)
                 .Set("_currencyAmountPerRarity", ByRarity(r => new Vector2Int((int)r, 2 * (int)r)))
                 .Set("_currencyIncrease", Term("Currency up")).Set("_currencyDecrease", Term("Currency down"));
            });
        }

        static void Sloth()
        {
            // Payload puts the circle collider on the root instead of a Hit child when the damage
            // type is a DamagingArea. The radius here is 1 instead of the usual 0.5.
            Weapon<PlayerWeaponUnhallowedGround>("Unhallowed Ground", EPlayerWeaponType.BowDown, EPlayerWeaponTags.Weapon | EPlayerWeaponTags.AOE,
                Stats((W.Damage, 4), (W.Area, 2), (W.Lifetime, 2), (W.HitInterval, 0.5f)),
                Payload<DamagingAreaSpreadOverLifeTime>("Unhallowed Ground", radius: 1));
            // Going by the grid layout described on Around, the shape covers all three rows of the
            // next column. It force-fires Weapon-tagged skills there with a Damage modifier.
            Ability<ForceFireWeapons>("Fury Of The Storm", EPlayerWeaponType.FuryOfTheStorm, EPlayerWeaponTags.Ability, Stats(), (a, _) =>
                a.Set("_weaponsTagsToActivate", EPlayerWeaponTags.Weapon).Set("_shootShape", new List<GridPos> { Pos(1, 0), Pos(1, 1), Pos(1, 2) })
                 .Set("_shootModifiers", new Dictionary<W, BaseStatUpgrade> { [W.Damage] = new BaseStatUpgrade(0, 1, 0.5f) }).Set("_displayHeader", Term("Force fire")));
            // The enemy mask is cast to LayerMask, the same mask every skill aims at.
            Passive<GhostInTheFogPassive>("Ghost In The Fog", EPlayerPassiveType.GhostInTheFog, (p, _) => p.Set("_targetLayer", (LayerMask)EnemyMask).Set("_largeInstaKillZone", Explosion<ExpKillArea>("Ghost In The Fog Zone")));
            // No fill: only the defaults that Passive gives every passive.
            Passive<KickstartMyHeartPassive>("Kickstart My Heart", EPlayerPassiveType.KickstartMyHeart);
        }

        static void Pride()
        {
            // The orbit offset of 1.5 matches the weapon's _spawnOffset of 1.5. _parentToHero
            // keeps the spawn tied to the hero.
            Weapon<PlayerProjectileWeapon>("Circle With Me", EPlayerWeaponType.CircleWithMe, EPlayerWeaponTags.Weapon | EPlayerWeaponTags.Ranged,
                Stats((W.Damage, 7), (W.ProjectileCount, 1), (W.ProjectileSpeed, 10), (W.Lifetime, 4), (W.Area, 0.4f)),
                Projectile<CircleWithMeProjectile>("Circle With Me", p => p.Set("_projectileToSpawn", Projectile<Projectile>("Circle With Me Shot"))
                    .Set("_targetingType", EProjectileTargeting.RotateAroundPlayer).Set("_rotationEuler", 360f).Set("_offset", 1.5f)),
                (w, _) => w.Set("_sequenceType", EProjectileSequenceType.SingleTargetGiven).Set("_spawnType", EProjectileSpawnType.SpawnAtOffsetTargetingGiven).Set("_spawnOffset", 1.5f).Set("_parentToHero", true));
            // Targets Ranged-tagged weapons in the same next-column shape, adding a
            // ProjectileCount modifier of BaseStatUpgrade(1, 1).
            Ability<ForceFireWeaponsMinProjectileCount>("Bullet With Your Name", EPlayerWeaponType.BulletWithYourName, EPlayerWeaponTags.Ability | EPlayerWeaponTags.Multi, Stats(), (a, _) =>
                a.Set("_weaponsTagsToActivate", EPlayerWeaponTags.Ranged).Set("_shootShape", new List<GridPos> { Pos(1, 0), Pos(1, 1), Pos(1, 2) }).Set("_minimalProjectileCount", 1)
                 .Set("_minimalProjectileHeader", Term("Minimal projectiles")).Set("_displayHeader", Term("Force fire"))
                 .Set("_shootModifiers", new Dictionary<W, BaseStatUpgrade> { [W.ProjectileCount] = new BaseStatUpgrade(1, 1) }));
            // Two static buffs: +2 Damage on the neighbours through Around, and +1 Damage as a
            // MainWeaponBuff with no shape.
            Ability<PlayerWeaponDynamicBuff>("Beautiful People", EPlayerWeaponType.BeautifulPeople, EPlayerWeaponTags.Ability | EPlayerWeaponTags.Buff, Stats(), (a, go) =>
            {
                // Held in a variable because the rarity upgrade below targets this same buff.
                var buff = Buff<SubWeaponBuff>(go, EBuffType.Static, Around, (W.Damage, 2));
                a.AddBuff(buff);
                a.AddBuff(Buff<MainWeaponBuff>(go, EBuffType.Static, null, (W.Damage, 1)));
                // rarity: the buff's numbers grow, a second buff joins at Epic, a description line switches on at Rare
                var grow = go.Add<WeaponBuffUpgrades>(("_linkedWeapon", a), ("_target", buff), ("_displayHeader", Term("Upgrade")), ("_statUpgrades", Upgrades(W.Damage, 1)));
                // Made now but only referenced from the Epic entry. It is not passed to AddBuff
                // here.
                var epicBuff = Buff<BuffWeaponsWithTags>(go, EBuffType.Static, Around, (W.CritChance, 10)).Set("_weaponTags", EPlayerWeaponTags.Weapon);
                go.Add<AddBuffOnRarityChanged>(("_displayHeader", Term("New buff")), ("_buffs", new Dictionary<ERarity, List<BuffUpgradeGroup>>
                {
                    [ERarity.Epic] = new List<BuffUpgradeGroup> { new BuffUpgradeGroup { Buff = epicBuff, Upgrade = grow } },
                }));
                var description = go.Add<DescriptionFunctionalityBuff>(("_linkedActive", a), ("_displayHeader", Term("Beautiful People")),
                    ("_descriptions", new Dictionary<ERarity, L> { [ERarity.Rare] = Term("Shines at rare") }));
                // Starts disabled; ToggleActiveByRarity's Rare entry is what switches it on.
                description.enabled = false;
                go.Add<ToggleActiveByRarity>(("_objectsToEnable", new Dictionary<ERarity, List<MonoBehaviour>> { [ERarity.Rare] = new List<MonoBehaviour> { description } }));
                // Added last, so grow is already referenced by the Epic group before the ability
                // lists it as an upgrade.
                a.AddUpgrade(grow);
            });
            // Three grid effects on one ability: a count-based main buff, a collection-based
            // improvement of Weapon-tagged buffs, and a Knockback-to-Damage transfer.
            Ability<PlayerWeaponDynamicBuff>("Heavy Crowns", EPlayerWeaponType.HeavyCrowns, EPlayerWeaponTags.Ability | EPlayerWeaponTags.Buff, Stats(), (a, go) =>
            {
                // Buff was given a null shape, so the shape comes only from this explicit Set. The
                // activation condition is bound to this ability's MatchesGivenBeat.
                var counted = Buff<MainWeaponBuffApplicationCountBased>(go, EBuffType.Dynamic, null, (W.Damage, 1)).Set("_buffShape", Around)
                    .Set("_activationCondition", (MainWeaponBuff.BuffActivationEvent)a.MatchesGivenBeat);
                a.AddBuff(counted);
                go.Add<ImproveBuffsCollectionBased>(("_requiredTags", EPlayerWeaponTags.Weapon), ("_buffChanges", new Dictionary<W, BaseStatUpgrade> { [W.Damage] = new BaseStatUpgrade(1, 1) }));
                // A shapeless static buff whose effectiveness is 0.25 × the rarity's value, e.g.
                // 0.5 for a rarity whose value is 2.
                a.AddBuff(Buff<TransferWeaponBuff>(go, EBuffType.Static, Around).Set("_statToSwapFrom", W.Knockback).Set("_statToSwapTo", W.Damage)
                    .Set("_effectivenessByRarity", ByRarity(r => 0.25f * (int)r)).Set("_effectivenessHeader", Term("Transfer")).Set("_effectivenessDescription", Term("Effectiveness")));
            });
            // The spread area is pooled and credited to Feint Attack.
            Passive<FeintAttackPassive>("Feint Attack", EPlayerPassiveType.FeintAttack, (p, _) => p.Set("_pooledSpreadArea", Explosion<StatusSpreadArea>("Feint Attack Spread")));
            Passive<VANPassive>("VAN", EPlayerPassiveType.VAN, (p, _) => p.Set("_displayHeader", Term("VAN")));
        }

        static void Devil()
        {
            // The Devil's skills are built under _sin Devil, so their keys read "Skills/Devil/…".
            Weapon<PlayerWeaponAura>("Inhuman Rampage", EPlayerWeaponType.InhumanRampage, EPlayerWeaponTags.Weapon | EPlayerWeaponTags.Melee | EPlayerWeaponTags.AOE,
                Stats((W.Damage, 8), (W.Area, 2.5f), (W.Lifetime, 0.5f), (W.Knockback, 4), (W.CritDamage, 2)),
                Explosion<DamageAOEWithKnockback>("Inhuman Rampage"), (w, go) =>
                {
                    // the hero runs faster the more grid buffs the rampage receives (its own share and one more per buff)
                    var up = go.Add<PlayerStatUpgradesByBuffAmount>(("_linkedActive", w));
                    // Upgrade(0, 0.5f) has step 0, so every rarity gets 0.5 MovementSpeed.
                    up.Set("_statUpgrades", new Dictionary<ECharacterStatType, BaseUpgrade> { [ECharacterStatType.MovementSpeed] = Upgrade(0, 0.5f) });
                    w.AddUpgrade(up);
                });
            // Healing 0 still gives the ability a Healing base stat.
            Ability<PlayerAbilityBondedByBlood>("Bonded By Blood", EPlayerWeaponType.BondedByBlood, EPlayerWeaponTags.Ability | EPlayerWeaponTags.Buff, Stats((W.Damage, 2), (W.Healing, 0)), (a, go) =>
                a.AddBuff(Buff<SubWeaponBuff>(go, EBuffType.Static, Around, (W.Damage, 5))));
            Ability<PlayerWeaponDynamicBuff>("Free Hate", EPlayerWeaponType.FreeHate, EPlayerWeaponTags.Ability | EPlayerWeaponTags.Buff, Stats(), (a, go) =>
            {
                a.AddBuff(Buff<KnockbackBasedSubWeaponBuff>(go, EBuffType.Dynamic, Around, (W.Damage, 4)).Set("_weaponTags", EPlayerWeaponTags.Weapon));
                a.AddBuff(Buff<SubRandomWeaponBuff>(go, EBuffType.Dynamic, Around, (W.Area, 0.2f)));
            });
            // Two status flags are combined into one int and stored as the StatusTypes stat.
            // ActivationChance is 100.
            Ability<PlayerWeaponDynamicBuff>("Down With The Sickness", EPlayerWeaponType.DownWithTheSickness, EPlayerWeaponTags.Ability | EPlayerWeaponTags.Debuff,
                Stats((W.StatusTypes, (int)(EStatusType.Poison | EStatusType.Slow)), (W.ActivationChance, 100)), (a, go) =>
                a.AddBuff(Buff<SubRandomStatusBuff>(go, EBuffType.Dynamic, Around, (W.StatusStacks, 1))));
            // 0.1 × the rarity's value per rarity.
            Passive<ReignInBloodPassive>("Reign In Blood", EPlayerPassiveType.ReignInBlood, (p, _) => p.Set("_additionalMinimalEnemyModifier", ByRarity(r => 0.1f * (int)r)).Set("_displayString", Term("Reign In Blood")));
            Passive<PlayerStatPassive>("Piece Of Mind", EPlayerPassiveType.PieceOfMind, (p, go) =>
            {
                var up = go.Add<PlayerStatUpgrades>(("_linkedPassive", p));
                // Upgrade(10) has step 10 and common 0, so a rarity gets 10 × (value − 1), e.g. 20
                // for a rarity whose value is 3.
                up.Set("_statUpgrades", new Dictionary<ECharacterStatType, BaseUpgrade> { [ECharacterStatType.MaxHealth] = Upgrade(10) });
                // This list replaces the one Passive set, because fill runs after it. The default
                // PassiveStatUpgrades stays on the prefab but is no longer in _statUpgrades.
                p.Set("_statUpgrades", new List<IUpgradeStats> { up });
            });
        }

        // ---------------------------------------------------------------- skill prefabs

        /// <summary>The 8 grid neighbours of a slot (columns are beats, rows are the 3 weapons of a beat).</summary>
        static readonly List<GridPos> Around = new() { Pos(-1, -1), Pos(-1, 0), Pos(-1, 1), Pos(0, -1), Pos(0, 1), Pos(1, -1), Pos(1, 0), Pos(1, 1) };
        /// <summary>
        /// X is the column offset and Y the row offset, as laid out for Around.
        /// </summary>
        static GridPos Pos(int x, int y) => new GridPos { X = x, Y = y };

        /// <summary>
        /// _sin and _current must be assigned before fill, because fill's builders read _sin for
        /// their keys and append to _current's lists.
        /// </summary>
        static SinSCO Sin(ESin sin, Action fill)
        {
            _sin = sin;
            _current = Make.Asset<SinSCO>("Sin " + sin, s =>
            {
                s.Sin = sin;
                s.Weapons = new List<WeaponSO>();
                s.Passives = new List<PassiveSco>();
                s.UnlockableSkills = new Dictionary<int, ScriptableObject>();
                s.FirstTimeDialogueOptions = new List<DialogueOption>();
                s.GeneralDialogueOptions = new List<DialogueOption>();
                // The visual and the vinyl both get the same blank sprite.
                s.SinVisual = s.SinVinyl = Make.Blank;
                s.SinName = Term(sin.ToString());
                s.SinJob = Term(sin + " job");
                // One DialogueOption instance goes into both the first-time and the general lists.
                var line = new DialogueOption(Term(sin + " greets you"), default);
                s.FirstTimeDialogueOptions.Add(line);
                s.GeneralDialogueOptions.Add(line);
            });
            // After fill, _current holds every weapon and passive the sin's builders created.
            fill();
            return _current;
        }

        /// <summary>A weapon skill: a PlayerActive subclass with its stats, payload and rarity upgrades, as WeaponSO in the current sin.</summary>
        static WeaponSO Weapon<T>(string name, EPlayerWeaponType type, EPlayerWeaponTags tags, Dictionary<W, BaseStat> stats, PoolableObjectReference payload,
            Action<T, GameObject> fill = null) where T : PlayerActive
        {
            // The shared Damage upgrade (step 2) is added before the caller's fill, so it comes
            // first in the weapon's upgrade list. A fill can still add more upgrades or override
            // fields.
            return Active<T>(name, type, tags, stats, (w, go) =>
            {
                // The payload was built by the caller before this call, so Credit at the end of
                // Active's prefab build stamps it for this weapon.
                w.Set("_damageReference", payload);
                var upgrade = go.Add<WeaponStatUpgrades>(("_linkedWeapon", w), ("_target", go.GetComponent<InitialStats>()), ("_displayHeader", Term("Upgrade")),
                    ("_statUpgrades", Upgrades(W.Damage, 2)));
                w.AddUpgrade(upgrade);
                fill?.Invoke(w, go);
            });
        }

        /// <summary>A utility ability of the grid (force fire, heal, pay, dynamic buff...), as WeaponSO in the current sin.</summary>
        static WeaponSO Ability<T>(string name, EPlayerWeaponType type, EPlayerWeaponTags tags, Dictionary<W, BaseStat> stats, Action<T, GameObject> fill) where T : PlayerActive
            => Active(name, type, tags, stats, fill);

        /// <summary>
        /// The prefab must be fully built before the asset, because the asset takes the
        /// PlayerActive component from it. The addressable key is "Skills/{sin}/{name}", e.g.
        /// "Skills/Envy/Expunge".
        /// </summary>
        static WeaponSO Active<T>(string name, EPlayerWeaponType type, EPlayerWeaponTags tags, Dictionary<W, BaseStat> stats, Action<T, GameObject> fill) where T : PlayerActive
        {
            var prefab = Make.Prefab(name, go =>
            {
                // Added before T so the skill component can be given this InitialStats as _stats.
                var st = go.Add<InitialStats>(("_baseStats", stats));
                var w = go.Add<T>(("_stats", st), ("_weaponTags", tags), ("_weaponType", type), ("_targetLayer", (LayerMask)EnemyMask),
                    ("_skillName", Term(name)), ("_skillDescription", Term(name + " description")), ("_skillSprite", Make.Blank), ("_scaledSkillSprite", Make.Blank),
                    ("_statUpgrades", new List<IUpgradeStats>()), ("_buffAppliers", new List<IApplyBuffs>()));
                fill?.Invoke(w, go);
                // Runs after fill, so payloads made inside fill are credited too, along with those
                // built as call arguments beforehand.
                Credit(("_weaponType", type));
            });
            var so = Make.Asset<WeaponSO>(name, s =>
            {
                s.weaponType = type;
                s.heroWeapon = prefab.GetComponent<PlayerActive>();
                s.weaponReference = Make.Addressable($"Skills/{_sin}/{name}", prefab);
            });
            // The asset goes into the current sin's Weapons list and into the name registry.
            _current.Weapons.Add(so);
            Weapons[name] = so;
            return so;
        }

        /// <summary>A passive: its PlayerPassive subclass with stats and rarity upgrades, as PassiveSco in the current sin.</summary>
        static PassiveSco Passive<T>(string name, EPlayerPassiveType type, Action<T, GameObject> fill = null) where T : PlayerPassive
        {
            // Every passive starts from the same base stats. Its fill changes fields or
            // components, not these numbers.
            var prefab = Make.Prefab(name, go =>
            {
                var st = go.Add<InitialStats>(("_baseStats", Stats((W.Damage, 10), (W.Area, 1.5f), (W.Lifetime, 1), (W.HitInterval, 2), (W.ActivationChance, 50),
                    (W.Healing, 1), (W.ProjectileCount, 2), (W.ProjectileSpeed, 10), (W.Knockback, 1), (W.StatusStacks, 1), (W.StatusTypes, (int)EStatusType.Poison),
                    (W.Movement, 2))));
                var p = go.Add<T>(("_stats", st), ("_passiveType", type), ("_weaponTags", EPlayerWeaponTags.Passive),
                    ("_skillName", Term(name)), ("_skillDescription", Term(name + " description")), ("_skillSprite", Make.Blank), ("_scaledSkillSprite", Make.Blank));
                var upgrade = go.Add<PassiveStatUpgrades>(("_linkedPassive", p), ("_target", st), ("_displayHeader", Term("Upgrade")), ("_statUpgrades", Upgrades(W.Damage, 2)));
                // The default upgrade list. A fill that sets _statUpgrades replaces it, as Piece
                // Of Mind does.
                p.Set("_statUpgrades", new List<IUpgradeStats> { upgrade });
                fill?.Invoke(p, go);
                // Credit runs after fill, so passive payloads made inside fill get
                // UpdateDamageDone with ("_passiveType", type).
                Credit(("_passiveType", type));
            });
            var so = Make.Asset<PassiveSco>(name, s =>
            {
                s.Passive = prefab.GetComponent<PlayerPassive>();
                s.PassiveAssetReference = Make.Addressable($"Skills/{_sin}/{name}", prefab);
            });
            _current.Passives.Add(so);
            Passives[name] = so;
            return so;
        }

        /// <summary>The skill's payloads record the damage they deal as its own (UpdateDamageDone with its weapon or passive type).</summary>
        static void Credit((string field, object value) type)
        {
            // Each payload gets an UpdateDamageDone carrying the field and value given, e.g.
            // ("_weaponType", EPlayerWeaponType.Laser). Clearing the list afterwards keeps one
            // skill's payloads out of the next skill's credit.
            foreach (var payload in _payloads) payload.Add<UpdateDamageDone>(type);
            _payloads.Clear();
        }

        /// <summary>A grid buff component on an ability prefab: its stat changes and the shape it covers.</summary>
        static T Buff<T>(GameObject go, EBuffType type, List<GridPos> shape, params (W stat, float amount)[] changes) where T : WeaponBuff
        {
            // Each change becomes BaseStatUpgrade(amount, 1). A stat given twice keeps its last
            // amount.
            var d = new Dictionary<W, BaseStatUpgrade>();
            foreach (var (stat, amount) in changes) d[stat] = new BaseStatUpgrade(amount, 1);
            var b = go.Add<T>(("_buffChanges", d), ("_buffType", type), ("_buffHeader", Term("Buff")));
            // The shape is copied into a new list, so each buff has its own list instead of
            // sharing the static Around. Types that are not SubWeaponBuff ignore the shape.
            if (shape != null && b is SubWeaponBuff) b.Set("_buffShape", new List<GridPos>(shape));
            return b;
        }

        // ---------------------------------------------------------------- pooled payloads

        /// <summary>A pooled damage object: ManuallyInitialized + the Damage subclass aimed at enemies + a trigger collider (on its Hit child,
        /// but a DamagingArea requires it on its own object, where it only lists the targets it hurts while enabled).</summary>
        static PoolableObjectReference Payload<T>(string name, Action<T> fill = null, float radius = 0.5f, Vector2? box = null) where T : Damage
        {
            // A DamagingArea keeps its collider on the root. Every other Damage type gets a Hit
            // child, a kinematic body on the root, and pool switching.
            var prefab = Make.Prefab(name, go =>
            {
                go.layer = PlayerDamageLayer;
                var mi = go.Add<ManuallyInitialized>();
                var hit = typeof(DamagingArea).IsAssignableFrom(typeof(T)) ? go : Hit(go);
                // A box size takes the place of the radius. Ensure is used in case the object
                // already has a collider of that type.
                if (box.HasValue) hit.Ensure<BoxCollider2D>(("m_IsTrigger", true), ("m_Size", box.Value));
                else hit.Ensure<CircleCollider2D>(("m_IsTrigger", true), ("m_Radius", radius));
                // The damage component is handed the ManuallyInitialized added above.
                var d = go.Add<T>(("_enemyLayer", (LayerMask)EnemyMask), ("_manuallyInitialized", mi));
                fill?.Invoke(d);
            });
            // Added after the build, so a payload made inside another payload's fill is listed
            // before the one that contains it.
            _payloads.Add(prefab);
            return Make.Poolable($"Skills/Payload/{name}", prefab, 10);
        }

        static PoolableObjectReference Projectile<T>(string name, Action<T> fill = null) where T : Projectile =>
            Payload<T>(name, p =>
            {
                // The default direction is applied before fill, so a fill that sets its own
                // targeting has the final say.
                if (Serialized.Get<EProjectileTargeting>(p, "_targetingType") == EProjectileTargeting.Invalid) p.Set("_targetingType", EProjectileTargeting.MoveInTargetDirection);
                fill?.Invoke(p);
            }, radius: 0.5f);

        /// <summary>The child that holds a pooled payload's hit collider: SetEnabledInPool switches it off while the payload waits in its pool
        /// (where trigger messages would still reach its disabled scripts), the kinematic body on the root hands its trigger messages to them.</summary>
        public static GameObject Hit(GameObject go)
        {
            // A kinematic body on the root, so the Hit child's trigger contacts are reported to
            // the root's scripts.
            go.Ensure<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            var hit = go.Child("Hit");
            // The child takes the root's layer, so the hit collider also sits on the PlayerDamage
            // layer.
            hit.layer = go.layer;
            go.Add<SetEnabledInPool>(("_target", hit), ("_earlyInitialize", true));
            return hit;
        }

        /// <summary>
        /// Every Explosion is a circle of radius 0.5 on a Hit child.
        /// </summary>
        static PoolableObjectReference Explosion<T>(string name, Action<T> fill = null) where T : AOE => Payload(name, fill, radius: 0.5f);

        /// <summary>A telegraphed area: it grows its preview over its lifetime, then explodes.</summary>
        static PoolableObjectReference Previewed<T>(string name, Action<T> fill = null) where T : PreviewedAOE =>
            Payload<T>(name, a => { a.Set("_previewArea", a.gameObject.Child("Preview").Add<SpriteRenderer>(("m_Sprite", Make.Blank)).gameObject); fill?.Invoke(a); });

        /// <summary>A clay figure that a main weapon note breaks: it then spawns its burst and its shard (ClaymanBreakable), or crumbles after a while.</summary>
        static PoolableObjectReference Clayman(PoolableObjectReference burst, PoolableObjectReference shard)
        {
            // Its collider is on the root, with no Hit child, no Rigidbody2D and no damage
            // component of its own. It spawns the burst and the shard handed in.
            var prefab = Make.Prefab("Clayman", go =>
            {
                go.layer = PlayerDamageLayer;
                go.Add<ManuallyInitialized>();
                go.Add<SpriteRenderer>(("m_Sprite", Make.Blank));
                go.Ensure<CircleCollider2D>(("m_IsTrigger", true), ("m_Radius", 0.5f));
                go.Add<ClaymanBreakable>(("_aoeObjectToSpawn", burst), ("_projectileObjectToSpawn", shard));
                go.Add<SoftDestroyAfterTime>(("_totalLifeTime", new BeatSecondVariable(16, true)));
            });
            return Make.Poolable("Skills/Payload/Clayman", prefab, 10);
        }

        // ---------------------------------------------------------------- data

        static Dictionary<W, BaseStat> Stats(params (W stat, float amount)[] stats)
        {
            // Each pair becomes a BaseStat. A repeated stat keeps its last value, and no pairs
            // give an empty dictionary.
            var d = new Dictionary<W, BaseStat>();
            foreach (var (stat, amount) in stats) d[stat] = new BaseStat(amount);
            return d;
        }

        static Dictionary<ERarity, T> ByRarity<T>(Func<ERarity, T> value)
        {
            var d = new Dictionary<ERarity, T>();
            // Calls value once per entry of Rarities, in that order.
            foreach (var r in Rarities) d[r] = value(r);
            return d;
        }

        /// <summary>An additive upgrade of the given amount at Common that grows by the given step per rarity above it.</summary>
        static BaseUpgrade Upgrade(float step, float common = 0)
        {
            // Held as object so that the Set below and the cast back act on the same boxed
            // instance, which keeps the field write even if BaseUpgrade is a value type.
            object u = new BaseUpgrade { ValueScalingMethod = EValueScalingMethod.Additive };
            // Each rarity gets common + step × (value − 1). Upgrade(2) gives 0 at value 1 and 4 at
            // value 3; Upgrade(0, 1) gives 1 at every rarity.
            u.Set("_upgradesByRarity", ByRarity(r => new UpgradeData(common + step * ((int)r - 1))));
            return (BaseUpgrade)u;
        }

        /// <summary>
        /// A one-entry table for a single stat, used for the shared default upgrades and a few
        /// skill-specific ones.
        /// </summary>
        static Dictionary<W, BaseUpgrade> Upgrades(W stat, float step, float common = 0) => new() { [stat] = Upgrade(step, common) };

        static L Term(string text)
        {
            // Falls back to "en" when LocalizationManager has no current language code.
            var language = I2.Loc.LocalizationManager.CurrentLanguageCode ?? "en";
            var term = "Skills/" + text;
            // The text itself is registered under the term "Skills/" + text, e.g. Term("Laser")
            // gives "Skills/Laser" with the text "Laser", so the string reads back as written.
            Localization.AddTerm(language, term, text);
            return new L(term);
        }
    }
}
