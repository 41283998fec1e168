/*
 * Fires player projectiles: AquireDamage reads the buffed projectile count and interval, picks an
 * initial target, and either fires every shot in one frame or starts FireAtInterval to fire one
 * shot per interval. Each shot in FireProjectile may pick its target again according to the
 * sequence type, then takes its spawn point from GetSpawnPosition and its aim point from
 * GetTargetPosition, and asks the object pool for a projectile built from those values. The shots
 * of one activation share _target, _randomDirection and the _shotEnemies list, which
 * GetClosestTargetTo fills as a side effect. A new activation stops any pending interval routine,
 * and Shoot later launches the pooled projectile.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Peldedex.Logs;

/// <summary>
/// Chooses how FireProjectile picks a target for each shot and how GetTargetPosition turns it into
/// an aim point.
/// </summary>
public enum EProjectileSequenceType {
    Invalid = 0,
    [Tooltip("Needs enemies to spawn")] SingleTarget = 1,
    [Tooltip("Needs enemies to spawn")] RandomTarget = 2,
    CenterLastInput = 3,
    [Tooltip("Needs enemies to spawn")] ShotgunFanTargeted = 4,
    RandomInRange = 5,

    /// <summary>
    /// Target is the current move direction, but int the order dependant on count and angle between
    /// </summary>
    [Tooltip("Direction, offset")] ShotgunFanMoveDirection = 6,
    RandomDirectionAtRange = 7,
    SpreadOverAngle = 8,
    [Tooltip("TargetGiven, offset")]
    SingleTargetGiven = 9,
    ShotgunFanRandomDirection = 10,
    [Tooltip("Needs enemies to spawn")] 
    RandomTargetAtRange = 11,
    [Tooltip("given position is the mouse position")]
    MouseFan = 12,
    ClosestEnemyInRange = 13,
    ShotgunFanClosestEnemyInRange = 14,
    ChainClosestEnemyInRange = 15,
}

/// <summary>
/// Chooses where GetSpawnPosition places each projectile relative to the hero transform.
/// </summary>
public enum EProjectileSpawnType {
    Invalid = 0,
    /// <summary>
    /// OFFSET 
    /// Target to enemy
    /// </summary>
    SpawnAtOffsetTargetingEnemy = 1,

    CardinalDirectionWithOffset = 2,

    /// <summary>
    /// OFFSET 
    /// Target to Given
    /// </summary>
    SpawnAtOffsetTargetingGiven = 3,
    BackOfCharacter = 4,
    /// <summary>
    /// Target to given with offset
    /// </summary>
    SpawnAtTargetWithOffset = 5,
    SpawnMinMaxRange = 6,
    SpawnAtOffsetTargetingAngle = 7,
    SpawnAtOffsetRandomDirection = 8,
    PlayerPos = 9
}

public class PlayerProjectileWeapon : PlayerActive {
    [SerializeField] protected EProjectileSequenceType _sequenceType;
    [SerializeField] protected EProjectileSpawnType _spawnType;
    /// <summary>
    /// Serves as the search radius for closest-enemy lookups, as the inner radius of
    /// SpawnMinMaxRange, and as the base distance that the Area stat scales for the random-range
    /// sequences.
    /// </summary>
    [SerializeField] protected float _range = 15;
    [SerializeField] protected float _maxRange = 15;
    [SerializeField] protected float _spawnOffset;
    /// <summary>
    /// Degrees between neighbouring shots of a fan or spread; SpreadOverAngle overwrites it on
    /// every activation.
    /// </summary>
    [SerializeField] protected float _angleBetweenEuler = 10f;
    [SerializeField] protected float _totalAngle = 360;
    [SerializeField] protected float _moveDirectionModifier = 1;
    [SerializeField] protected ECardinalDirection _cardinalDirectionSpawn = ECardinalDirection.North;
    [SerializeField] protected bool _parentToHero = false;
    [SerializeField] protected bool _allowSameEnemy;
    [SerializeField] protected bool _hasToBeSameEnemy = false;

    /// <summary>
    /// Current target, shared by the shots of one activation and read by the spawn and aim
    /// calculations.
    /// </summary>
    protected Transform _target;
    private Coroutine _delayedFireRoutine;

    /// <summary>
    /// Fan direction chosen on the first shot of ShotgunFanRandomDirection and reused by the later
    /// shots.
    /// </summary>
    protected Vector2 _randomDirection = Vector2.zero;

    protected const float FULL_CIRCLE = 360f;
    /// <summary>
    /// Enemies already picked by GetClosestTargetTo in the current activation; used to skip them,
    /// to lock onto the first one or to continue a chain.
    /// </summary>
    private List<GameObject> _shotEnemies = new List<GameObject>();
    /// <summary>
    /// If any of these modes is set, a shot with no live target is skipped rather than fired.
    /// </summary>
    protected bool RequiresTarget {
        get {
            return _sequenceType == EProjectileSequenceType.RandomTarget ||
                   _sequenceType == EProjectileSequenceType.SingleTarget ||
                   _sequenceType == EProjectileSequenceType.ShotgunFanTargeted ||
                   _spawnType == EProjectileSpawnType.SpawnAtOffsetTargetingEnemy ||
                   _sequenceType == EProjectileSequenceType.RandomTargetAtRange ||
                   _sequenceType == EProjectileSequenceType.ClosestEnemyInRange ||
                   _sequenceType == EProjectileSequenceType.ShotgunFanClosestEnemyInRange ||
                   _sequenceType == EProjectileSequenceType.ChainClosestEnemyInRange;            
        }
    }

    public override void AquireDamage(Vector2 target, Transform hero, UnityAction<PlayerActive, ManuallyInitialized> callback) {
        base.AquireDamage(target, hero, callback);
        
        // The count is floored, so a buffed total of 2.7 fires 2 projectiles.
        int projectileCount = Mathf.FloorToInt((_stats.GetBuffedStat(EWeaponStatType.ProjectileCount) + _dynamicStatBuffs.GetStat(EWeaponStatType.ProjectileCount)).GetAmount());
        BeatSecondVariable interval = new BeatSecondVariable((_stats.GetBuffedStat(EWeaponStatType.ProjectileInterval) + _dynamicStatBuffs.GetStat(EWeaponStatType.ProjectileInterval)).GetAmount(), true);

        // A fresh list makes chains and same-enemy locks restart with each activation.
        _shotEnemies = new List<GameObject>();

        // Only one interval routine runs at a time; its remaining shots are dropped when the
        // weapon fires again.
        if(_delayedFireRoutine != null) {
            StopCoroutine(_delayedFireRoutine);
            Log.PostWarning("CanceledShots");
            _delayedFireRoutine = null;
        }

        if (projectileCount <= 0)
            return;
        
        // Spreads the shots evenly over _totalAngle, e.g. 360 degrees and 4 projectiles gives 90
        // degrees between shots.
        if (_sequenceType == EProjectileSequenceType.SpreadOverAngle && projectileCount > 0) {
            _angleBetweenEuler = _totalAngle / projectileCount;
        }
        _target = GetTarget();
        // Target-based modes abort the whole activation when there is no enemy.
        if (_target == null && RequiresTarget)
            return;

        // With no interval, or with a single shot, every projectile is fired in the same frame.
        if (interval.GetSeconds() <= 0f || projectileCount == 1) {
            for (int i = 0; i < projectileCount; i++)
                FireProjectile(projectileCount, i, target, hero, callback);
        } else {
            _delayedFireRoutine = StartCoroutine(FireAtInterval(interval, projectileCount, target, hero, callback));
        }
    }

    private IEnumerator FireAtInterval(BeatSecondVariable interval, int projectileCount, Vector2 target, Transform hero,
                                       UnityAction<PlayerActive, ManuallyInitialized> callback) {
        int i = 0;

        // Fires before waiting, so the first shot leaves at once and the routine ends one interval
        // after the last shot.
        while (i < projectileCount) {
            FireProjectile(projectileCount, i, target, hero, callback);
            yield return new WaitForBeatSeconds(interval);
            i++;
        }

        // Clears the handle so the next activation sees no routine to stop.
        _delayedFireRoutine = null;
    }

    private void FireProjectile(int projectileCount, int index, Vector2 target, Transform hero,
                                UnityAction<PlayerActive, ManuallyInitialized> callback) {
        // Random modes pick a new target for every shot instead of reusing the one chosen in
        // AquireDamage.
        if (_sequenceType == EProjectileSequenceType.RandomTarget ||
            _sequenceType == EProjectileSequenceType.RandomInRange ||
            _sequenceType == EProjectileSequenceType.RandomDirectionAtRange ||
            _sequenceType == EProjectileSequenceType.RandomTargetAtRange) {
            _target = GetTarget();
            if(_target == null && RequiresTarget)
                return;
        }
        
        if (_sequenceType == EProjectileSequenceType.ClosestEnemyInRange || 
            _sequenceType == EProjectileSequenceType.ShotgunFanClosestEnemyInRange) {
            // Searches around the weapon's own transform and replaces the given point with the
            // enemy position, so spawn and aim follow that enemy.
            _target = GetClosestTargetTo(transform.position);
            if(_target != null)
                target = _target.position;
        }
        // Each link searches from the enemy picked last, so the shots hop from enemy to enemy; the
        // first link searches from the weapon.
        if(_sequenceType == EProjectileSequenceType.ChainClosestEnemyInRange) {
            if ( _shotEnemies.Count <= 0 ) {
                _target = GetClosestTargetTo(transform.position);
            } else {
                _target = GetClosestTargetTo(_shotEnemies[_shotEnemies.Count - 1].transform.position);
            }
            if(_target != null)
                target = _target.position;
        }

        if (RequiresTarget) {
            // A target whose object has been deactivated is treated like a missing one, which
            // matters when shots are spread over time.
            if(_target == null || !_target.gameObject.activeSelf) {
                return;
            }
        }

        Vector2 spawnPosition = GetSpawnPosition(target, hero, index);
        // Listeners receive the spawn position before the projectile is requested from the pool.
        OnUse?.Invoke(null, spawnPosition, Quaternion.identity);

        Transform parentTo = null;
        if (_parentToHero) {
            parentTo = hero;
        }

        // The context carries the spawn point, the optional hero parent, the stats and the
        // computed aim point; the pool's callback passes the built object back to the caller
        // together with this weapon.
        PooledObjects.Instance.AcquireObject(_damageReference,
                new ProjectileContext(gameObject, spawnPosition, Quaternion.identity, parentTo, _stats, _dynamicStatBuffs, _target, GetTargetPosition(target, index, projectileCount)),
                (manualInit) => callback?.Invoke(this, manualInit));
    }

    /// <summary>
    /// During a boss fight the boss is always the target; otherwise a random spawned enemy is
    /// chosen, or null when there are none.
    /// </summary>
    protected Transform GetTarget() {
        if (BossSpawner.Instance.IsInFight) {
            return BossSpawner.Instance.CurrentBoss;
        }
        if ( EnemySpawner.Instance.SpawnedEnemies.Count == 0) {
            return null;
        }
        
        int index = Random.Range(0, EnemySpawner.Instance.SpawnedEnemies.Count);
        return EnemySpawner.Instance.SpawnedEnemies[index];
    }

    protected virtual Vector2 GetSpawnPosition(Vector2 givenTarget, Transform playerTransform, int index) {
        Vector2 pos = playerTransform.position;
        switch(_spawnType) {
            case EProjectileSpawnType.PlayerPos:
                return pos;
            case EProjectileSpawnType.SpawnAtOffsetTargetingEnemy:
                // Requires _target, which RequiresTarget guarantees for this spawn type.
                Vector2 direction = _target.position - playerTransform.position;
                return pos + (direction.normalized * _spawnOffset);
            case EProjectileSpawnType.SpawnAtOffsetTargetingGiven:
                direction = givenTarget - (Vector2)playerTransform.position;
                return pos + (direction.normalized * _spawnOffset);
            case EProjectileSpawnType.CardinalDirectionWithOffset:

                direction = playerTransform.up;
                switch (_cardinalDirectionSpawn) {
                    case ECardinalDirection.North:
                        direction = playerTransform.up;
                        break;
                    case ECardinalDirection.East:
                        direction = playerTransform.right;
                        break;
                    case ECardinalDirection.South:
                        direction = -playerTransform.up;
                        break;
                    case ECardinalDirection.West:
                        direction = -playerTransform.right;
                        break;
                    default:
                        break;
                }
                return pos + (direction.normalized * _spawnOffset);
            case EProjectileSpawnType.BackOfCharacter:
                    // Picks the side opposite the dominant move axis, e.g. a move input of (1,
                    // 0.3) spawns to the left of the hero (-right); without a Hero component it
                    // falls through to the zero return.
                    if(playerTransform.TryGetComponent(out Hero hero)) {
                        Vector2 moveDir = hero.HeroMovement.LastViableMoveInput;
                        if(Mathf.Abs(moveDir.x) > Mathf.Abs(moveDir.y)) {
                            if(moveDir.x > 0) {
                                direction = -playerTransform.right;
                            } else {
                                direction = playerTransform.right;
                            }
                        } else {
                            if(moveDir.y > 0) {
                                direction = -playerTransform.up;
                            } else {
                                direction = playerTransform.up;
                            }
                        }
                        return pos + (direction.normalized * _spawnOffset);
                    }
                break;
            case EProjectileSpawnType.SpawnAtTargetWithOffset:

                // Places the projectile beyond the given point, pushed _spawnOffset further along
                // the line from the hero.
                Vector2 givenTargetVector = givenTarget;
                direction = givenTargetVector - (Vector2)playerTransform.position;
                return givenTargetVector + (direction.normalized * _spawnOffset);
            case EProjectileSpawnType.SpawnMinMaxRange:
                // A random angle and a radius between _range and _maxRange give a point in a ring;
                // with both at the default 15 the radius is always 15.
                float randomAngle = Random.Range(0f, FULL_CIRCLE);
                float radius = Random.Range(_range, _maxRange);

                Vector2 offset = new Vector2(
                    Mathf.Cos(randomAngle * Mathf.Deg2Rad),
                    Mathf.Sin(randomAngle * Mathf.Deg2Rad)
                );

                return pos + offset * radius;
            case EProjectileSpawnType.SpawnAtOffsetTargetingAngle:
                // Each index turns the offset by another _angleBetweenEuler degrees around the
                // hero, starting straight up.
                return pos + (Vector2)(Quaternion.Euler(0, 0, (_angleBetweenEuler) * index) * Vector3.up * _spawnOffset);
            case EProjectileSpawnType.SpawnAtOffsetRandomDirection:
                return pos + Random.insideUnitCircle.normalized * _spawnOffset;
            default:
                break;
        }
        // Spawn types not handled above, and BackOfCharacter without a Hero, return the world
        // origin.
        return Vector2.zero;
    }

    protected virtual Vector2 GetTargetPosition(Vector2 givenTarget, int index, int totalAmount) {
        switch (_sequenceType) {
            case EProjectileSequenceType.SingleTarget:
                return _target.position;
            case EProjectileSequenceType.RandomTarget:
                return _target.position;
            case EProjectileSequenceType.ShotgunFanTargeted:
            case EProjectileSequenceType.ShotgunFanClosestEnemyInRange:
                // Half of the fan's total width, so the shots sit symmetrically around the aim
                // direction; for 10 degrees and 3 shots it is 10, giving angles of -10, 0 and 10.
                float offSet = ((_angleBetweenEuler) * (totalAmount - 1)) * 0.5f;
                Vector2 direction = (_target.position - transform.position);
                float currentAngle = index * _angleBetweenEuler;

                // The direction keeps its full length, so every aim point lies at the target's
                // distance from the weapon.
                return transform.position + Quaternion.Euler(0, 0, currentAngle - offSet) * direction;
            case EProjectileSequenceType.RandomInRange:
                Vector2 dir = Random.insideUnitCircle;
                float area = (_stats.GetBuffedStat(EWeaponStatType.Area) + _dynamicStatBuffs.GetStat(EWeaponStatType.Area)).GetAmount();
                // insideUnitCircle can be shorter than 1, so the point falls anywhere inside a
                // disc of radius Area times _range, e.g. up to 15 units for Area 1 and range 15.
                return (Vector2)transform.position + area * _range * dir;
            case EProjectileSequenceType.RandomDirectionAtRange:
                dir = Random.insideUnitCircle;
                // Normalizing puts the point exactly on that radius before the camera's movement
                // modifier scales it.
                dir.Normalize();
                area = (_stats.GetBuffedStat(EWeaponStatType.Area) + _dynamicStatBuffs.GetStat(EWeaponStatType.Area)).GetAmount();
                return (Vector2)transform.position + area * _range * dir * MainCamera.Instance.MovementModifier;
            case EProjectileSequenceType.SpreadOverAngle:
                direction = Vector2.up;
                currentAngle = index * _angleBetweenEuler;

                // The aim point is one unit from the weapon, turned index times the spacing from
                // straight up.
                return transform.position + Quaternion.Euler(0, 0, currentAngle) * direction;
            case EProjectileSequenceType.ShotgunFanMoveDirection:
                offSet = ((_angleBetweenEuler) * (totalAmount - 1)) * 0.5f;
                // Falls back to straight up when there is no hero or no recorded move input, so
                // the fan always has a direction.
                if (Hero.Instance != null && Hero.Instance.HeroMovement != null
                                                 && Hero.Instance.HeroMovement.LastViableMoveInput != Vector2.zero) {
                    direction = Hero.Instance.HeroMovement.LastViableMoveInput * _moveDirectionModifier;
                } else {
                    direction = Vector2.up * _moveDirectionModifier;
                }
                currentAngle = index * _angleBetweenEuler;

                return transform.position + Quaternion.Euler(0, 0, currentAngle - offSet) * direction;
            case EProjectileSequenceType.SingleTargetGiven:
                return givenTarget;
            case EProjectileSequenceType.ShotgunFanRandomDirection:
                offSet = ((_angleBetweenEuler) * (totalAmount - 1)) * 0.5f;

                // Only the first shot draws the direction, so later shots of the same volley fan
                // around it; because insideUnitCircle is not normalized, the aim point lies within
                // one unit of the weapon.
                if (index == 0) {
                    _randomDirection = Random.insideUnitCircle;
                }
                currentAngle = index * _angleBetweenEuler;

                return transform.position + Quaternion.Euler(0, 0, currentAngle - offSet) * _randomDirection;
            case EProjectileSequenceType.RandomTargetAtRange:
                direction = (_target.position - transform.position);
                direction.Normalize();
                area = (_stats.GetBuffedStat(EWeaponStatType.Area) + _dynamicStatBuffs.GetStat(EWeaponStatType.Area)).GetAmount();
                // Aims at the chosen enemy's direction but at the fixed Area-scaled range rather
                // than at the enemy itself.
                return (Vector2)transform.position + area * _range * direction * MainCamera.Instance.MovementModifier;
            case EProjectileSequenceType.MouseFan:
                offSet = ((_angleBetweenEuler) * (totalAmount - 1)) * 0.5f;
                direction = givenTarget - (Vector2)transform.position;
                currentAngle = index * _angleBetweenEuler;
                
                // A cursor inside the spawn offset would put the aim point at or behind the spawn
                // point, so the direction is stretched to twice the offset, e.g. offset 1 and
                // cursor 0.5 away gives a length of 2.
                if (direction.sqrMagnitude <= _spawnOffset * _spawnOffset)
                {
                    const float foolProofOffsetModifier = 2f;
                    direction = _spawnOffset * foolProofOffsetModifier * direction.normalized;
                }

                return transform.position + Quaternion.Euler(0, 0, currentAngle - offSet) * direction;
                
            default:
                break;
        }
        // Sequence types not handled above aim at the world origin.
        return Vector2.zero;
    }

    public override Damage Shoot(ManuallyInitialized damage, Vector2 target, Transform hero) {
        // Launches only if the pooled object has a Projectile; the returned value is that
        // projectile, or null when the object has none.
        if (damage.TryGetComponent(out Projectile proj))
            proj.Launch();
        OnPostShoot?.Invoke(this);
        return proj;
    }

    protected Transform GetClosestTargetTo(Vector3 centerPosition) {
        // In locked mode every call after the first returns the first enemy hit, without searching
        // again.
        if (_hasToBeSameEnemy && _shotEnemies.Count >= 1) {
            return _shotEnemies[0].transform;
        }

        // Only colliders on the target layers within _range of the center are considered.
        Collider2D[] allFound = Physics2D.OverlapCircleAll(centerPosition, _range, (int)_targetLayer);

        GameObject closest = null;
        float sqDistance = float.MaxValue;

        foreach (var found in allFound) {
            GameObject go = found.gameObject;
            // Enemies already shot are skipped unless repeats are allowed; squared distances rank
            // the rest without square roots.
            if (_allowSameEnemy || !_shotEnemies.Contains(go)) {
                float currentSqDist = (found.transform.position - centerPosition).sqrMagnitude;
                if (currentSqDist < sqDistance) {
                    sqDistance = currentSqDist;
                    closest = go;
                }
            }
        }
        // The winner is recorded, so chain and exclusion logic see it on the next call; with
        // nothing new in range and repeats allowed, the first enemy shot is returned again.
        if (closest != null) {
            _shotEnemies.Add(closest);
            return closest.transform;
        } else if ( _shotEnemies.Count > 0 && _allowSameEnemy) {
            return _shotEnemies[0].transform;
        }
        return null;
    }
}
