// War (job 32): moves close to the hero (its damage zone hurting him as it walks), then picks Divide and Conquer
// (telegraphed dashes and a swing), The Coming Storm (wind-up, then damage orbiting War) or Sun Killer (channel, sun
// projectile, dash, cross projectiles). Burning dumpsters around the arena fire projectiles that heal War unless the
// hero destroys them.
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using static Host.BossKit;

namespace Host
{
    public static partial class BossKit
    {
        /// <summary>A telegraphed dash zone (GrandioseDashDamage): preview and mask children and a box collider.</summary>
        public static PoolableObjectReference DashZone(string key) => Damage<GrandioseDashDamage>(key, (go, d) =>
        {
            // The box is a 2 by 1 trigger; the damage component holds it as _collider, next to the
            // preview and mask children.
            var box = go.Add<BoxCollider2D>(("m_Size", new Vector2(2f, 1f)), ("m_IsTrigger", true));
            d.Set("_previewArea", Preview(go)).Set("_maskArea", Preview(go, "Mask")).Set("_collider", box);
        }, 0.1f, 2);

        /// <summary>A scythe or sword swing (DeathScytheDamage): a preview child and a collider turned on at the hit (the swing's
        /// lifetime stat lasts its preview and the swing).</summary>
        public static PoolableObjectReference Swing(string key) => Damage<DeathScytheDamage>(key, (go, d) =>
        {
            // With an offset of 1.5 and a height of 3, the box spans y = 0 to 3, so it sits
            // entirely above the object's origin and reaches 2 units to each side.
            var box = go.Add<BoxCollider2D>(("m_Size", new Vector2(4f, 3f)), ("m_Offset", new Vector2(0, 1.5f)), ("m_IsTrigger", true));
            d.Set("_previewArea", Preview(go)).Set("_collider", box);
        }, 0.1f, 2);

        /// <summary>
        /// A plain AOE burst that any boss can reuse; here it serves as the Sun Killer explosion.
        /// </summary>
        public static PoolableObjectReference Explosion(string key) => Damage<AOE>(key, null, 1f, 8);

        /// <summary>
        /// Builds War's pooled prefab: the damage objects and the dumpster pool first, then the
        /// body, its damage zone, its attacks and the state maps that reference them.
        /// </summary>
        public static PoolableObjectReference MakeWar()
        {
            // One dash zone serves both the Divide and Conquer dashes and the Sun Killer dash.
            var dash = DashZone("War/DashZone");
            var swing = Swing("War/Swing");
            var trail = Damage<DamagingArea>("War/Trail", null, 0.8f, 8);
            var storm = Damage<TheComingStormDamage>("War/TheComingStorm", (go, d) =>
            {
                var orbit = go.Child("Orbit");
                var colliders = new List<EventCollider>();
                // Four blades on a ring of radius 4: rotating (0, 4) by i × 90° puts them at (0,
                // 4), (-4, 0), (0, -4) and (4, 0) under the Orbit child.
                for (int i = 0; i < 4; i++)
                {
                    var blade = orbit.Child("Blade " + i);
                    blade.transform.localPosition = Quaternion.Euler(0, 0, i * 90f) * new Vector3(0, 4f, 0);
                    blade.Add<CircleCollider2D>(("m_Radius", 1f), ("m_IsTrigger", true));
                    // Each blade's EventCollider reacts to the player layers, and all four are
                    // collected so the storm damage gets them as its linked colliders.
                    colliders.Add(blade.Add<EventCollider>(("_interactingLayers", PlayerMask)));
                }
                d.Set("_orbitParent", orbit.transform).Set("_linkedColliders", colliders);
            }, 0.1f, 1);
            // The channel projectile stays where it is spawned, unlike the sun and cross
            // projectiles, which keep the default targeting.
            var channel = Projectile<Projectile>("War/SunChannel", (go, p) => p.Set("_targetingType", EProjectileTargeting.StayAtPosition), 1);
            var sun = Projectile<Projectile>("War/Sun", null, 1);
            var cross = Projectile<Projectile>("War/SunCross");
            var burst = Explosion("War/SunExplosion");
            // The dumpster fire carries a heal percentage of 0.01, set on its projectile
            // component.
            var fire = Projectile<DumpsterProjectile>("War/DumpsterFire", (go, p) => p.Set("_percentageHeal", 0.01f));
            // The pool holds 4 dumpsters, the same number War is given as _dumpsterCount further
            // down.
            var dumpster = Pool("Bosses/War/Dumpster", Make.Prefab("War/Dumpster", go =>
            {
                go.layer = EnemyLayer;
                go.Ensure<ManuallyInitialized>();
                var stats = go.Add<CharacterStats>(("_baseStats", CharacterStats(60f, 0f, 0f)));
                var renderer = go.Add<SpriteRenderer>();
                renderer.sprite = Make.Blank;
                // The health renderer list is left empty; the dumpster's sprite renderer goes to
                // the Dumpster component instead.
                go.Add<EnemyHealth>(("_linkedStats", stats), ("_renderers", new List<SpriteRenderer>()));
                // This box is not a trigger and becomes the dumpster's _healthCollider.
                var hit = go.Add<BoxCollider2D>(("m_Size", new Vector2(2f, 2f)));
                // The dumpster checks for the player within a range of 3 and switches between its
                // enabled and disabled sprites.
                go.Add<Dumpster>(("_rangeToCheck", 3f), ("_layersToCheck", PlayerMask), ("_fireToSpawn", fire),
                    ("_fireStats", Stats(go, "Fire Stats", 10f, 6f, 1f, 5f)), ("_renderer", renderer),
                    ("_enabledSprite", Make.Blank), ("_disabledSprite", Make.Blank), ("_healthCollider", hit), ("_parent", go.transform));
            }), 4, false);

            var prefab = Make.Prefab("War", go =>
            {
                var war = Body<War, EnemyMovement, EnemyAnimation>(go, "Bosses/War", 5000f, 4f, ("_movementPattern", EMovementPattern.StandStill));
                var anim = Animation(go);
                go.Add<UpdateKillStatOnDeathBosses>(("_enemyType", EEnemyType.Brutus));   // its kills and fight time in the run's statistics (job 62)
                // The zone stays inactive here; only the move attack receives it.
                var zone = go.Child("Damage Zone");   // what hurts the hero while War walks at him
                zone.layer = EnemyLayer;
                zone.Add<CircleCollider2D>(("m_Radius", 2.5f), ("m_IsTrigger", true));
                // The aura takes War's own CharacterStats and hits the player layers, with a
                // latency of 0.5.
                zone.Add<AuraEnemy>(("_characterStats", go.GetComponent<CharacterStats>()), ("_enemyLayer", PlayerMask), ("latency", 0.5f), ("_origin", go));
                zone.SetActive(false);
                var attacks = go.Child("Attacks");
                // The move lasts between 2 and 4 beats.
                var move = attacks.Child("Move To Player").Add<MoveToTargetAndDamageAttack>(("_boss", war), ("_minMoveDuration", Beats(2f)), ("_maxMoveDuration", Beats(4f)),
                    ("_damageZone", zone));
                // Three dashes, with three trail pieces spawned per dash, followed by the swing.
                var divide = attacks.Child("Divide And Conquer").Add<DivideAndConquerAttack>(("_linkedBoss", war), ("_animation", anim),
                    ("_dashCount", 3), ("_dashDamage", dash), ("_swingDamage", swing), ("_trailDamage", trail), ("_amountOfTrailToSpawnPerDash", 3),
                    ("_dashStats", Stats(attacks, "Dash Stats", 30f, 1f, 1f)), ("_dashStatsEmpowered", Stats(attacks, "Dash Stats+", 40f, 1f, 1f)),
                    ("_swingStats", Stats(attacks, "Swing Stats", 30f, 3f, 2f)), ("_swingStatsEmpowered", Stats(attacks, "Swing Stats+", 40f, 3f, 2.5f)),
                    ("_trailStats", Stats(attacks, "Trail Stats", 10f, 4f, 1f)), ("_cooldown", Beats(8f)),
                    ("_dashPreviewDuration", Beats(2f)), ("_dashIntroDuration", Beats(0.5f)), ("_dashDuration", Beats(1f)),
                    ("_swingPreviewDuration", Beats(2f)), ("_swingIntroDuration", Beats(0.5f)), ("_swingDuration", Beats(1f)));
                var comingStorm = attacks.Child("The Coming Storm").Add<TheComingStorm>(("_boss", war), ("_animation", anim),
                    ("_damageToSpawn", storm), ("_damageStats", Stats(attacks, "Storm Stats", 20f, 8f, 1f)),
                    ("_damageStatsEmpowered", Stats(attacks, "Storm Stats+", 30f, 8f, 1.2f)), ("_windupTime", Beats(2f)),
                    ("_minMoveDuration", Beats(4f)), ("_maxMoveDuration", Beats(8f)), ("_cooldown", Beats(12f)));
                // Both channel stat sets start with 0, unlike every other damage stat set here.
                var sunKiller = attacks.Child("Sun Killer").Add<SunKillerAttack>(("_linkedBoss", war), ("_animation", anim),
                    ("_channelDamage", channel), ("_channelStats", Stats(attacks, "Channel Stats", 0f, 4f, 2f)), ("_channelStatsEmpowered", Stats(attacks, "Channel Stats+", 0f, 4f, 2f)),
                    ("_dashDamage", dash), ("_dashStats", Stats(attacks, "Sun Dash Stats", 30f, 1f, 1f)), ("_dashStatsEmpowered", Stats(attacks, "Sun Dash Stats+", 40f, 1f, 1f)),
                    ("_sunDamage", sun), ("_sunProjectileStats", Stats(attacks, "Sun Stats", 40f, 4f, 2f, 8f)), ("_sunProjectileStatsEmpowered", Stats(attacks, "Sun Stats+", 50f, 4f, 2f, 10f)),
                    ("_crossProjectileDamage", cross), ("_crossProjectileStats", Stats(attacks, "Cross Stats", 15f, 3f, 1f, 8f, 4f)), ("_crossProjectileStatsEmpowered", Stats(attacks, "Cross Stats+", 20f, 3f, 1f, 10f, 8f)),
                    ("_explosionDamage", burst), ("_explosionStats", Stats(attacks, "Explosion Stats", 30f, 0.5f, 3f)), ("_explosionStatsEmpowered", Stats(attacks, "Explosion Stats+", 40f, 0.5f, 4f)),
                    ("_cooldown", Beats(16f)), ("_warningDuration", Beats(2f)), ("_dashPreviewDuration", Beats(2f)), ("_dashIntroDuration", Beats(1f)),
                    ("_dashDuration", Beats(1f)), ("_postExplosionSwingDuration", Beats(1f)));
                // Walking toward the hero is kept in its own map, apart from the three attacks.
                war.Set("_movementStates", new Dictionary<EWarState, BossAttack> { [EWarState.MoveToPlayerClose] = move });
                war.Set("_attacks", new Dictionary<EWarState, BossAttack>
                {
                    [EWarState.DivideAndConquer] = divide, [EWarState.TheComingStorm] = comingStorm, [EWarState.SunKiller] = sunKiller,
                });
                // The dumpsters are placed at a distance of 10. The trigger cooldown (4 beats) and
                // the enable cooldown (15 beats) are separate timers.
                war.Set("_dumpsterCount", 4).Set("_dumpsterDistance", 10f).Set("_dumpsterFireReference", dumpster)
                    .Set("_dumpsterTriggerCooldown", Beats(4f)).Set("_dumpsterEnableCooldown", Beats(15f));
            });
            return Pool("Bosses/War", prefab, 1, false);
        }
    }
}
