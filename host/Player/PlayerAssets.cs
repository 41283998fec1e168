// The player's assets, as the editor holds them: the hero prefabs (one per playable character) with their stats,
// health, movement, skills, XP controller, pickup collector, animation, aim arrow and dash burst, the starting main
// weapon and its pooled projectile (with its flash and spark), the character list that PlayerSpawner spawns
// from, and the GameData asset of the run.
using System.Collections.Generic;
using I2.Loc;
using StandIn;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Host
{
    /// <summary>The physics layers of the project's tag manager that the player's prefabs use.</summary>
    public static class PlayerLayers
    {
        /// <summary>
        /// Layer numbers index into the project's physics layers, and the masks below shift a
        /// single bit by that number, so Enemy (7) gives 1 &lt;&lt; 7 = 128 and Pickup (9) gives 1
        /// &lt;&lt; 9 = 512.
        /// </summary>
        public const int IgnoreRaycast = 2, Player = 6, Enemy = 7, Pickup = 9;
        public static LayerMask EnemyMask => 1 << Enemy;
        public static LayerMask PickupMask => 1 << Pickup;

        /// <summary>
        /// Gives the three game layers their names; IgnoreRaycast keeps its own, and every hero
        /// child that sets a layer uses these same constants.
        /// </summary>
        public static void Name()
        {
            LayerMask.SetLayerName(Player, "Hero");
            LayerMask.SetLayerName(Enemy, "Enemy");
            LayerMask.SetLayerName(Pickup, "Pickup");
        }
    }

    public static partial class Scenes
    {
        /// <summary>The starting main weapon of every character (a beat-fired projectile toward the cursor).</summary>
        public static WeaponSO PlayerMainWeapon { get; private set; }
        /// <summary>The pools the hero brings with it (its main weapon's payload and effects, its dash burst), pregenerated when it spawns.</summary>
        static List<PoolableObjectReference> _playerPools;
        /// <summary>The burst a dash leaves behind (a pooled particle effect).</summary>
        static PoolableObjectReference _dashVFX;
        /// <summary>The health bar over the hero in the nearby HUD (pooled, claimed by his health).</summary>
        static PoolableObjectReference _nearbyHealthBar;
        /// <summary>The setting that shows the aim arrow with the mouse too (off: only a gamepad aiming by hand shows it).</summary>
        public static Peldedex.UserSettings.BoolScriptableEvent ShowAimIndicator { get; private set; }
        /// <summary>The hero's own floating numbers (hits and heals over his head).</summary>
        static PoolableObjectReference _floatingText;

        /// <summary>
        /// Order matters: MakePlayerMainWeapon creates _playerPools, the pooled effects are then
        /// added to it, and only after that are the heroes built, because MakeHero reads
        /// _floatingText, _dashVFX, _nearbyHealthBar and a copy of _playerPools. Both ref results
        /// are written at the end.
        /// </summary>
        static partial void MakePlayerAssets(ref PlayerCharacterList characters, ref GameData gameData)
        {
            // The layers are named and the English terms added before any prefab or
            // LocalizedString is made from them.
            PlayerLayers.Name();
            AddPlayerTerms();
            ShowAimIndicator = Make.Asset<Peldedex.UserSettings.BoolScriptableEvent>("ShowAimIndicator", s => s.Set("_defaultValue", false));
            // Must run before any _playerPools.Add below, since this call is where the list is
            // first assigned.
            PlayerMainWeapon = MakePlayerMainWeapon();
            // The SpriteRenderer is added inside the list initializer, so the fade targets the
            // burst's own renderer; the linear curve runs from 0 to 1 over the 0.5 s life, and
            // four bursts are pooled.
            _dashVFX = Make.Poolable("Player/VFX/Dash", Make.Prefab("DashBurst", go => go.Add<VFXObject>().gameObject
                .Ensure<SoftDestroyAfterTime>(("_totalLifeTime", new BeatSecondVariable(0.5f, false))).gameObject // its sprite fades out over its life
                .Ensure<TransparencyOverLifetimeTween>(("_spriteTargets", new List<SpriteRenderer> { go.Add<SpriteRenderer>(("m_Sprite", Make.Blank)) }), ("_tweenCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f)))), 4);
            // Added before the heroes are built, so each hero's pool copy includes the dash burst.
            _playerPools.Add(_dashVFX);
            // A pool of one bar, claimed by the hero's health; the Slider sits on a RectTransform
            // child named Bar.
            _nearbyHealthBar = Make.Poolable("Player/UI/NearbyHealthBar", Make.Prefab("NearbyHealthBar", go =>
            {
                go.Add<ManuallyInitialized>();
                go.Add<EnemyHealthBar>(("_healthBar", go.Child("Bar", typeof(RectTransform)).Add<UnityEngine.UI.Slider>()));
            }), 1);
            _playerPools.Add(_nearbyHealthBar);
            // The RectTransform is passed as a creation component, so the prefab is a UI object
            // from the start; each number stays visible 0.5 s and ten are pooled.
            _floatingText = Make.Poolable("Player/FloatingText", Make.Prefab("Floating Text", go => go.Ensure<ManuallyInitialized>().gameObject.Ensure<CanvasGroup>().gameObject
                .Ensure<FadeInAndOutUITextPooled>(("_text", go.Add<TMPro.TextMeshProUGUI>()), ("_visibleDuration", 0.5f), ("_useUnscaledTime", false)), typeof(RectTransform)), 10);
            _playerPools.Add(_floatingText);

            // Falco's values repeat most defaults from HeroStats; every stat he leaves out (regen,
            // crit, pickup range and the rest) comes from there.
            var falco = MakeHero("Falco", "Player/Character/Falco", new Dictionary<ECharacterStatType, float>
            {
                [ECharacterStatType.MaxHealth] = 100f, [ECharacterStatType.MovementSpeed] = 5f,
                [ECharacterStatType.Armor] = 0f, [ECharacterStatType.DamageReduction] = 0f, [ECharacterStatType.Evasion] = 0f,
                [ECharacterStatType.DashCount] = 2f, [ECharacterStatType.DashCooldown] = 2f,
            });
            // Amy trades 20 health for one more speed, 1 armor and 10 evasion, with a single dash
            // on a 1.5 s cooldown instead of two on 2 s.
            var amy = MakeHero("Amy", "Player/Character/Amy", new Dictionary<ECharacterStatType, float>
            {
                [ECharacterStatType.MaxHealth] = 80f, [ECharacterStatType.MovementSpeed] = 6f,
                [ECharacterStatType.Armor] = 1f, [ECharacterStatType.DamageReduction] = 0f, [ECharacterStatType.Evasion] = 10f,
                [ECharacterStatType.DashCount] = 1f, [ECharacterStatType.DashCooldown] = 1.5f,
            });

            // Each entry pairs a name, which becomes the localization keys for its name and job,
            // with the addressable reference MakeHero returned.
            characters = Make.Asset<PlayerCharacterList>("PlayerCharacters", list => list.Set("_playerCharacters", new List<CharacterSelection>
            {
                Character("Falco", falco),
                Character("Amy", amy),
            }));

            // MakeGameData is passed as the fill delegate, so it runs on the new asset before this
            // assignment completes.
            gameData = Make.Asset<GameData>("GameData", MakeGameData);
        }

        /// <summary>A pooled particle effect with blank art, back in its pool after its seconds (a looping one stays until stopped).</summary>
        public static PoolableObjectReference PooledVFX(string key, float seconds, bool loops = false, int poolSize = 4) =>
            Make.Poolable(key, Make.Prefab(key.Substring(key.LastIndexOf('/') + 1), go => go.Add<VFXObject>(("_loops", loops)).gameObject
                .Ensure<SoftDestroyAfterTime>(("_totalLifeTime", new BeatSecondVariable(seconds, false)))), poolSize);

        /// <summary>
        /// Both keys match terms that AddPlayerTerms writes, and the same blank sprite serves as
        /// locked and unlocked art.
        /// </summary>
        static CharacterSelection Character(string name, AssetReference prefab) => new CharacterSelection
        {
            UnlockedSprite = Make.Blank, LockedSprite = Make.Blank, CharacterAssetRef = prefab,
            CharacterName = new LocalizedString($"Player/Character/{name}"), CharacterJob = new LocalizedString($"Player/Character/{name}/Job"),
        };

        /// <summary>The base stats every character shares; a character overrides some of them.</summary>
        static Dictionary<ECharacterStatType, BaseStat> HeroStats(Dictionary<ECharacterStatType, float> overrides)
        {
            // Seventeen shared defaults; a character dictionary only needs the entries it changes.
            var values = new Dictionary<ECharacterStatType, float>
            {
                [ECharacterStatType.MaxHealth] = 100f, [ECharacterStatType.HealthRegen] = 0f,
                [ECharacterStatType.MovementSpeed] = 5f, [ECharacterStatType.Armor] = 0f,
                [ECharacterStatType.DamageReduction] = 0f, [ECharacterStatType.Evasion] = 0f,
                [ECharacterStatType.CritChance] = 0f, [ECharacterStatType.PickupRange] = 3f,
                [ECharacterStatType.ExperienceBonus] = 100f, [ECharacterStatType.CurrencyBonus] = 100f,
                [ECharacterStatType.Luck] = 100f, [ECharacterStatType.DashCount] = 2f, [ECharacterStatType.DashCooldown] = 2f,
                [ECharacterStatType.Revives] = 0f, [ECharacterStatType.LevelUpRerolls] = 1f,
                [ECharacterStatType.LevelUpSkips] = 1f, [ECharacterStatType.LevelUpDestroys] = 1f,
            };
            // An override replaces the default with its value, e.g. Amy's MaxHealth 80 replaces
            // 100; a type missing from the defaults would be added.
            foreach (var (type, value) in overrides) values[type] = value;
            var stats = new Dictionary<ECharacterStatType, BaseStat>();
            // Every stat, default or overridden, becomes a BaseStat with the same two trailing
            // arguments, so characters differ only in the value.
            foreach (var (type, value) in values) stats[type] = new BaseStat(value, 1f, 0f);
            return stats;
        }

        /// <summary>A hero prefab, registered as an addressable under "Player/Character/NAME".</summary>
        static AssetReference MakeHero(string name, string key, Dictionary<ECharacterStatType, float> stats)
        {
            // Built through Make.Prefab, so the hero and all its children are made inside the
            // asset-building scope rather than in a scene.
            var prefab = Make.Prefab(name, hero =>
            {
                hero.layer = PlayerLayers.Player;
                // Zero gravity suits a top-down world, and frozen rotation keeps collisions from
                // spinning the body.
                hero.Add<Rigidbody2D>(("gravityScale", 0f), ("constraints", RigidbodyConstraints2D.FreezeRotation));
                hero.Add<CircleCollider2D>(("m_Radius", 0.4f));
                // This one stats component is handed to health (as CharacterStats) and to the XP
                // controller, so all of them read the same values.
                var playerStats = hero.Add<PlayerCharacterStats>(("_baseStats", HeroStats(stats)));

                // Visual is the pivot that animation rotates and dash effects follow; the sprite,
                // numbers and trail all hang under it.
                var visual = hero.Child("Visual");
                var sprite = visual.Child("Sprite");
                var renderer = sprite.Add<SpriteRenderer>(("m_Sprite", Make.Blank));
                sprite.Add<Animator>();

                // Health tints the listed renderer red for 0.25 s when hurt; the bar fields are
                // set further down once the nearby HUD exists.
                var health = hero.Add<HeroHealth>(("_linkedStats", (CharacterStats)playerStats), ("_linkedParent", hero.transform),
                    ("_renderers", new List<SpriteRenderer> { renderer }), ("_damagedColor", Color.red), ("_hurtDuration", 0.25f),
                    ("_healthQuestTriggerPercentage", 10f));
                var numbers = visual.Child("Numbers", typeof(RectTransform));   // a world-space canvas over his head, in the hub too
                numbers.transform.localPosition = new Vector3(0, 1, 0);
                numbers.Add<Canvas>(("renderMode", RenderMode.WorldSpace));
                // The TextDisplayer draws from the pooled _floatingText rather than making its own
                // instance, so this relies on _floatingText being set before MakeHero runs.
                hero.Add<DisplayHealthChanges>(("_gradient", World.DamageColours()), ("_positionToSpawn", numbers.transform),
                    ("_linkedDisplayer", numbers.Add<TextDisplayer>(("_makeInstance", false), ("_template", _floatingText))));
                // The dash runs at three times normal speed; its 0.2 duration is a
                // BeatSecondVariable, like the other beat-timed lengths here.
                hero.Add<HeroMovement>(("_dashSpeedModifier", 3f), ("_dashDuration", new BeatSecondVariable(0.2f)));
                // Two slots can be empowered; an empowered weapon gets +0.5 Damage by the
                // AddedMultiplicative method.
                var skills = hero.Add<PlayerSkills>(("_initialMainWeapon", PlayerMainWeapon), ("_autoAimEvent", (Peldedex.UserSettings.SettingsScriptableEvent<bool>)BootScene.AutoAim),
                    ("_amountOfEmpoweredSlots", 2),
                    ("_empoweredBuff", new Dictionary<EWeaponStatType, BaseStatUpgrade> { [EWeaponStatType.Damage] = new BaseStatUpgrade(EValueScalingMethod.AddedMultiplicative, 0.5f) }));
                hero.Add<UpdateCharacterStats>();
                // A new list copies the pools as they stand now, so anything added to _playerPools
                // after this hero is built is not pregenerated for it.
                hero.Add<LevelPoolUpdater>(("_poolObjectReferences", new List<PoolableObjectReference>(_playerPools)));
                // The character name reuses the addressable key as its localization term, e.g.
                // "Player/Character/Falco".
                hero.Add<Hero>(("_characterName", new LocalizedString(key)));
                // the run keeps his stat peaks, the merchant's character upgrade (tier 1, bit 0: "Tough skin") raises his
                // health, and the FMOD listener follows him
                hero.Add<BasestatStattracker>();
                // Key 0 is the upgrade bit; its upgrade adds 20 to MaxHealth by the Additive
                // method.
                hero.Add<StatModificationsForShopUpgrades>(("_merchantTier", EMerchantTier.Tier1), ("_statModifications", new Dictionary<int, Dictionary<ECharacterStatType, BaseStatUpgrade>>
                    { [0] = new Dictionary<ECharacterStatType, BaseStatUpgrade> { [ECharacterStatType.MaxHealth] = new BaseStatUpgrade(EValueScalingMethod.Additive, 20f) } }));
                hero.Add<FMODListenerSlot>();
                // the nearby HUD under him, by setting: his health bar (shown once he is hurt) and a dash bar
                var nearby = hero.Child("NearbyHUD", typeof(RectTransform));
                // The nearby HUD sits 0.9 units below the hero's origin, while the numbers canvas
                // sits 1 unit above.
                nearby.transform.localPosition = new Vector3(0, -0.9f, 0);
                nearby.Add<Canvas>();
                nearby.Add<AlignWithView>();                       // faces the tilted camera
                var nearbyDash = nearby.Child("Dash Bar", typeof(RectTransform));
                nearbyDash.Add<UnityEngine.UI.Slider>();
                nearbyDash.Add<PlayerDashBar>();
                // The health bar is pooled, and its instance goes under the nearby HUD's
                // transform, next to the dash bar.
                health.Set("_healthBar", _nearbyHealthBar).Set("_healthBarParent", nearby.transform);
                // Only the dash bar is passed here; the health bar reaches this HUD through health
                // instead.
                hero.Add<ShowWorldSpaceHUDBySetting>(("_dashBar", nearbyDash));
                // the main weapon holds its fire until something to hit comes within range (the tutorial lifts this)
                var activation = hero.Child("ActivationArea");
                activation.layer = PlayerLayers.IgnoreRaycast;           // a sensor: no hub range or pickup takes it for the hero
                // A 12-unit trigger, far wider than the 0.4 body, so enemies enter it well before
                // they get close.
                activation.Add<CircleCollider2D>(("m_IsTrigger", true), ("m_Radius", 12f));
                // The area only reacts to the Enemy layer mask, and skills get a reference to it
                // to gate the main weapon's fire.
                skills.Set("_activationArea", activation.Add<PlayerSkillActivationArea>(("_activationLayers", PlayerLayers.EnemyMask)));

                var collision = hero.Child("Collision");
                collision.layer = PlayerLayers.Player;
                // A trigger of 0.5, a little wider than the 0.4 solid body, on the Player layer.
                collision.Add<CircleCollider2D>(("m_IsTrigger", true), ("m_Radius", 0.5f));
                collision.Add<HeroCollision>();

                var xp = hero.Child("PickupRange");
                xp.layer = PlayerLayers.Player;
                // The radius of 3 matches the PickupRange default stat of 3.
                xp.Add<CircleCollider2D>(("m_IsTrigger", true), ("m_Radius", 3f));
                // Takes the same skills and stats as the rest of the hero and scans only the
                // Pickup layer. Example roll of 0.15: not under 0.02, 0.05 or 0.1, but under 0.2,
                // so the result is Rare; Common at 1 catches every roll left over.
                xp.Add<HeroXPController>(("_playerSkills", skills), ("_playerStats", playerStats), ("_pickupLayer", PlayerLayers.PickupMask),
                    ("_baseExperienceRequired", 5), ("_baseExperienceGain", 5), ("_experienceGainIncrease", 0.5f),
                    ("_devilChance", 5f), ("_newSinChance", 50f), ("_healAmount", 20f), ("_currencyAmount", 25f),
                    ("_anticipationDuration", 0.1f), ("_anticipationSpawnScale", Vector3.one), ("_decaySpawnScale", Vector3.one),
                    // rarest first: the first chance the roll falls under gives the rarity
                    ("_rarityChances", new Dictionary<ERarity, float> { [ERarity.Legendary] = 0.02f, [ERarity.Mythic] = 0.05f, [ERarity.Epic] = 0.1f, [ERarity.Rare] = 0.2f, [ERarity.Uncommon] = 0.4f, [ERarity.Common] = 1f }));

                // XP needed and rarity rolls scale with the chosen difficulty (0 = normal)
                xp.Add<PlayerDifficultyModifiers>(
                    ("_experienceModifiers", new Dictionary<int, BaseStatUpgrade> { [1] = new BaseStatUpgrade(0f, 1.25f), [2] = new BaseStatUpgrade(0f, 1.25f), [3] = new BaseStatUpgrade(0f, 1.25f) }),
                    ("_rarityUpgradeModifiers", new Dictionary<int, BaseStatUpgrade> { [1] = new BaseStatUpgrade(0f, 0.9f), [2] = new BaseStatUpgrade(0f, 0.9f), [3] = new BaseStatUpgrade(0f, 0.9f) }));

                // A second, smaller trigger (0.6 against the 3-unit range) that also scans only
                // the Pickup mask.
                var collector = hero.Child("Collector");
                collector.layer = PlayerLayers.Player;
                collector.Add<CircleCollider2D>(("m_IsTrigger", true), ("m_Radius", 0.6f));
                collector.Add<PlayerPickupCollector>(("_pickupLayer", PlayerLayers.PickupMask));

                // The trail is a child of Visual, so it turns with the rotation pivot.
                var trail = visual.Child("DashTrail");
                trail.Add<ParticleSystem>();
                trail.Add<ParticleRotationSync>();
                // The pooled burst takes the Visual transform's scale and position and is parented
                // to it.
                hero.Add<PlayFXOnDashStart>(("_onActivateVFX", _dashVFX), ("_linkedScaleAndPosition", visual.transform), ("_parentToLinkedTransform", true));

                // the aim arrow turns about the hero toward the aim (the cursor, or the stick on a gamepad)
                var aim = hero.Child("AimIndicator");
                // The pointer sits 1.2 units out from the AimIndicator's center, so turning the
                // parent swings it around the hero.
                var pointer = aim.Child("Pointer");
                pointer.transform.localPosition = new Vector3(0, 1.2f, 0);
                pointer.Add<SpriteRenderer>(("m_Sprite", Make.Blank));
                // Starts hidden; WeaponDirectionIndicator is given the pointer and both settings
                // that decide when it shows.
                pointer.SetActive(false);
                aim.Add<WeaponDirectionIndicator>(("_pointer", pointer), ("_showAlwaysEvent", (Peldedex.UserSettings.SettingsScriptableEvent<bool>)ShowAimIndicator),
                    ("_autoAimEvent", (Peldedex.UserSettings.SettingsScriptableEvent<bool>)BootScene.AutoAim));

                // Both animation objects start inactive under the sprite until PlayerAnimation
                // uses them.
                var death = sprite.Child("DeathAnimation");
                death.SetActive(false);
                var win = sprite.Child("WinAnimation");
                win.SetActive(false);
                // GetComponent finds the HeroMovement added earlier in this lambda; moving this
                // line above that Add would pass null.
                sprite.Add<PlayerAnimation>(("_playerMovement", hero.GetComponent<HeroMovement>()), ("_playerSkills", skills),
                    ("_rotationPivot", visual.transform), ("_health", health), ("_deadSprite", Make.Blank),
                    ("_deathAnimation", death), ("_winAnimation", win));
            });
            // The prefab is registered under the key, and the returned reference is what the
            // character list stores.
            return Make.Addressable(key, prefab);
        }

        /// <summary>The starting main weapon: a projectile toward the cursor on every beat.</summary>
        static WeaponSO MakePlayerMainWeapon()
        {
            // the note flashes as it leaves and sparks where it hits
            var flash = PooledVFX("Player/VFX/PulseFlash", 0.25f, poolSize: 8);
            // Flash and spark each last 0.25 s with eight pooled, and their keys' last segment
            // becomes the prefab name.
            var spark = PooledVFX("Player/VFX/PulseSpark", 0.25f, poolSize: 8);
            var projectile = Make.Prefab("PulseProjectile", go =>
            {
                // Kinematic with no gravity, so the Projectile component moves it instead of
                // physics forces.
                go.Add<Rigidbody2D>(("gravityScale", 0f), ("bodyType", RigidbodyType2D.Kinematic));
                // The object Skills.Hit returns for go carries the trigger collider and
                // MainWeaponDamage.
                var hit = Skills.Hit(go);
                hit.Add<CircleCollider2D>(("m_IsTrigger", true), ("m_Radius", 0.5f));
                go.Add<SpriteRenderer>(("m_Sprite", Make.Blank));
                // The same ManuallyInitialized component is handed to Projectile so both refer to
                // one instance.
                var init = go.Add<ManuallyInitialized>();
                go.Add<Projectile>(("_enemyLayer", PlayerLayers.EnemyMask), ("_manuallyInitialized", init),
                    ("_targetingType", EProjectileTargeting.MoveInTargetDirection), ("_faceMoveDirection", true));
                go.Add<UpdateDamageDone>(("_weaponType", EPlayerWeaponType.Guitar));
                hit.Add<MainWeaponDamage>();                       // what a Clayman breaks on (it looks on the collider it meets)
                go.Add<PlayFXOnSpawn>(("_onActivateVFX", flash), ("_linkedScaleAndPosition", go.transform));
                go.Add<PlayFXOnHit>(("_onActivateVFX", spark));
            });
            // Twenty projectiles pooled, more than any effect pool here.
            var payload = Make.Poolable("Player/Projectile/Pulse", projectile, 20);
            // The list is created here with the payload and both effects, and MakePlayerAssets
            // later appends the dash burst, health bar and floating text to this same list.
            _playerPools = new List<PoolableObjectReference> { payload, flash, spark };

            var weapon = Make.Prefab("Pulse", go =>
            {
                // Base weapon stats: 10 damage, one projectile at speed 12 with no pierce, a 4 s
                // lifetime, 5 crit chance at 1.5 crit damage.
                var stats = go.Add<InitialStats>(("_baseStats", new Dictionary<EWeaponStatType, BaseStat>
                {
                    [EWeaponStatType.Damage] = new BaseStat(10f), [EWeaponStatType.ProjectileCount] = new BaseStat(1f),
                    [EWeaponStatType.ProjectileSpeed] = new BaseStat(12f), [EWeaponStatType.ProjectilePierce] = new BaseStat(0f),
                    [EWeaponStatType.Lifetime] = new BaseStat(4f), [EWeaponStatType.Area] = new BaseStat(0.25f),
                    [EWeaponStatType.CritChance] = new BaseStat(5f), [EWeaponStatType.CritDamage] = new BaseStat(1.5f),
                    [EWeaponStatType.Knockback] = new BaseStat(1f),
                }));
                // Fires the pooled payload at the Enemy mask in a fan toward the mouse, spawned
                // 0.5 units out with 10 degrees between projectiles.
                go.Add<PlayerProjectileWeapon>(("_stats", stats), ("_targetLayer", PlayerLayers.EnemyMask), ("_damageReference", payload),
                    ("_isMainWeapon", true), ("_weaponType", EPlayerWeaponType.Guitar),
                    ("_weaponTags", EPlayerWeaponTags.Weapon | EPlayerWeaponTags.MainWeapon | EPlayerWeaponTags.Ranged),
                    ("_skillSprite", Make.Blank), ("_scaledSkillSprite", Make.Blank),
                    ("_skillName", new LocalizedString("Player/Weapon/Pulse")), ("_skillDescription", new LocalizedString("Player/Weapon/Pulse/Description")),
                    ("_sequenceType", EProjectileSequenceType.MouseFan), ("_spawnType", EProjectileSpawnType.SpawnAtOffsetTargetingGiven),
                    ("_spawnOffset", 0.5f), ("_angleBetweenEuler", 10f));
            });
            // The weapon prefab is addressable under the same key its name term uses.
            var reference = Make.Addressable("Player/Weapon/Pulse", weapon);
            // The asset links the prefab's PlayerActive component and its addressable reference;
            // the weapon is available from Common rarity up.
            return Make.Asset<WeaponSO>("PulseWeapon", w =>
            {
                w.weaponType = EPlayerWeaponType.Guitar;
                w.heroWeapon = weapon.GetComponent<PlayerActive>();
                w.weaponReference = reference;
                w.MinimalRarity = ERarity.Common;
            });
        }

        static void MakeGameData(GameData data)
        {
            // The int cast drops any fraction of the combat BPM, e.g. 120.7 becomes 120.
            data.BPM = (int)BootScene.CombatBpm;
            data.SinPool = new List<SinSCO>();
            // SinPool and DevilPool are filled by the skills (AddSkills hook).
            foreach (ERarity rarity in System.Enum.GetValues(typeof(ERarity)))
            {
                // Invalid is skipped; every other rarity gets a name keyed as AddPlayerTerms
                // writes it, plus blank passive and weapon art.
                if (rarity == ERarity.Invalid) continue;
                data.RarityStrings[rarity] = new LocalizedString($"Rarity/{rarity}");
                data.RarityPassiveVisuals[rarity] = Make.Blank;
                data.RarityWeaponVisuals[rarity] = Make.Blank;
            }
            // None and MAX get no status string.
            foreach (EStatusType status in System.Enum.GetValues(typeof(EStatusType)))
                if (status != EStatusType.None && status != EStatusType.MAX) data.StatusStrings[status] = new LocalizedString($"Status/{status}");
            foreach (EWeaponStatType stat in System.Enum.GetValues(typeof(EWeaponStatType)))
            {
                // Each weapon stat has a plain and a Variant key, both of which AddPlayerTerms
                // fills.
                if (stat == EWeaponStatType.Invalid) continue;
                data.StatStrings[stat] = new LocalizedString($"WeaponStat/{stat}");
                data.VariantStatStrings[stat] = new LocalizedString($"WeaponStat/{stat}/Variant");
            }
            foreach (ECharacterStatType stat in System.Enum.GetValues(typeof(ECharacterStatType)))
                if (stat != ECharacterStatType.Invalid) data.CharacterStatStrings[stat] = new LocalizedString($"CharacterStat/{stat}");
            // Only Heal and Currency are written for the last upgrades.
            data.LastUpgradesStatStrings[ELastUpgrades.Heal] = new LocalizedString("LastUpgrade/Heal");
            data.LastUpgradesStatStrings[ELastUpgrades.Currency] = new LocalizedString("LastUpgrade/Currency");
            foreach (EPlayerWeaponTags tag in System.Enum.GetValues(typeof(EPlayerWeaponTags)))
                if (tag != EPlayerWeaponTags.None) data.TagStrings[tag] = new LocalizedString($"Tag/{tag}");
            data.WeaponLocalizedString = new LocalizedString("Skill/Weapon");
            data.AbilityLocalizedString = new LocalizedString("Skill/Ability");
            data.PassiveLocalizedString = new LocalizedString("Skill/Passive");
            data.StatModificationLocalizedString = new LocalizedString("Skill/StatModification");
            data.NewSkillLocalizedString = new LocalizedString("Skill/New");
            data.SkillUpgradeLocalizedString = new LocalizedString("Skill/Upgrade");
            data.NewPassiveLocalizedString = new LocalizedString("Skill/NewPassive");
            data.PassiveUpgradeLocalizedString = new LocalizedString("Skill/PassiveUpgrade");
            // Uses the same term as the Heal last-upgrade string, so both read the same text.
            data.HealLocalizedString = new LocalizedString("LastUpgrade/Heal");
            data.CurrencyLocalizedString = new LocalizedString("LastUpgrade/Currency");
        }

        /// <summary>The English terms of the player's strings, as the I2 language source holds them.</summary>
        static void AddPlayerTerms()
        {
            // Every term is written in English only.
            void T(string term, string text) => Localization.AddTerm("en", term, text);
            T("Player/Character/Falco", "Falco"); T("Player/Character/Falco/Job", "Guitarist");
            T("Player/Character/Amy", "Amy"); T("Player/Character/Amy/Job", "Drummer");
            T("Player/Weapon/Pulse", "Pulse"); T("Player/Weapon/Pulse/Description", "Fires a note toward the cursor on every beat.");
            // Rarity, status and tag names are used as they stand, without Words, so multi-word
            // names keep no spaces.
            foreach (ERarity r in System.Enum.GetValues(typeof(ERarity))) T($"Rarity/{r}", r.ToString());
            foreach (EStatusType s in System.Enum.GetValues(typeof(EStatusType))) T($"Status/{s}", s.ToString());
            // The plain and Variant terms get the same spaced text.
            foreach (EWeaponStatType s in System.Enum.GetValues(typeof(EWeaponStatType))) { T($"WeaponStat/{s}", Words(s.ToString())); T($"WeaponStat/{s}/Variant", Words(s.ToString())); }
            foreach (ECharacterStatType s in System.Enum.GetValues(typeof(ECharacterStatType))) T($"CharacterStat/{s}", Words(s.ToString()));
            foreach (EPlayerWeaponTags t in System.Enum.GetValues(typeof(EPlayerWeaponTags))) T($"Tag/{t}", t.ToString());
            T("Skill/Weapon", "Weapon"); T("Skill/Ability", "Ability"); T("Skill/Passive", "Passive"); T("Skill/StatModification", "Stat");
            T("Skill/New", "New skill"); T("Skill/Upgrade", "Skill upgrade"); T("Skill/NewPassive", "New passive"); T("Skill/PassiveUpgrade", "Passive upgrade");
            T("LastUpgrade/Heal", "Heal"); T("LastUpgrade/Currency", "Currency");
        }

        /// <summary>
        /// Inserts a space where a lowercase letter is followed by an uppercase one, so
        /// "ProjectileSpeed" becomes "Projectile Speed" and "HealthRegen" becomes "Health Regen",
        /// while "MAX" stays as it is.
        /// </summary>
        static string Words(string name) => System.Text.RegularExpressions.Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " ");
    }
}
