// What the editor holds for the bosses, the shared pieces: a boss body (stats, health, movement, animated visual), the
// stat blocks of attacks (InitialStats), and the pooled damage prefabs (areas, projectiles) the attacks spawn.
using System;
using System.Collections.Generic;
using StandIn;
using UnityEngine;

namespace Host
{
    public static partial class BossKit
    {
        /// <summary>The layer the hero stands on (the player's content, PlayerLayers).</summary>
        public static int PlayerLayer => PlayerLayers.Player;
        public static LayerMask PlayerMask => 1 << PlayerLayer;

        /// <summary>The pools the level pregenerates (LevelPoolUpdater); boss bodies and enemy-layer objects stay lazy.</summary>
        static readonly List<PoolableObjectReference> _levelPools = new();

        /// <summary>A pooled prefab (Make.Poolable), pregenerated with the level unless it is a body on the enemy layer.</summary>
        public static PoolableObjectReference Pool(string key, GameObject prefab, int size, bool pregenerate = true)
        {
            var reference = Make.Poolable(key, prefab, size);
            if (pregenerate) _levelPools.Add(reference);
            return reference;
        }

        public static BeatSecondVariable Beats(float n) => new BeatSecondVariable(n, true);
        public static BeatSecondVariable Seconds(float n) => new BeatSecondVariable(n, false);

        /// <summary>An InitialStats block on a child of the owner: the weapon stats of an attack.</summary>
        public static InitialStats Stats(GameObject owner, string name, float damage, float lifetime, float area = 1f,
            float speed = 0f, float count = 1f, float pierce = 0f)
        {
            var go = owner.Child(name);
            var stats = new Dictionary<EWeaponStatType, BaseStat>
            {
                [EWeaponStatType.Damage] = new BaseStat(damage),
                [EWeaponStatType.Lifetime] = new BaseStat(lifetime),
                [EWeaponStatType.Area] = new BaseStat(area),
                [EWeaponStatType.ProjectileSpeed] = new BaseStat(speed),
                [EWeaponStatType.ProjectileCount] = new BaseStat(count),
                [EWeaponStatType.ProjectilePierce] = new BaseStat(pierce),
            };
            return go.Add<InitialStats>(("_baseStats", stats));
        }

        public static Dictionary<ECharacterStatType, BaseStat> CharacterStats(float maxHealth, float speed, float damage) => new()
        {
            [ECharacterStatType.MaxHealth] = new BaseStat(maxHealth),
            [ECharacterStatType.MovementSpeed] = new BaseStat(speed),
            [ECharacterStatType.Damage] = new BaseStat(damage),
        };

        /// <summary>
        /// A boss body: ManuallyInitialized, CharacterStats (raised by the run's difficulty), EnemyHealth, EnemyMovement (or a subclass) with its
        /// Rigidbody2D and collider, a visual child with Animator, SpriteRenderer and EnemyAnimation (or a subclass),
        /// and the boss component T with the fields every Boss has.
        /// </summary>
        public static T Body<T, TMove, TAnim>(GameObject go, string bossTerm, float maxHealth, float speed,
            params (string, object)[] moveFields)
            where T : Boss where TMove : EnemyMovement where TAnim : EnemyAnimation
        {
            go.layer = EnemyLayer;
            go.Ensure<ManuallyInitialized>();
            var stats = go.Ensure<CharacterStats>(("_baseStats", CharacterStats(maxHealth, speed, 10f)));
            go.Add<StatModificationsForDifficulty>(("_statModifications", World.PerDifficulty(d => new Dictionary<ECharacterStatType, BaseStatUpgrade>
                { [ECharacterStatType.MaxHealth] = d, [ECharacterStatType.Damage] = d })));   // each difficulty past normal: a quarter more (job 52)
            go.Add<Rigidbody2D>();
            go.Add<CircleCollider2D>(("m_Radius", 1.5f));
            var pivot = go.Child("Pivot");
            var visual = pivot.Child("Visual", typeof(Animator), typeof(SpriteRenderer));
            visual.GetComponent<SpriteRenderer>().sprite = Make.Blank;
            var move = go.Add<TMove>(moveFields);
            var anim = visual.Add<TAnim>(("_enemyMovement", move), ("_randomAnimationStartPoint", false));
            var shadow = pivot.Child("Shadow", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            shadow.sprite = Make.Blank;
            var health = go.Add<EnemyHealth>(("_linkedStats", stats), ("_movement", move),
                ("_renderers", new List<SpriteRenderer> { visual.GetComponent<SpriteRenderer>() }));
            var boss = go.Add<T>(
                ("_renderers", new List<SpriteRenderer> { visual.GetComponent<SpriteRenderer>() }),
                ("_rotationPivot", pivot.transform), ("_movement", move), ("_health", health),
                ("_bossName", new I2.Loc.LocalizedString(bossTerm)), ("_introDuration", Beats(2f)),
                ("_animation", anim), ("_shadowRenderer", shadow),
                ("_spawnMoveDistance", new Vector2(0, 6f)), ("_spawnMoveDuration", Beats(1f)),
                ("_postSpawnMoveDuration", Beats(1f)), ("_deathMoveDistance", new Vector2(0, 6f)),
                ("_preDeathMoveDuration", Beats(1f)), ("_deathMoveDuration", Beats(1f)),
                ("_startEnragedStatsTime", 120f), ("_addEnragedStatsTime", 60f), ("_maxAmountOfStacks", 5),
                ("_enragedStatsUpgrades", new Dictionary<ECharacterStatType, BaseStatUpgrade>
                {
                    [ECharacterStatType.Damage] = new BaseStatUpgrade(EValueScalingMethod.AddedMultiplicative, 0.1f),
                    [ECharacterStatType.MovementSpeed] = new BaseStatUpgrade(EValueScalingMethod.AddedMultiplicative, 0.05f),
                }),
                ("_tierUpgrades", new Dictionary<ECharacterStatType, BaseStatUpgrade>
                {
                    [ECharacterStatType.MaxHealth] = new BaseStatUpgrade(EValueScalingMethod.Multiplicative, 1.5f),
                }));
            return boss;
        }

        public static int EnemyLayer => LayerMask.NameToLayer("Enemy") is var l && l >= 0 ? l : 9;

        public static EnemyAnimation Animation(GameObject go) => go.GetComponentInChildren<EnemyAnimation>();

        /// <summary>A pooled damage prefab: ManuallyInitialized and the damage component aimed at the hero's layer (its collider on its
        /// Hit child, off while it waits in its pool, when hit is set).</summary>
        public static PoolableObjectReference Damage<T>(string key, Action<GameObject, T> fill = null, float radius = 1f, int pool = 4, bool hit = false) where T : Damage
        {
            var prefab = Make.Prefab(key, go =>
            {
                var mi = go.Ensure<ManuallyInitialized>();
                (hit ? Skills.Hit(go) : go).Add<CircleCollider2D>(("m_Radius", radius), ("m_IsTrigger", true));
                var d = go.Add<T>(("_enemyLayer", PlayerMask), ("_manuallyInitialized", mi));
                fill?.Invoke(go, d);
            });
            return Pool("Bosses/" + key, prefab, pool);
        }

        /// <summary>A pooled enemy projectile (a Projectile or a subclass) that flies at its target position.</summary>
        public static PoolableObjectReference Projectile<T>(string key, Action<GameObject, T> fill = null, int pool = 12) where T : Projectile =>
            Damage<T>(key, (go, p) =>
            {
                p.Set("_targetingType", EProjectileTargeting.MoveInTargetDirection).Set("_destroyOnTargetReached", false);
                fill?.Invoke(go, p);
            }, 0.4f, pool, hit: true);

        /// <summary>An area that previews then explodes (PreviewedAOE and subclasses): a preview child, scaled over the lifetime.</summary>
        public static GameObject Preview(GameObject go, string name = "Preview")
        {
            var p = go.Child(name, typeof(SpriteRenderer));
            p.GetComponent<SpriteRenderer>().sprite = Make.Blank;
            return p;
        }
    }
}
