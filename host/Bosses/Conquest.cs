// Conquest (job 31): the giant body (Conquest + ConquestMovement) and its two pooled hands; each hand counts beats and
// picks Metal Fingers (its "unique" attack), The Snap, The Walk or Seismic Fist, and moves or idles between them. It
// brings its own imps through the fight (EnemySpawnerBoss, job 30).
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using static Host.BossKit;

namespace Host
{
    public static partial class BossKit
    {
        public static PoolableObjectReference MakeConquest()
        {
            var hands = new[] { MakeHand("Left"), MakeHand("Right") };
            // Both hands are built before the body prefab, so their pool references already exist
            // when the callback sets _leftHand and _rightHand at its end. The left hand is index 0
            // and the right hand is index 1.
            var prefab = Make.Prefab("Conquest", go =>
            {
                // A trigger circle of radius 6 on the hero's layer, handed to ConquestMovement as
                // its player-nearby sensor.
                var near = go.Child("Player Nearby").Add<EventCollider>(("_interactingLayers", PlayerMask));
                near.gameObject.Add<CircleCollider2D>(("m_Radius", 6f), ("m_IsTrigger", true));
                // Unlike the player sensor, this radius-3 trigger is given an empty layer mask
                // (0).
                var obstacle = go.Child("Obstacle Nearby").Add<EventCollider>(("_interactingLayers", (LayerMask)0));
                obstacle.gameObject.Add<CircleCollider2D>(("m_Radius", 3f), ("m_IsTrigger", true));
                // Conquest has 4000 base health and speed 2. The teleport timing is all in beats:
                // a 16-beat cooldown, 8 beats near the hero or stuck before it moves, and 1 beat
                // each to vanish and to appear. It teleports within 5 to 10 units of the center.
                var boss = Body<Conquest, ConquestMovement, EnemyAnimation>(go, "Bosses/Conquest", 4000f, 2f,
                    ("_movementPattern", EMovementPattern.StandStill), ("_playerNearbyCollider", near),
                    ("_obstacleNearbyCollider", obstacle), ("_teleportRangeFromCenter", new Vector2(5f, 10f)),
                    ("_teleportCooldown", Beats(16f)), ("_timeUntilTeleportNearPlayer", Beats(8f)),
                    ("_timeUntilTeleportWhenStuck", Beats(8f)), ("_teleportVanishDuration", Beats(1f)),
                    ("_teleportAppearDuration", Beats(1f)));
                // Body places EnemyAnimation on the Pivot/Visual child, not on the root.
                // Animation(go) finds it by searching children, so this line must come after Body
                // has added both components.
                go.GetComponent<ConquestMovement>().Set("_enemyAnimation", Animation(go));
                go.Add<UpdateKillStatOnDeathBosses>(("_enemyType", EEnemyType.Carlos));   // its kills and fight time in the run's statistics (job 62)
                // There is one period of 600 seconds. It sends bursts of 2 every 8 seconds, 6
                // units away inside a radius-2 area, with a minimal count of 2. The only entry has
                // relative chance 1, so every spawn is an Imp.
                go.Add<EnemySpawnerBoss>(("_spawnPeriods", new List<EnemySpawnPeriod>   // its own imps, around it through the fight (job 30)
                {
                    new EnemySpawnPeriod
                    {
                        // Events is an empty list rather than null, as in the other spawn periods
                        // here.
                        WaveDuration = 600f, MinimalEnemyCount = 2, SpawnInterval = 8f, Events = new List<SpawnData>(),
                        WaveSpawnData = new SpawnData
                        {
                            SpawnRateType = ESpawnRateType.SpawnsPerBurst, AmountOfSpawns = 2, SpawnType = ESpawnType.AreaAtDistance, SpawnDistance = 6f, SpawnAreaRadius = 2f,
                            Enemies = new List<EnemySpawn> { new EnemySpawn { RelativeSpawnChance = 1f, PooledEnemy = World.Enemies["Imp"] } },
                        },
                    },
                }));
                // Set returns the component, so both hands are assigned in one chain.
                boss.Set("_leftHand", hands[0]).Set("_rightHand", hands[1]);
            });
            return Pool("Bosses/Conquest", prefab, 1, false);
        }

        /// <summary>
        /// Builds one hand: first the pools for its attacks, then the hand prefab whose attack
        /// components point at them. It ends by pooling that prefab with size 1, pregenerated with
        /// the level.
        /// </summary>
        static PoolableObjectReference MakeHand(string side)
        {
            // Three fingers, named Finger 1 to 3 from i + 2, sit at x = -1.5, 0 and 1.5 and y = 4.
            // Each has a preview and a 1 by 8 trigger box. Damage also puts its own radius-1
            // circle trigger on the root.
            var metalFingers = Damage<MetalFingersDamage>("Conquest/MetalFingers", (go, d) =>
            {
                var previews = new List<GameObject>();
                var colliders = new List<Collider2D>();
                for (int i = -1; i <= 1; i++)
                {
                    var finger = go.Child("Finger " + (i + 2));
                    finger.transform.localPosition = new Vector3(i * 1.5f, 4f, 0);
                    previews.Add(Preview(finger));
                    colliders.Add(finger.Add<BoxCollider2D>(("m_Size", new Vector2(1f, 8f)), ("m_IsTrigger", true)));
                }
                d.Set("_previewAreas", previews).Set("_damageColliders", colliders);
            });
            // There are eight sectors, each rotated i * 45 degrees. For example, i = 3 covers
            // angles 135 to 180. Each sector's 2 by 6 box is offset 3 along local up, so it
            // reaches from the center out to 6. The sectors start inactive.
            var snap = Damage<TheSnapDamage>("Conquest/TheSnap", (go, d) =>
            {
                var areas = new List<SnapArea>();
                for (int i = 0; i < 8; i++)
                {
                    var full = go.Child("Snap Area " + i);
                    full.transform.localRotation = Quaternion.Euler(0, 0, i * 45f);
                    var preview = Preview(full);
                    var box = full.Add<BoxCollider2D>(("m_Size", new Vector2(2f, 6f)), ("m_Offset", new Vector2(0, 3f)), ("m_IsTrigger", true));
                    full.SetActive(false);
                    areas.Add(new SnapArea { AreaAngle = new Vector2Int(i * 45, i * 45 + 45), FullArea = full, PreviewArea = preview, DamageArea = box });
                }
                var hand = go.Child("Hand", typeof(Animator), typeof(SpriteRenderer));
                // The root's only Collider2D is the radius-1.5 circle that Damage adds, since the
                // boxes sit on children. GetComponent therefore returns that circle as
                // _centerCollider.
                d.Set("_previewArea", Preview(go)).Set("_snapAreas", areas).Set("_areasAheadOfPlayer", 1)
                    .Set("_animator", hand.GetComponent<Animator>()).Set("_handSprite", hand.GetComponent<SpriteRenderer>())
                    .Set("_centerCollider", go.GetComponent<Collider2D>());
            }, 1.5f, 1);
            // The rings are scaled 4, 8 and 12. Each mask is scaled like the ring before it (0, 4,
            // 8), and Radius spans (i-1)*2 to i*2, giving bands of 0–2, 2–4 and 4–6. The masks are
            // children of the root, not of their ring.
            var seismic = Damage<SeismicFistDamage>("Conquest/SeismicFist", (go, d) =>
            {
                var areas = new List<SeismicFistArea>();
                for (int i = 1; i <= 3; i++)
                {
                    var full = go.Child("Ring " + i);
                    full.transform.localScale = new Vector3(i * 4f, i * 4f, 1);
                    var preview = Preview(full);
                    var mask = go.Child("Mask " + i);
                    mask.transform.localScale = new Vector3((i - 1) * 4f, (i - 1) * 4f, 1);
                    full.SetActive(false);
                    mask.SetActive(false);
                    areas.Add(new SeismicFistArea { Radius = new Vector2Int((i - 1) * 2, i * 2), FullArea = full, PreviewArea = preview, Mask = mask, SpawnScale = Vector3.one });
                }
                var hand = go.Child("Hand", typeof(Animator), typeof(SpriteRenderer));
                d.Set("_previewArea", Preview(go)).Set("_seismicFistAreas", areas)
                    .Set("_animator", hand.GetComponent<Animator>()).Set("_handSprite", hand.GetComponent<SpriteRenderer>())
                    .Set("_centerCollider", go.GetComponent<Collider2D>());
            }, 1.5f, 1);
            // The Walk's bullet uses the Projectile helper with its default pool of 12. It moves
            // in its target direction and is not destroyed when it reaches that point.
            var walkProjectile = Projectile<Projectile>("Conquest/TheWalkProjectile");
            // Each wave has seven spawn points at x = -9 to 9 in steps of 3, all at y = 12, and
            // each fires the shared projectile pool. Three waves are pooled.
            var walkWave = Pool("Bosses/Conquest/TheWalkWave", Make.Prefab("Conquest/TheWalkWave", go =>
            {
                go.Ensure<ManuallyInitialized>();
                var points = new List<Transform>();
                for (int i = -3; i <= 3; i++)
                {
                    var p = go.Child("Spawn " + i);
                    p.transform.localPosition = new Vector3(i * 3f, 12f, 0);
                    points.Add(p.transform);
                }
                go.Add<TheWalkProjectileWeapon>(("_spawnPoints", points), ("_projectile", walkProjectile));
            }), 3);

            // The hand body has base stats of 1 health, speed 4 and damage 10. Unlike Body, it
            // gets no EnemyHealth or body collider.
            var prefab = Make.Prefab(side + " Hand", go =>
            {
                go.layer = EnemyLayer;
                go.Ensure<ManuallyInitialized>();
                go.Add<CharacterStats>(("_baseStats", CharacterStats(1f, 4f, 10f)));
                go.Add<Rigidbody2D>();
                var pivot = go.Child("Pivot");
                var visual = pivot.Child("Visual", typeof(Animator), typeof(SpriteRenderer));
                visual.GetComponent<SpriteRenderer>().sprite = Make.Blank;
                var shadow = pivot.Child("Shadow", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
                var move = go.Add<EnemyMovement>(("_movementPattern", EMovementPattern.StandStill));
                var anim = visual.Add<EnemyAnimation>(("_enemyMovement", move), ("_randomAnimationStartPoint", false));
                // The hand is given 4 beats between attacks, a unique-attack interval of 4 and a
                // unique-attack timing of 2.
                var hand = go.Add<Hand>(("_rotationPivot", pivot.transform), ("_renderer", visual.GetComponent<SpriteRenderer>()),
                    ("_shadowRenderer", shadow), ("_animation", anim), ("_movement", move),
                    ("_beatsBetweenAttacks", 4), ("_uniqueAttackInterval", 4), ("_uniqueAttackTiming", 2));
                var attackParent = go.Child("Attack Parent").transform;
                var attacks = go.Child("Attacks");
                // The base and empowered versions share one pool and differ only in stats: damage
                // 25 with lifetime 4 against damage 35 with lifetime 3. All stat blocks are
                // created as children of Attacks.
                var fingers = attacks.Child("Metal Fingers").Add<MetalFingers>(("_linkedHand", hand), ("_attackParent", attackParent),
                    ("_metalFingersAttack", metalFingers), ("_metalFingersEmpoweredAttack", metalFingers),
                    ("_baseVersionStats", Stats(attacks, "Metal Fingers Stats", 25f, 4f)),
                    ("_empoweredVersionStats", Stats(attacks, "Metal Fingers Empowered Stats", 35f, 3f)),
                    ("_animation", anim), ("_cooldown", Beats(8f)));
                // The Snap and Seismic Fist are the same MultiAreaHandAttack. Only the pool placed
                // in _theSnapAttack differs, and Seismic Fist's pool goes into that same field.
                // Both use 4 areas, area 2 (empowered 2.5) and a 16-beat cooldown. The vanish is
                // timed in beats, while the post-attack and appear durations are 0.5 seconds.
                MultiAreaHandAttack Area(string name, PoolableObjectReference damage) => attacks.Child(name).Add<MultiAreaHandAttack>(
                    ("_theSnapAttack", damage), ("_linkedHand", hand), ("_movement", move), ("_animation", anim),
                    ("_baseVersionStats", Stats(attacks, name + " Stats", 20f, 1f, 2f)),
                    ("_empoweredVersionStats", Stats(attacks, name + " Empowered Stats", 30f, 1f, 2.5f)),
                    ("_vanishDuration", Beats(2f)), ("_postAttackDuration", Seconds(0.5f)), ("_appearDuration", Seconds(0.5f)),
                    ("_reappearDistance", 8f), ("_amountOfAreas", 4), ("_cooldown", Beats(16f)));
                // The Walk uses a single wave pool with 2 beats between waves. Its projectiles
                // have speed 6 (empowered 8), lifetime 8 and damage 15 (empowered 20).
                var walk = attacks.Child("The Walk").Add<TheWalk>(("_attackWaves", new List<PoolableObjectReference> { walkWave }),
                    ("_timeBetweenWaves", Beats(2f)), ("_baseVersionStats", Stats(attacks, "The Walk Stats", 15f, 8f, 1f, 6f)),
                    ("_empoweredVersionStats", Stats(attacks, "The Walk Empowered Stats", 20f, 8f, 1f, 8f)), ("_cooldown", Beats(16f)));
                var idle = attacks.Child("Idle").Add<EnemyIdleAttack>(("_minIdleTime", Beats(1f)), ("_maxIdleTime", Beats(2f)), ("_cooldown", Beats(1f)));
                // The hand moves 2 to 6 units but keeps at least 6 from its target, with a 4-beat
                // cooldown.
                var near = attacks.Child("Move Near").Add<EnemyMoveToArea>(("_movement", move), ("_minMoveDistance", 2f),
                    ("_maxMoveDistance", 6f), ("_minDistanceFromTarget", 6f), ("_cooldown", Beats(4f)));
                // Area is first called here, so the The Snap and Seismic Fist children are created
                // at this point.
                hand.Set("_attacks", new Dictionary<EConquestState, EnemyAttack>
                {
                    [EConquestState.MetalFingers] = fingers, [EConquestState.TheSnap] = Area("The Snap", snap),
                    [EConquestState.TheWalk] = walk, [EConquestState.SeismicFist] = Area("Seismic Fist", seismic),
                });
                // Idle and Move Near are kept in a separate table from the four attacks.
                hand.Set("_moves", new Dictionary<EConquestState, EnemyAttack> { [EConquestState.Idle] = idle, [EConquestState.MoveNear] = near });
            });
            return Pool("Bosses/Conquest/" + side + "Hand", prefab, 1);
        }
    }
}
