// Death (job 33): on beats chooses a close-range or a long-range attack: move to the hero, vanish then Reap the Weak
// (pulls souls in, absorbs them, knocks back), Scythe Swing, Grandiose Dash or Chain Explosion.
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using static Host.BossKit;

namespace Host
{
    public static partial class BossKit
    {
        /// <summary>The souls Reap the Weak calls in: a plain pooled enemy that walks to its target.</summary>
        static PoolableObjectReference MakeSoul() => Pool("Bosses/Death/Soul", Make.Prefab("Death/Soul", go =>
        {
            // The soul has no visual, so both renderer lists are empty. It has 10 health, speed 3
            // and damage 5.
            go.layer = EnemyLayer;
            go.Ensure<ManuallyInitialized>();
            var stats = go.Ensure<CharacterStats>(("_baseStats", CharacterStats(10f, 3f, 5f)));
            go.Add<Rigidbody2D>();
            go.Add<CircleCollider2D>(("m_Radius", 0.4f));
            var pivot = go.Child("Pivot");
            var move = go.Add<EnemyMovement>(("_movementPattern", EMovementPattern.MoveToTarget));
            var health = go.Add<EnemyHealth>(("_linkedStats", stats), ("_movement", move), ("_renderers", new List<SpriteRenderer>()));
            // The pool holds 8 souls and is not pregenerated, which matches the 8 spawns of Reap
            // the Weak.
            go.Add<Enemy>(("_rotationPivot", pivot.transform), ("_movement", move), ("_health", health), ("_renderers", new List<SpriteRenderer>()));
        }), 8, false);

        public static PoolableObjectReference MakeDeath()
        {
            // Every pool is created before the body prefab, so the attack components can reference
            // them.
            var soul = MakeSoul();
            var swing = Swing("Death/Scythe");
            var dash = DashZone("Death/GrandioseDash");
            // The pull, absorb and knockback areas have radii of 6, 1.5 and 4, each with a pool of
            // 1. These radii equal the Area values of the stat blocks given to Reap the Weak
            // below.
            var pull = Damage<ReapingArea>("Death/ReapPull", null, 6f, 1);
            var absorb = Damage<ReapingArea>("Death/ReapAbsorb", null, 1.5f, 1);
            var knockback = Damage<DamagingKnockbackArea>("Death/ReapKnockback", null, 4f, 1);
            var blast = Explosion("Death/ChainBlast");
            // The function places five points. Near points are spaced 2.5 apart and far points
            // 1.25, while y alternates between 0 and 2. For example, i = 3 gives (7.5, 2) near and
            // (3.75, 2) far. The points fire at 0, 0.5, 1, 1.5 and 2 beats, all from the same
            // blast pool.
            ChainExplosionSequence Chain(GameObject go, bool nearby)
            {
                var explosions = new List<SequencedExplosion>();
                for (int i = 0; i < 5; i++)
                {
                    var point = go.Child("Point " + i);
                    point.transform.localPosition = new Vector3(i * 2.5f * (nearby ? 1 : 0.5f), (i % 2) * 2f, 0);
                    explosions.Add(new SequencedExplosion { ExplosionStartTiming = Beats(i * 0.5f), TargetPosition = point.transform, Explosion = blast });
                }
                return go.Add<ChainExplosionSequence>(("_explosions", explosions), ("_useNearbyPattern", nearby));
            }
            // Near and far are separate one-instance prefabs, differing only in _useNearbyPattern
            // and spacing.
            var chainNear = Pool("Bosses/Death/ChainNear", Make.Prefab("Death/ChainNear", go => { go.Ensure<ManuallyInitialized>(); Chain(go, true); }), 1);
            var chainFar = Pool("Bosses/Death/ChainFar", Make.Prefab("Death/ChainFar", go => { go.Ensure<ManuallyInitialized>(); Chain(go, false); }), 1);

            var prefab = Make.Prefab("Death", go =>
            {
                // Death has 4500 base health and speed 4, and stands still.
                var death = Body<Death, EnemyMovement, EnemyAnimation>(go, "Bosses/Death", 4500f, 4f, ("_movementPattern", EMovementPattern.StandStill));
                var anim = Animation(go);
                go.Add<UpdateKillStatOnDeathBosses>(("_enemyType", EEnemyType.Death));   // its kills and fight time in the run's statistics (job 62)
                var attacks = go.Child("Attacks");
                // Vanish adds the fields every VanishAttack shares, with 1 beat to vanish and 1 to
                // appear, then applies each extra field in order through Set.
                T Vanish<T>(string name, params (string, object)[] fields) where T : VanishAttack
                {
                    var a = attacks.Child(name).Add<T>(("_boss", death), ("_animation", anim), ("_vanishDuration", Beats(1f)), ("_appearDuration", Beats(1f)));
                    foreach (var (f, v) in fields) a.Set(f, v);
                    return a;
                }
                // A single move component, lasting 2 to 4 beats, serves both the close and far
                // move states.
                var move = attacks.Child("Move To Player").Add<MoveToTargetAttack>(("_boss", death), ("_minMoveDuration", Beats(2f)), ("_maxMoveDuration", Beats(4f)));
                // The pull deals 0 damage over a lifetime of 8, matching the 8-second soul period:
                // 8 souls spawn 12 units from the target. The absorb area deals 1000. The
                // knockback lasts 0.5 and deals 20. The cooldown is 24 beats.
                var reap = Vanish<ReapTheWeakAttack>("Reap The Weak", ("_cooldown", Beats(24f)), ("_introDuration", Beats(2f)), ("_exitDuration", Beats(2f)),
                    ("_delayBeforeKnockback", Beats(1f)), ("_pullAOE", pull), ("_pullStats", Stats(attacks, "Pull Stats", 0f, 8f, 6f)),
                    ("_enemyAbsorbAOE", absorb), ("_absorbStats", Stats(attacks, "Absorb Stats", 1000f, 8f, 1.5f)),
                    ("_knockbackAOE", knockback), ("_knockbackStats", Stats(attacks, "Knockback Stats", 20f, 0.5f, 4f)),
                    ("_spawnPeriod", new EnemySpawnPeriod
                    {
                        WaveDuration = 8f, MinimalEnemyCount = 0, SpawnInterval = 0.5f,
                        WaveSpawnData = new SpawnData
                        {
                            SpawnRateType = ESpawnRateType.SpawnsPerSecond, Enemies = new List<EnemySpawn> { new EnemySpawn { RelativeSpawnChance = 1f, PooledEnemy = soul } },
                            SpawnTime = 8f, AmountOfSpawns = 8, SpawnType = ESpawnType.DistanceFromTarget, SpawnDistance = 12f,
                        },
                        Events = new List<SpawnData>(),
                    }));
                // Scythe Swing has a 6-beat cooldown and a 1-beat swing. It deals 35 damage with
                // lifetime 3 and area 2.
                var scythe = Vanish<ScytheSwingAttack>("Scythe Swing", ("_cooldown", Beats(6f)), ("_introDuration", Beats(2f)), ("_swingDuration", Beats(1f)),
                    ("_swingDamage", swing), ("_swingStats", Stats(attacks, "Scythe Stats", 35f, 3f, 2f)));
                // Grandiose Dash has an 8-beat cooldown and a 1-beat dash, dealing 40 damage.
                var grandiose = Vanish<GrandioseDashAttack>("Grandiose Dash", ("_cooldown", Beats(8f)), ("_introDuration", Beats(2f)), ("_dashDuration", Beats(1f)),
                    ("_outroDuration", Beats(1f)), ("_dashDamage", dash), ("_dashStats", Stats(attacks, "Dash Stats", 40f, 1f, 1f)));
                // The close-range list gets the near sequence and the long-range list gets the far
                // one. Both use the same 30-damage stats.
                var chain = Vanish<ChainExplosionAttack>("Chain Explosion", ("_cooldown", Beats(8f)), ("_introDuration", Beats(2f)), ("_outroDuration", Beats(1f)),
                    ("_closeRangeAttacks", new List<PoolableObjectReference> { chainNear }), ("_longRangeAttacks", new List<PoolableObjectReference> { chainFar }),
                    ("_stats", Stats(attacks, "Chain Stats", 30f, 0.5f, 1.5f)));
                // Each of the five attack objects appears in both tables below, once under a close
                // state and once under a far state.
                death.Set("_attackDistance", 6f);
                death.Set("_closeRangeAttacks", new Dictionary<EDeathState, BossAttack>
                {
                    [EDeathState.MoveToPlayerClose] = move, [EDeathState.VanishAndReapClose] = reap, [EDeathState.ScytheSwingClose] = scythe,
                    [EDeathState.GrandioseDashClose] = grandiose, [EDeathState.ChainExplosionClose] = chain,
                });
                death.Set("_longRangeAttacks", new Dictionary<EDeathState, BossAttack>
                {
                    [EDeathState.MoveToPlayerFar] = move, [EDeathState.VanishAndReapFar] = reap, [EDeathState.VanishAndSwingFar] = scythe,
                    [EDeathState.GrandioseDashFar] = grandiose, [EDeathState.VanishAndExplosionFar] = chain,
                });
            });
            // The body is a single-instance pool left out of the level's pregenerated pools, like
            // Conquest.
            return Pool("Bosses/Death", prefab, 1, false);
        }
    }
}
