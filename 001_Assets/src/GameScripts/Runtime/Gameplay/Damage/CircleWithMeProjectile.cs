/*
 * Projectile that, a set delay after launch, spawns a second projectile aimed at the nearest enemy
 * within range. Initialize arms the countdown only when the ActivationChance stat is non-zero, and
 * it stores the context whose stats and source object the spawned projectile inherits. FixedUpdate
 * runs the countdown, and a callback launches the spawned projectile. A value of -1 in the
 * remaining time means the spawn is disarmed, and SoftDestroy puts that back.
 */
using Sirenix.Serialization;
using SellaDor.Pooling;
using UnityEngine;

public class CircleWithMeProjectile : Projectile
{
        [Space]
        [Header("CircleWithMe Parameters")]
        [SerializeField]
        private PoolableObjectReference _projectileToSpawn;

        [SerializeField]
        private float _range = 5.0f;
        
        [SerializeField]
        private BeatSecondVariable _timeUntilSpawn = new BeatSecondVariable(0.5f, isInBeats: true);

        private ProjectileContext _projectileContext;
        
        private float _remainingTimeUntilSpawn = -1;

        
        public override void Initialize(InitializationContext context)
        {
            base.Initialize(context);
            var projectileContext = context as ProjectileContext;

            if(projectileContext == null)
                return;

            // A total ActivationChance of exactly 0 leaves the timer at -1 and the context null,
            // so this projectile never spawns anything.
            if ((projectileContext.LinkedStats.GetBuffedStat(EWeaponStatType.ActivationChance) +
                projectileContext.DynamicStats.GetStat(EWeaponStatType.ActivationChance)).GetAmount() == 0)
            {
                return;
            }
            
            // A delay of zero or less never spawns, because FixedUpdate counts down only while the
            // value is above 0.
            _remainingTimeUntilSpawn = (float)_timeUntilSpawn.GetSeconds();
            _projectileContext = projectileContext;
        }

        public override void SoftDestroy()
        {
            base.SoftDestroy();
            
            _projectileContext = null;
            
            _remainingTimeUntilSpawn = -1;
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            
            // Fires at most once per initialization. Once the value drops below 0 this branch no
            // longer runs.
            if(_remainingTimeUntilSpawn > 0)
            {
                _remainingTimeUntilSpawn -= Time.fixedDeltaTime;

                if(_remainingTimeUntilSpawn < 0)
                {
                    var target = GetClosestTarget();

                    // If no enemy is in range when the timer expires, nothing spawns and there is
                    // no retry.
                    if(target != null)
                    {
                        PooledObjects.Instance.AcquireObject(_projectileToSpawn,
                            new ProjectileContext(_projectileContext.SourceObject, transform.position,
                                Quaternion.identity, null, _projectileContext.LinkedStats, 
                                _projectileContext.DynamicStats, target, target.position), OnProjectileSpawned);
                    }
                }
            }
        }

        /// <summary>
        /// Uses squared distances, which keeps the same ordering without square roots. Returns null
        /// when the circle contains no collider on the enemy layer. On a tie, the first collider
        /// found wins.
        /// </summary>
        protected Transform GetClosestTarget()
        {
            var allObjects = Physics2D.OverlapCircleAll(transform.position, _range, _enemyLayer);

            GameObject minDistanceObject = null;
            float minSquareDistance = float.MaxValue;

            foreach (var obj in allObjects)
            {
                var go = obj.gameObject;
                var squareDistance = (obj.transform.position - transform.position).sqrMagnitude;

                if(squareDistance < minSquareDistance)
                {
                    minSquareDistance = squareDistance;
                    minDistanceObject = go;
                }
            }

            return minDistanceObject != null ? minDistanceObject.transform : null;
        }

        /// <summary>
        /// The pool runs this after the spawned object is initialized, so Launch starts it with the
        /// target already set.
        /// </summary>
        private void OnProjectileSpawned(ManuallyInitialized spawnedProjectile)
        {
            if(spawnedProjectile.TryGetComponent<Projectile>(out var projectile))
            {
                projectile.Launch();
            }
        }
}
