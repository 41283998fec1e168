// The Meggy and her imps (job 34): Flat Press (telegraphed slam plus projectiles), Harp Volley (a random continuous
// volley plus targeted, homing and random patterns picked by MultiEnemyAttack), idle; her two imps tackle, play
// Impish Tricks (move, then a volley) and fly back to her when she summons them.
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using static Host.BossKit;

namespace Host
{
    public static partial class BossKit
    {
        /// <summary>The bullet patterns of the shared toolkit (job 35) on one owner, picked by a MultiEnemyAttack.</summary>
        public static MultiEnemyAttack Patterns(GameObject owner, string name, PoolableObjectReference bullet, Transform spawn, bool homing, bool impVolley = false)
        {
            // Each call builds everything under a new child of owner named by the caller, with its
            // own stats and pattern components, so sets made by separate calls share only the
            // bullet and the spawn point passed in.
            var go = owner.Child(name);
            // One stats object feeds every pattern in this set, so changing it changes all of them
            // together.
            var stats = Stats(go, "Stats", 10f, 4f, 1f, 7f, 5f);
            // The list always starts with the fan, shotgun and aimed patterns, and the two flags
            // below can each append one more, so a set holds three, four or five patterns.
            var patterns = new List<EnemyAttack>
            {
                go.Child("Fan").Add<EnemyFanAttack>(("_projectile", bullet), ("_stats", stats), ("_bulletSpawnPoint", spawn), ("_coneAngleEuler", 60f), ("_fireDuration", Beats(1f))),
                go.Child("Shotgun").Add<EnemyShotgunAttack>(("_projectile", bullet), ("_stats", stats), ("_bulletSpawnPoint", spawn), ("_coneAngleEuler", 45f)),
                go.Child("Aimed").Add<EnemyAttackPosition>(("_projectile", bullet), ("_stats", stats), ("_bulletSpawnPoint", spawn)),
            };
            // Meggy's targeted volleys pass homing as true and get the homing pattern; the imps
            // pass false and never do.
            if (homing) patterns.Add(go.Child("Homing").Add<HarpVolleyHomingAttack>(("_projectile", bullet), ("_stats", stats), ("_bulletSpawnPoint", spawn)));
            // The imps pass impVolley as true, so each of their sets holds four patterns: fan,
            // shotgun, aimed and the imp volley.
            if (impVolley) patterns.Add(go.Child("Imp Volley").Add<ImpVolleyRandomAttack>(("_projectile", bullet), ("_stats", stats), ("_bulletSpawnPoint", spawn), ("_eulerAngle", 45f)));
            // The picker receives the finished list together with an excluded-pattern count of 1
            // and two chance increases (25 and 30) used when a pick fails.
            return go.Add<MultiEnemyAttack>(("_attackPatterns", patterns), ("_excludedPatterns", 1),
                ("_chanceIncreaseOnFailVersion1", 25f), ("_chanceIncreaseOnFailVersion2", 30f));
        }

        /// <summary>
        /// The shared bullets and damage objects are built first, then the prefab's body, attacks
        /// and imps, which receive them. The result is a pool holding one instance.
        /// </summary>
        public static PoolableObjectReference MakeTheMeggy()
        {
            // The note is Meggy's only bullet: the flat-press volley, both harp volleys and both
            // imps all fire it.
            var note = Projectile<Projectile>("Meggy/Note", null, 24);
            // The landing damage is made before the press projectile because the press needs its
            // reference as _damageProjectile.
            var pressArea = Damage<FlatPressPreviewAOE>("Meggy/FlatPressArea", (go, d) => d.Set("_previewArea", Preview(go)), 4f, 1);
            // The press moves to its target, with a reach leniency modifier of 5, and carries
            // pressArea as the damage it hands on.
            var press = Projectile<FlatPressProjectile>("Meggy/FlatPress", (go, p) => p.Set("_damageProjectile", pressArea)
                .Set("_targetingType", EProjectileTargeting.MoveToTarget).Set("_targetReachedLeniencyModifier", 5f)
                .Set("_shouldDamage", false).Set("_destroyOnMaxPiercePassed", false), 1);   // the shadow that follows the hero: it neither hurts nor breaks on him, the drop does
            // One tackle damage object serves both imps; it is wired into their ImpTackle
            // components once both imps exist.
            var tackle = Damage<AOE>("Meggy/ImpTackle", null, 1.5f, 2);

            var prefab = Make.Prefab("The Meggy", go =>
            {
                // The third type argument puts TheMeggyAnimation on her, which is what makes the
                // cast on the next line valid.
                var meggy = Body<TheMeggy, EnemyMovement, TheMeggyAnimation>(go, "Bosses/TheMeggy", 5000f, 2f, ("_movementPattern", EMovementPattern.StandStill));
                var anim = (TheMeggyAnimation)Animation(go);
                go.Add<UpdateKillStatOnDeathBosses>(("_enemyType", EEnemyType.Maggy));   // its kills and fight time in the run's statistics (job 62)
                // The circle collider's child is handed to the boss as _meggyCollision at the end
                // of the build.
                var collision = go.Child("Collision");
                collision.Add<CircleCollider2D>(("m_Radius", 1.5f));
                // The Harp child is the spawn point for the random volley and both targeted volley
                // sets.
                var spawn = go.Child("Harp").transform;
                var attacks = go.Child("Attacks");
                // The shadow renderer is read from the boss component, so Body must already have
                // filled _shadowRenderer on it.
                var flatPress = attacks.Child("Flat Press").Add<FlatPressAttack>(("_boss", meggy), ("_animation", anim),
                    ("_shadowRenderer", Serialized.Get<SpriteRenderer>(meggy, "_shadowRenderer")), ("_cooldown", Beats(12f)),
                    ("_windupDuration", Beats(2f)), ("_lockOnDuration", Beats(2f)), ("_windupFlyDuration", Beats(1f)),
                    ("_landingTime", Beats(0.5f)), ("_landingAnimationTime", Beats(1f)), ("_flyingOffset", new Vector2(0, 10f)),
                    ("_landingSprite", Make.Blank), ("_flatPressAttack", press), ("_flatPressStats", Stats(attacks, "Flat Press Stats", 40f, 8f, 3f, 10f)),
                    ("_projectileAttack", note), ("_projectileStats", Stats(attacks, "Flat Press Projectile Stats", 15f, 4f, 1f, 7f, 8f)));
                // This single component fills both the normal and the empowered continuous slots
                // below, so the empowered phase fires the same random volley.
                var continuous = attacks.Child("Random Volley").Add<HarpVolleyRandomAttack>(("_projectile", note),
                    ("_stats", Stats(attacks, "Random Volley Stats", 10f, 4f, 1f, 7f, 1f)), ("_bulletSpawnPoint", spawn), ("_eulerAngle", 45f));
                // Unlike the continuous volley, the targeted and empowered targeted slots get two
                // separate pattern sets, each with homing.
                var harp = attacks.Child("Harp Volley").Add<HarpVolleyAttack>(("_boss", meggy), ("_animation", anim),
                    ("_randomContinuousAttack", continuous), ("_randomContinuousAttackEmpowered", continuous),
                    ("_harpVolleyTargetedAttack", Patterns(attacks, "Targeted Volley", note, spawn, true)),
                    ("_harpVolleyTargetedAttackEmpowered", Patterns(attacks, "Targeted Volley+", note, spawn, true)),
                    ("_attackDuration", Beats(8f)), ("_windupDuration", Beats(2f)), ("_cooldown", Beats(8f)));
                var idle = attacks.Child("Idle").Add<IdleAttack>(("_boss", meggy), ("_minIdleTime", Beats(2f)), ("_maxIdleTime", Beats(4f)));

                // The imps mirror each other at x = -2.5 and x = 2.5, one unit above Meggy.
                var imps = new List<Imp> { MakeImp(go, "Imp A", new Vector3(-2.5f, 1f), note), MakeImp(go, "Imp B", new Vector3(2.5f, 1f), note) };
                // Each imp's buddy is the other one: i = 0 takes imps[1] and i = 1 takes imps[0].
                // This only works because the list holds exactly two imps.
                for (int i = 0; i < 2; i++)
                    imps[i].GetComponentInChildren<ImpTackle>().Set("_imp", imps[i]).Set("_buddy", imps[1 - i]).Set("_impTackleAttack", tackle);
                meggy.Set("_imps", imps).Set("_meggyCollision", collision);
                // Meggy's state map has three entries; a state missing from it has no attack.
                meggy.Set("_bossAttacks", new Dictionary<EMeggyState, BossAttack>
                {
                    [EMeggyState.Idle] = idle, [EMeggyState.FlatPress] = flatPress, [EMeggyState.HarpVolley] = harp,
                });
            });
            return Pool("Bosses/TheMeggy", prefab, 1, false);
        }

        /// <summary>
        /// Builds one imp as a child of Meggy and returns its Imp component. Its home point is a
        /// separate child of Meggy, so it stays where it was placed while the imp moves.
        /// </summary>
        static Imp MakeImp(GameObject meggy, string name, Vector3 home, PoolableObjectReference bullet)
        {
            var point = meggy.Child(name + " Home");
            point.transform.localPosition = home;
            var go = meggy.Child(name);
            // The imp starts exactly on its home point.
            go.transform.localPosition = home;
            go.layer = EnemyLayer;
            go.Add<ManuallyInitialized>(("_collectManualInitializes", true));
            go.Add<CharacterStats>(("_baseStats", CharacterStats(1f, 6f, 10f)));
            go.Add<Rigidbody2D>();
            var pivot = go.Child("Pivot");
            // The sprite sits under Pivot, which is handed to the imp as its rotation pivot.
            var visual = pivot.Child("Visual", typeof(Animator), typeof(SpriteRenderer));
            visual.GetComponent<SpriteRenderer>().sprite = Make.Blank;
            var shadow = pivot.Child("Shadow", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            var move = go.Add<EnemyMovement>(("_movementPattern", EMovementPattern.StandStill));
            var anim = visual.Add<EnemyAnimation>(("_enemyMovement", move), ("_randomAnimationStartPoint", false));
            var spawn = go.Child("Spawn").transform;
            var attacks = go.Child("Attacks");
            // Two tackles per use, with separate stats for the normal and the empowered tackle.
            var tackle = attacks.Child("Imp Tackle").Add<ImpTackle>(("_amountTackles", 2), ("_animation", anim),
                ("_impTackleStats", Stats(attacks, "Tackle Stats", 20f, 0.5f, 1.5f)), ("_impTackleStatsEmpowered", Stats(attacks, "Tackle Stats+", 30f, 0.5f, 2f)),
                ("_flyUpSprite", Make.Blank), ("_crashdownSprite", Make.Blank), ("_windupDuration", Beats(2f)),
                ("_flyUpOffset", new Vector2(0, 8f)), ("_crashdownOffset", new Vector2(0, 8f)), ("_cooldown", Beats(16f)));
            // The imp moves 2 to 6 units while keeping a minimum distance of 6 from the target,
            // then fires its volley set; two Patterns calls give the normal and empowered volleys
            // separate sets.
            var tricks = attacks.Child("Impish Tricks").Add<ImpishTricks>(("_movement", move), ("_animation", anim),
                ("_minMoveDistance", 2f), ("_maxMoveDistance", 6f), ("_minDistanceFromTarget", 6f),
                ("_impVolleyAttack", Patterns(attacks, "Imp Volley", bullet, spawn, false, true)),
                ("_impVolleyAttackEmpowered", Patterns(attacks, "Imp Volley+", bullet, spawn, false, true)),
                ("_attackDuration", Beats(4f)), ("_cooldown", Beats(4f)));
            var idle = attacks.Child("Idle").Add<EnemyIdleAttack>(("_minIdleTime", Beats(1f)), ("_maxIdleTime", Beats(2f)), ("_cooldown", Beats(1f)));
            // The move range of 0 to 0.1 makes this return land practically on the home point it
            // is given through _targetPoint.
            var back = attacks.Child("Return To Meggy").Add<EnemyMoveToPoint>(("_movement", move), ("_minMoveDistance", 0f), ("_maxMoveDistance", 0.1f), ("_cooldown", Beats(1f)));
            // The Return To Meggy move is kept outside the state map, and ImpishTricks is the
            // state the imp continues in when a tackle is requested.
            return go.Add<Imp>(("_rotationPivot", pivot.transform), ("_renderer", visual.GetComponent<SpriteRenderer>()),
                ("_shadowRenderer", shadow), ("_animation", anim), ("_movement", move), ("_targetPoint", point.transform),
                ("_returnToMaggy", back), ("_stateToContinueWhenRequestingTackle", EImpState.ImpishTricks),
                ("_attacks", new Dictionary<EImpState, EnemyAttack>
                {
                    [EImpState.Idle] = idle, [EImpState.ImpTackle] = tackle, [EImpState.ImpishTricks] = tricks,
                }));
        }
    }
}
