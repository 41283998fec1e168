/*
 * Runs a multi-phase boss attack as one coroutine chain: StartAttack records the target and
 * difficulty, MatchIntroTiming steers the boss toward the target until the next beat, and
 * CoreAttack then spawns a channel area, launches a sun projectile, previews a dash zone that
 * tracks the sun, dashes the boss to it, detonates an explosion there and fans cross projectiles
 * out from that point before a swing and a cooldown. Pooled objects arrive through spawn callbacks
 * that store their handles in fields, which the per-frame dash updates and ForceCancel read.
 * _initialMovement holds the boss's earlier movement pattern while it is overridden and is Invalid
 * otherwise, which tells ForceCancel whether to restore it. _coreRoutine stays set through the
 * whole attack and its cooldown, and that is what IsAvailable reports.
 */
using UnityEngine.Events;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;

/// <summary>
/// Boss attack: "Sun Killer"
/// Telegraphs a channel ring, then launches a projectile toward the player while the channel ring
/// runs out and a dash zone appears. After the dash, a burst of cross projectiles spawns from the
/// projectile's position, spread evenly in all directions.
/// </summary>
public class SunKillerAttack : BossAttack
{
    /// <summary>
    /// Strings passed to PlayAnimation and SetAnimationBool on the boss's EnemyAnimation.
    /// </summary>
    private const string SWING = "Swing";
    private const string DASH = "Dash";
    private const string IDLE = "Idle";

    private const string DASH_INTRO = "DashIntro";
    private const string CHANNEL_INTRO = "ChannelIntro";
    private const string CHANNEL_OUTRO = "ChannelOutro";
    private const string USE_SHORTENED_CHANNEL = "UseShortenedChannel";
    /// <summary>
    /// Divided by the projectile count to space the cross projectiles in whole degrees.
    /// </summary>
    private const int FULL_ROTATION_DEGREES = 360;

    [Header("SunKiller Parameters")]
    [SerializeField]
    private Boss _linkedBoss;

    [Header("Channel Parameters")]
    [SerializeField]
    private PoolableObjectReference _channelDamage;

    /// <summary>
    /// Each damage type has a base and an empowered stat set; difficulty 0 selects the base set and
    /// any other value selects the empowered one.
    /// </summary>
    [SerializeField]
    private InitialStats _channelStats;

    [SerializeField]
    private InitialStats _channelStatsEmpowered;

    [Header("Dash Parameters")]
    [SerializeField]
    private PoolableObjectReference _dashDamage;

    [SerializeField]
    private InitialStats _dashStats;

    [SerializeField]
    private InitialStats _dashStatsEmpowered;

    [Header("Sun Projectile Parameters")]
    [SerializeField]
    private PoolableObjectReference _sunDamage;

    /// <summary>
    /// The Lifetime stat of this set also drives the attack's timing, because the channel outro and
    /// the dash preview are both counted back from it.
    /// </summary>
    [SerializeField]
    private InitialStats _sunProjectileStats;

    [SerializeField]
    private InitialStats _sunProjectileStatsEmpowered;

    [Header("Cross Projectile Parameters")]
    [SerializeField]
    private PoolableObjectReference _crossProjectileDamage;

    /// <summary>
    /// The ProjectileCount stat of this set gives how many cross projectiles spawn, truncated to an
    /// int.
    /// </summary>
    [SerializeField]
    private InitialStats _crossProjectileStats;

    [SerializeField]
    private InitialStats _crossProjectileStatsEmpowered;

    [Header("Explosion Parameters")]
    [SerializeField]
    private PoolableObjectReference _explosionDamage;

    [SerializeField]
    private InitialStats _explosionStats;

    [SerializeField]
    private InitialStats _explosionStatsEmpowered;

    [Header("Animation Parameters")]
    [SerializeField]
    private EnemyAnimation _animation;
    [SerializeField]
    private Vector2 _spriteOffset = Vector2.zero;

    [SerializeField]
    private BeatSecondVariable _cooldown = new BeatSecondVariable(2f);

    [SerializeField]
    private BeatSecondVariable _warningDuration = new BeatSecondVariable(2f, true);

    [Tooltip("How long the preview visual shows")]
    [SerializeField]
    private BeatSecondVariable _dashPreviewDuration = new BeatSecondVariable(2f);
    [Tooltip("How long the intro animation takes")]
    [SerializeField]
    private BeatSecondVariable _dashIntroDuration = new BeatSecondVariable(2f);
    [SerializeField]
    private BeatSecondVariable _dashDuration = new BeatSecondVariable(2f);
    [SerializeField]
    private BeatSecondVariable _postExplosionSwingDuration = new BeatSecondVariable(2f);
    /// <summary>
    /// Subtracted from the sun projectile's lifetime to find when CHANNEL_OUTRO starts.
    /// </summary>
    [SerializeField]
    private BeatSecondVariable _channelOutroDuration = new BeatSecondVariable(0.5f, true);

    [Header("SFX Parameters")]
    [SerializeField]
    private EventReference _windupSFX;

    private Coroutine _coreRoutine;

    /// <summary>
    /// Handles to pooled objects spawned by this attack, filled by the spawn callbacks; ForceCancel
    /// soft-destroys whatever is still referenced.
    /// </summary>
    private List<ManuallyInitialized> _spawnedCrossProjectiles = new List<ManuallyInitialized>();
    private ManuallyInitialized _spawnedDash;
    private ManuallyInitialized _spawnedSunProjectile;
    private ManuallyInitialized _spawnedChannel;
    /// <summary>
    /// Movement pattern to restore after an override; Invalid means that no override is active.
    /// </summary>
    private EMovementPattern _initialMovement;
    private Transform _target;
    /// <summary>
    /// Point the dash zone faces, which follows the sun projectile during the preview.
    /// </summary>
    private Vector2 _targetPosition = Vector2.zero;
    private Vector2 _targetDirection = Vector2.zero;
    /// <summary>
    /// Saved FacePlayer value that is written back to LockRotation after the swing.
    /// </summary>
    private bool _shouldLockRotation = false;
    private int _difficulty;

    #region Start/Cancel Methods

    /// <summary>
    /// Tears the attack down from any phase: it soft-destroys every tracked spawn, restores the
    /// boss's movement if an override is active, stops the coroutine with an Idle animation and
    /// clears the targeting state. When nothing is running it only resets the fields and unlocks
    /// the animation's rotation.
    /// </summary>
    public override void ForceCancel()
    {
        if (_spawnedDash != null)
        {
            _spawnedDash.SoftDestroy();
            _spawnedDash = null;
        }
        if (_spawnedChannel != null)
        {
            _spawnedChannel.SoftDestroy();
            _spawnedChannel = null;
        }
        if (_spawnedSunProjectile != null)
        {
            _spawnedSunProjectile.SoftDestroy();
            _spawnedSunProjectile = null;
        }
        if (_spawnedCrossProjectiles != null && _spawnedCrossProjectiles.Count > 0)
        {
            foreach (ManuallyInitialized cross in _spawnedCrossProjectiles)
            {
                cross.SoftDestroy();
            }
            _spawnedCrossProjectiles.Clear();
        }
        // True only while MatchIntroTiming or the dash has swapped the movement pattern; speed
        // intensity is reset too because the dash may have scaled it.
        if(_initialMovement != EMovementPattern.Invalid)
        {
            _linkedBoss.Movement.ChangeMovementType(_initialMovement);
            _linkedBoss.Movement.SpeedIntensity = 1f;
            _linkedBoss.Movement.Initialize(new EnemyContext(null, _linkedBoss.transform.position, _linkedBoss.transform.rotation, null, _target));
            _initialMovement = EMovementPattern.Invalid;
        }
        if (_coreRoutine != null)
        {
            if (_animation != null)
            {
                _animation.PlayAnimation(IDLE);
            }
            CoroutinesForNonBehaviours.StopThisCoroutine(_coreRoutine);
            _coreRoutine = null;
        }

        _shouldLockRotation = false;
        _target = null;
        _targetDirection = Vector2.zero;
        _animation.LockRotation = _shouldLockRotation;
        _targetPosition = Vector2.zero;
    }

    /// <summary>
    /// Stays false until the post-attack cooldown ends, because _coreRoutine is cleared only then
    /// or by ForceCancel.
    /// </summary>
    public override bool IsAvailable()
    {
        return _coreRoutine == null;
    }

    /// <summary>
    /// Target and difficulty are stored on every call, but a new routine starts only when none is
    /// running.
    /// </summary>
    public override void StartAttack(Transform target, int version)
    {
        _target = target;
        _targetPosition = _target.position;
        _difficulty = version;

        if (_coreRoutine == null) 
        {
            _coreRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(MatchIntroTiming());
        }
    }

    #endregion

    #region Attack Routines

    /// <summary>
    /// Chases the target until the next beat so the attack starts on the beat, then restores the
    /// previous pattern and runs CoreAttack inside the same coroutine.
    /// </summary>
    private IEnumerator MatchIntroTiming()
    {
        _initialMovement = _linkedBoss.Movement.MovementPattern;
        _linkedBoss.Movement.ChangeMovementType(EMovementPattern.MoveToTarget);
        yield return new WaitForSeconds(PaceController.Instance.TimeToNextBeatAbsolute);
        _linkedBoss.Movement.ChangeMovementType(_initialMovement);
        _initialMovement = EMovementPattern.Invalid;
        yield return CoreAttack();
    }

    /// <summary>
    /// Fires the completion event and drops the spawn handles without destroying them, so the dash
    /// and cross projectiles from this attack stay alive and out of ForceCancel's reach.
    /// </summary>
    private void AttackComplete()
    {
        OnBossAttackComplete?.Invoke();
        _spawnedDash = null;
        _spawnedChannel = null;
        _spawnedSunProjectile = null;
        _spawnedCrossProjectiles.Clear();
        _target = null;
        _targetPosition = Vector2.zero;
        _targetDirection = Vector2.zero;
        _difficulty = 0;
    }

    private IEnumerator CoreAttack()
    {
        #region Channel SPAWN

        _animation.PlayAnimation(CHANNEL_INTRO);
        _animation.SetAnimationBool(USE_SHORTENED_CHANNEL, false);

        // Channel SFX
        if (!_windupSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(_windupSFX, transform.position);
        }

        // The channel area is spawned at the boss; OnChannelSpawned stores its handle so it can be
        // soft-destroyed when the dash preview begins.
        PooledObjects.Instance.AcquireObject(_channelDamage, new ProjectileContext(gameObject, transform.position, Quaternion.identity, transform,
            (_difficulty == 0 ? _channelStats : _channelStatsEmpowered),
            new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>()), _target,
            _target.position), OnChannelSpawned);

        yield return new WaitForBeatSeconds(_warningDuration);

        #endregion

        // Spawn the "sun" projectile that travels to the player position.
        // Keep a handle so we can make it the destination for the dash zone and enemy movement.
        PooledObjects.Instance.AcquireObject(_sunDamage, new ProjectileContext(gameObject, transform.position, Quaternion.identity, transform,
            (_difficulty == 0 ? _sunProjectileStats : _sunProjectileStatsEmpowered), new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>()),
            _target, _target.position), OnProjectileSpawned);

        // Calculate when to end the channel based on dash preview duration
        BeatSecondVariable lifetimeStat = new BeatSecondVariable((_difficulty == 0 ? _sunProjectileStats : _sunProjectileStatsEmpowered).GetBuffedStat(EWeaponStatType.Lifetime).GetAmount(), true);
        // Both times count back from the sun's lifetime. Example with lifetime 4, outro 0.5 and
        // preview 2: the outro is due at 3.5 and the preview at 2, the difference 1.5 is positive,
        // so the first branch waits 2 and leaves 1.5 for the preview loop to trigger the outro.
        // With an outro of 3 instead, the outro at 1 comes first, so the second branch plays it
        // after 1 and then waits the remaining 1.
        BeatSecondVariable timeUntilChannelOutro = lifetimeStat - _channelOutroDuration;
        BeatSecondVariable timeUntilDashPreview = lifetimeStat - _dashPreviewDuration;
        if (timeUntilChannelOutro - timeUntilDashPreview > 0f)
        {
            yield return new WaitForBeatSeconds(timeUntilDashPreview);
            timeUntilChannelOutro -= timeUntilDashPreview;
        }
        else if (timeUntilChannelOutro - timeUntilDashPreview < 0f)
        {
            yield return new WaitForBeatSeconds(timeUntilChannelOutro);
            _animation.PlayAnimation(CHANNEL_OUTRO);
            // extra delay to sync with lifetime timing
            yield return new WaitForBeatSeconds(timeUntilDashPreview - timeUntilChannelOutro);
            timeUntilChannelOutro.Duration = -1f; // Mark as no longer valid to avoid double triggering
        }
        else
        {
            // Equal times: the outro plays just as the preview starts.
            yield return new WaitForBeatSeconds(timeUntilDashPreview);
            timeUntilChannelOutro.Duration = -1f; // Mark as no longer valid to avoid double triggering
            _animation.PlayAnimation(CHANNEL_OUTRO);
        }

        // Whichever branch ran, the channel area ends as the dash preview begins.
        if (_spawnedChannel != null)
        {
            _spawnedChannel.SoftDestroy();
            _spawnedChannel = null;
        }

        _targetPosition = _spawnedSunProjectile.transform.position;
        // The dash zone starts with a length of movement speed times dash seconds;
        // UpdateDashDistance replaces that length on each preview frame with the boss-to-sun
        // distance.
        PooledObjects.Instance.AcquireObject(_dashDamage, new GrandioseDashDamageContext(gameObject,
            transform.position, Quaternion.identity, transform,
            (_difficulty == 0 ? _dashStats : _dashStatsEmpowered),
            new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>()),
            _dashPreviewDuration, _linkedBoss.Movement.Speed * (float)_dashDuration.GetSeconds()), OnDashSpawned);
        // During the dash preview: update the dash zone placement and telegraph rotation toward the sun projectile.
        float elapsedTime = 0f;
        // The preview runs on frame time rather than on beats, and rereads the sun's position each
        // frame so the zone keeps tracking it while it flies.
        float durationInSeconds = (float)_dashPreviewDuration.GetSeconds();
        float timeUntilIntro = (float)_dashIntroDuration.GetSeconds();
        while (elapsedTime < durationInSeconds)
        {
            yield return null;
            elapsedTime += Time.deltaTime;

            if (_spawnedSunProjectile != null)
            {
                _targetPosition = _spawnedSunProjectile.transform.position;

            }
            // Fires an outro left pending by the first branch once elapsed time reaches its
            // remaining delay; the -1 marker keeps this check false afterward and after the other
            // branches.
            if(timeUntilChannelOutro > 0f && timeUntilChannelOutro.GetSeconds() <= elapsedTime)
            {
                timeUntilChannelOutro.Duration = -1f; // Mark as no longer valid to avoid double triggering
                _animation.PlayAnimation(CHANNEL_OUTRO);
            }
            // DASH_INTRO plays once, on the frame the countdown drops below zero; if the countdown
            // starts at zero or outlasts the preview, it does not play.
            if(timeUntilIntro > 0f)
            {
                timeUntilIntro -= Time.deltaTime;
                if(timeUntilIntro < 0f)
                {
                    _animation.PlayAnimation(DASH_INTRO);
                }
            }
            UpdateDashDistance();
            RotateDash();
        }
        
        _animation.PlayAnimation(DASH);
        Vector3 originalLocalPos = _animation.transform.localPosition;
        // init position so that the boss animation is center of the dash indicator
        _animation.transform.localPosition += (Vector3)_spriteOffset;

        // Stores the current pattern so it can be restored after the dash or by ForceCancel.
        _initialMovement = _linkedBoss.Movement.MovementPattern;

        // Scales speed so the boss covers the boss-to-sun distance within the dash duration, using
        // modifier = distance / dash seconds / speed. Example: distance 12, dash 2 s and speed 3
        // give 2, which doubles the intensity. A zero intensity is left alone, and a zero duration
        // or speed leaves the modifier at 1.
        if(_linkedBoss.Movement.SpeedIntensity != 0 && _spawnedSunProjectile != null)
        {
            float distance = Vector3.Distance(_spawnedSunProjectile.transform.position, transform.position);
            float speedModifier = 1f;
            if(_dashDuration.GetSeconds() != 0 && _linkedBoss.Movement.Speed != 0)
            {
                speedModifier = distance / (float)_dashDuration.GetSeconds();
                speedModifier /= _linkedBoss.Movement.Speed;
            }
            _linkedBoss.Movement.SpeedIntensity *= speedModifier;
        }

        // The boss heads toward the sun projectile's transform, which is passed as the movement
        // target.
        _linkedBoss.Movement.ChangeMovementType(EMovementPattern.MoveInTargetDirection);
        _targetPosition = _target.position;
        _linkedBoss.Movement.Initialize(new EnemyContext(null, _linkedBoss.transform.position, _linkedBoss.transform.rotation, null, _spawnedSunProjectile.transform));

        if (_spawnedSunProjectile != null)
        {
            if (_spawnedSunProjectile.TryGetComponent(out Projectile projectile))
            {
                // Halts the sun where it is, so the cross burst after the dash spawns from the
                // same spot as the explosion.
                projectile.MoveSpeedModifier = 0f;
            }
            // The explosion has no parent, and OnExplosionSpawned detonates it at once; it is
            // never tracked, so ForceCancel does not touch it.
            PooledObjects.Instance.AcquireObject(_explosionDamage, new DamageContext(gameObject,
            _spawnedSunProjectile.transform.position, Quaternion.identity,
            null,
            (_difficulty == 0 ? _explosionStats : _explosionStatsEmpowered),
            new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>())), OnExplosionSpawned);
        }

        yield return new WaitForBeatSeconds(_dashDuration);
        
        // A zero intensity was never scaled, so it is kept; any other value returns to 1 rather
        // than to its value before the dash.
        if (_linkedBoss.Movement.SpeedIntensity != 0)
        {
            _linkedBoss.Movement.SpeedIntensity = 1f;
        }
        _animation.transform.localPosition = originalLocalPos;
        _linkedBoss.Movement.ChangeMovementType(_initialMovement);
        _initialMovement = EMovementPattern.Invalid;
        // Movement is reinitialized toward the player instead of the sun.
        _linkedBoss.Movement.Initialize(new EnemyContext(null, _linkedBoss.transform.position, _linkedBoss.transform.rotation, null, _target));

        // Rotation is locked for the swing, with the sprite mirrored toward the player's side; the
        // saved FacePlayer value goes back into LockRotation after the swing.
        _shouldLockRotation = _animation.FacePlayer;
        _animation.LockRotation = true;
        _targetDirection = (Vector2)_target.position - (Vector2)transform.position;
        _animation.SetMirror(_targetDirection.x > 0f);
        _animation.PlayAnimation(SWING);

        // Spawn cross projectiles from the sun position
        if (_spawnedSunProjectile != null)
        {
            // angleStep uses integer degrees, so 8 projectiles are spaced 45 apart, while 7 are
            // spaced 51 apart and leave a last gap of 54. Each target point is the sun's position
            // plus (1,1) rotated by angleStep * i, so the first projectile heads diagonally
            // up-right. A count of zero spawns nothing.
            int numCrossProjectiles = (int)(_difficulty == 0 ? _crossProjectileStats : _crossProjectileStatsEmpowered).GetBuffedStat(EWeaponStatType.ProjectileCount).GetAmount();
            int angleStep = 0;
            if (numCrossProjectiles != 0)
            {
                angleStep = FULL_ROTATION_DEGREES / numCrossProjectiles;
            }
            for (int i = 0; i < numCrossProjectiles; i++)
            {
                Vector2 crossTargetPosition = _spawnedSunProjectile.transform.position + (Quaternion.Euler(0f, 0f, angleStep * i) * Vector2.one);
                PooledObjects.Instance.AcquireObject(_crossProjectileDamage, new ProjectileContext(gameObject, _spawnedSunProjectile.transform.position, Quaternion.identity, null,
                (_difficulty == 0 ? _crossProjectileStats : _crossProjectileStatsEmpowered),
                new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>()),
                _target, crossTargetPosition), OnCrossProjectileSpawned);
            }
            // The sun projectile is removed once it has served as the burst origin.
            _spawnedSunProjectile.SoftDestroy();
            _spawnedSunProjectile = null;
        }

        yield return new WaitForBeatSeconds(_postExplosionSwingDuration);
        _animation.LockRotation = _shouldLockRotation;
        // Completion is signalled before the cooldown, while _coreRoutine stays set until the
        // cooldown ends.
        AttackComplete();

        yield return Cooldown();
        _coreRoutine = null;
    }

    private void OnExplosionSpawned(ManuallyInitialized spawnedExplosion)
    {
        if(spawnedExplosion.TryGetComponent(out AOE aoe))
        {
            aoe.Explose();
        }
    }

    private void OnChannelSpawned(ManuallyInitialized spawnedArea)
    {
        _spawnedChannel = spawnedArea;
    }

    /// <summary>
    /// The handle is stored before launch so CoreAttack can read the sun's position later.
    /// </summary>
    private void OnProjectileSpawned(ManuallyInitialized spawnedProjectile)
    {
        _spawnedSunProjectile = spawnedProjectile;
        if (spawnedProjectile.TryGetComponent(out Projectile projectile))
        {
            projectile.Launch();
        }
    }

    /// <summary>
    /// Each cross projectile is tracked so that ForceCancel can remove the burst until
    /// AttackComplete clears the list.
    /// </summary>
    private void OnCrossProjectileSpawned(ManuallyInitialized spawnedProjectile)
    {
        _spawnedCrossProjectiles.Add(spawnedProjectile);
        if (spawnedProjectile.TryGetComponent(out Projectile projectile))
        {
            projectile.Launch();
        }
    }

    /// <summary>
    /// Rotates at once so the zone faces the sun from its first frame, provided the sun handle is
    /// already set.
    /// </summary>
    private void OnDashSpawned(ManuallyInitialized spawnedDash)
    {
        _spawnedDash = spawnedDash;
        RotateDash();
    }

    /// <summary>
    /// Stretches the dash zone to the current boss-to-sun distance; does nothing until both handles
    /// exist, or if the zone has no GrandioseDashDamage.
    /// </summary>
    private void UpdateDashDistance()
    {
        if (_spawnedDash == null || _spawnedSunProjectile == null)
        {
            return;
        }

        if(_spawnedDash.TryGetComponent(out GrandioseDashDamage damage))
        {
            damage.UpdateRange(Vector3.Distance(_spawnedSunProjectile.transform.position, transform.position));
        }
    }

    /// <summary>
    /// Points the zone's local up axis at _targetPosition: Atan2 gives the world angle of the
    /// direction, and subtracting 90 turns the up axis, which sits at 90 degrees, onto that angle.
    /// Example: a target straight to the right gives angle 0 and a rotation of -90.
    /// </summary>
    private void RotateDash()
    {
        if (_spawnedDash == null || _spawnedSunProjectile == null)
        {
            return;
        }
        Vector3 dir = _targetPosition - (Vector2)transform.position;
        float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
        _spawnedDash.transform.rotation = Quaternion.Euler(0f, 0f, angle - 90f);
    }
    #endregion

    #region Cooldown / Cleanups

    private IEnumerator Cooldown()
    {
        yield return new WaitForBeatSeconds(_cooldown);
        _coreRoutine = null;
    }

    /// <summary>
    /// Skips cleanup during application shutdown; otherwise it removes spawned objects and stops
    /// the routine when this object is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        if (GameState.IsInShutdown)
        {
            return;
        }
        ForceCancel();
    }

    #endregion
}
