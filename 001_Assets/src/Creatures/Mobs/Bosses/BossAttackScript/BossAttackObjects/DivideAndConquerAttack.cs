/*
 * Runs a boss attack made of several aimed dashes followed by a scythe swing, all driven by one
 * coroutine started through CoroutinesForNonBehaviours. StartAttack records the target and
 * difficulty and starts MatchIntroTiming, which keeps the boss on MoveToTarget until the next beat
 * and then hands over to CoreDashAttack. Each dash first shows a pooled preview that keeps turning
 * toward the target, then changes the boss's movement pattern and speed for the dash itself, and
 * spawns trail damage when the difficulty is above zero. ForceCancel reverses that shared state
 * whenever it is called, including from OnDestroy. A non-null _coreRoutine marks the attack as
 * busy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using FMODUnity;

public class DivideAndConquerAttack : BossAttack
{
    private const string SWING = "Swing";
    private const string DASH = "Dash";
    private const string IDLE = "Idle";
    private const string DASH_INTRO = "DashIntro";
    private const string DASH_OUTRO = "DashOutro";
    private const string SWING_INTRO = "SwingIntro";

    [Header("D and C Parameters")]
    [SerializeField] private int _dashCount = 3;
    [SerializeField] private Vector2 _spriteOffset = Vector2.zero;

    [SerializeField] private PoolableObjectReference _dashDamage;
    [SerializeField] private PoolableObjectReference _swingDamage;
    [SerializeField] private InitialStats _dashStats;
    [SerializeField] private InitialStats _dashStatsEmpowered;
    [SerializeField] private InitialStats _swingStats;
    [SerializeField] private InitialStats _swingStatsEmpowered;
    [SerializeField] private Boss _linkedBoss;
    [SerializeField] private BeatSecondVariable _cooldown = new BeatSecondVariable(2f);
    [Tooltip("This is how long the visual should be active")]
    [SerializeField] private BeatSecondVariable _dashPreviewDuration = new BeatSecondVariable(2f);
    [Tooltip("This is how long the windup is expected to take")]
    [SerializeField] private BeatSecondVariable _dashIntroDuration = new BeatSecondVariable(0.5f);
    [Tooltip("This is how long the visual should be active")]
    [SerializeField] private BeatSecondVariable _swingPreviewDuration = new BeatSecondVariable(2f);
    [Tooltip("This is how long the windup is expected to take")]
    [SerializeField] private BeatSecondVariable _swingIntroDuration = new BeatSecondVariable(0.5f);

    [SerializeField] private BeatSecondVariable _dashDuration = new BeatSecondVariable(2f);
    [SerializeField] private BeatSecondVariable _swingDuration = new BeatSecondVariable(2f);

    [SerializeField] private PoolableObjectReference _trailDamage;
    [SerializeField] private InitialStats _trailStats;
    [SerializeField] private int _amountOfTrailToSpawnPerDash;

    [Header("Animation Parameters")]
    [SerializeField] private EnemyAnimation _animation;

    [Header("SFX Parameters")]
    [SerializeField] private EventReference _onDashSFX;

    /// <summary>
    /// Overwritten from the dash stats' Movement value in StartAttack and ForceCancel. During a
    /// dash it multiplies the boss's SpeedIntensity, and afterwards it divides it back.
    /// </summary>
    private float _speedModifier = 2f;

    private Coroutine _coreRoutine;
    /// <summary>
    /// Movement pattern to restore after the intro or a dash. Invalid means there is nothing to
    /// restore, which is what ForceCancel checks.
    /// </summary>
    private EMovementPattern _initialMovement;

    private ManuallyInitialized _spawnedDash;
    private ManuallyInitialized _spawnedSwing;

    /// <summary>
    /// Filled by OnTrailSpawned across all dashes. It is emptied before the swing or on cancel.
    /// </summary>
    private List<ManuallyInitialized> _spawnedTrail = new List<ManuallyInitialized>();

    private Transform _target;
    /// <summary>
    /// FacePlayer value saved before the swing, so it can be put back on LockRotation afterwards.
    /// </summary>
    private bool _shouldLockRotation;
    private int _difficulty;
    private Vector2 _targetPosition = Vector2.zero;
    private Vector2 _targetDirection = Vector2.zero;

    public override void ForceCancel()
    {
        if (_spawnedDash != null)
        {
            _spawnedDash.SoftDestroy();
            _spawnedDash = null;
        }
        if (_spawnedSwing != null)
        {
            _spawnedSwing.SoftDestroy();
            _spawnedSwing = null;
        }
        if (_spawnedTrail != null && _spawnedTrail.Count > 0)
        {
            foreach (var spawnedTrail in _spawnedTrail)
            {
                spawnedTrail.SoftDestroy();
            }
            _spawnedTrail.Clear();
        }
        // SpeedIntensity is reset to 1 rather than divided back, because a cancel can land between
        // the dash's multiply and its divide.
        if (_initialMovement != EMovementPattern.Invalid)
        {
            _linkedBoss.Movement.ChangeMovementType(_initialMovement);
            _linkedBoss.Movement.SpeedIntensity = 1f;
            _initialMovement = EMovementPattern.Invalid;
        }
        if (_coreRoutine != null)
        {
            if (_animation != null)
            {
                _animation.PlayAnimation(IDLE, false);
            }
            CoroutinesForNonBehaviours.StopThisCoroutine(_coreRoutine);
            _coreRoutine = null;
        }
        if (_dashStats != null)
        {
            // Puts the speed modifier back to the stat value, ready for the next StartAttack.
            _speedModifier = _dashStats.GetBuffedStat(EWeaponStatType.Movement).GetAmount();
        }
        _shouldLockRotation = false;
        _target = null;
        _targetDirection = Vector2.zero;
        _animation.LockRotation = _shouldLockRotation;
        _targetPosition = Vector2.zero;
    }

    public override bool IsAvailable()
    {
        // Stays false through the whole attack and its cooldown, because _coreRoutine is cleared
        // only after Cooldown.
        return _coreRoutine == null;
    }

    public override void StartAttack(Transform target, int version)
    {
        _target = target;
        _targetPosition = _target.position;

        _difficulty = version;
        if (_dashStats != null)
        {
            _speedModifier = _dashStats.GetBuffedStat(EWeaponStatType.Movement).GetAmount();
        }
        // A call made while the attack is running only replaces the target, position and
        // difficulty that the running coroutine reads.
        if (_coreRoutine == null)
        {
            _coreRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(MatchIntroTiming());
        }
    }

    private IEnumerator MatchIntroTiming()
    {
        _initialMovement = _linkedBoss.Movement.MovementPattern;
        _linkedBoss.Movement.ChangeMovementType(EMovementPattern.MoveToTarget);
        // Delays the first dash so that it starts on the next beat.
        yield return new WaitForSeconds(PaceController.Instance.TimeToNextBeatAbsolute);
        _linkedBoss.Movement.ChangeMovementType(_initialMovement);
        _initialMovement = EMovementPattern.Invalid;
        yield return CoreDashAttack();
    }

    private void AttackComplete()
    {
        OnBossAttackComplete?.Invoke();
        _spawnedDash = null;
        _spawnedSwing = null;
        _target = null;
        _targetPosition = Vector2.zero;
        _targetDirection = Vector2.zero;
        _difficulty = 0;
    }

    private IEnumerator CoreDashAttack()
    {
        _animation.PlayAnimation(IDLE, false);
        for (int i = 0; i < _dashCount; i++)
        {
            // Picks the normal stats for difficulty 0 and the empowered stats for any other value.
            // The last argument is the boss's speed times the modifier times the dash length in
            // seconds, for example 5 × 2 × 2 = 20.
            PooledObjects.Instance.AcquireObject(_dashDamage, new GrandioseDashDamageContext(gameObject, transform.position,
                Quaternion.identity, transform, _difficulty == 0 ? _dashStats : _dashStatsEmpowered, new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>()), _dashPreviewDuration,
                _linkedBoss.Movement.Speed * _speedModifier * (float)_dashDuration.GetSeconds()), OnDashSpawned);
            float elapsedTime = 0;
            float durationInSeconds = (float)_dashPreviewDuration.GetSeconds();
            float timeUntilIntro = (float)_dashIntroDuration.GetSeconds();
            // Each frame re-reads the target and re-aims the preview, so the dash follows the
            // target until it fires. DashIntro plays once, when the intro countdown drops below
            // zero. With a 0.5 s intro it plays about half a second into the preview, and with a
            // zero intro it never plays.
            while (elapsedTime < durationInSeconds)
            {
                yield return null;
                if (timeUntilIntro > 0)
                {
                    timeUntilIntro -= Time.deltaTime;
                    if (timeUntilIntro < 0)
                    {
                        _animation.PlayAnimation(DASH_INTRO, false);
                    }
                }
                _targetPosition = _target.position;
                RotateDash();
                elapsedTime += Time.deltaTime;
            }
            _animation.PlayAnimation(DASH, false);
            // The sprite offset applies only during the dash; the saved position is restored after
            // it.
            Vector3 originalLocalPos = _animation.transform.localPosition;
            _animation.transform.localPosition += (Vector3)_spriteOffset;
            _initialMovement = _linkedBoss.Movement.MovementPattern;
            // This guard matches the one after the dash, so the divide undoes this multiply. For
            // example, intensity 1 with modifier 2 becomes 2 during the dash and returns to 1
            // afterwards.
            if (_speedModifier != 0 && _linkedBoss.Movement.SpeedIntensity != 0)
            {
                _linkedBoss.Movement.SpeedIntensity = _linkedBoss.Movement.SpeedIntensity * _speedModifier;
            }
            if (!_onDashSFX.IsNull)
            {
                RuntimeManager.PlayOneShotAttached(_onDashSFX, gameObject);
            }
            _linkedBoss.Movement.ChangeMovementType(EMovementPattern.MoveInTargetDirection);
            _targetPosition = _target.position;
            // Re-initializes movement from the boss's current position with the target, so the
            // dash direction is taken at this moment.
            _linkedBoss.Movement.Initialize(new EnemyContext(null, _linkedBoss.transform.position, _linkedBoss.transform.rotation, null, _target));

            // Difficulty 0, or a trail count of zero, makes the dash a plain timed wait.
            if (_difficulty == 0 || _amountOfTrailToSpawnPerDash == 0)
            {
                yield return new WaitForBeatSeconds(_dashDuration);
            }
            else
            {
                elapsedTime = 0;
                durationInSeconds = (float)_dashDuration.GetSeconds();
                // The first trail comes after duration/(n+1), and later trails come every
                // duration/n. With 2 s and n = 3 they spawn near 0.5, 1.17 and 1.83 s.
                float timeUntilTrailSpawn = durationInSeconds / _amountOfTrailToSpawnPerDash;
                float remainingTimeUntilTrailSpawn = durationInSeconds / (_amountOfTrailToSpawnPerDash + 1);
                while (elapsedTime < durationInSeconds)
                {
                    yield return null;
                    elapsedTime += Time.deltaTime;
                    remainingTimeUntilTrailSpawn -= Time.deltaTime;
                    // A spawn that falls at or past the end of the dash is skipped. Spawns also
                    // need the dash preview, whose rotation the trail copies.
                    if (remainingTimeUntilTrailSpawn < 0 && _spawnedDash != null && elapsedTime < durationInSeconds)
                    {
                        PooledObjects.Instance.AcquireObject(_trailDamage, new DamageContext(gameObject, transform.position, _spawnedDash.transform.rotation,
                            null, _trailStats, new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>())), OnTrailSpawned);
                        remainingTimeUntilTrailSpawn += timeUntilTrailSpawn;
                    }
                }
            }
            if (_speedModifier != 0 && _linkedBoss.Movement.SpeedIntensity != 0)
            {
                _linkedBoss.Movement.SpeedIntensity = _linkedBoss.Movement.SpeedIntensity / _speedModifier;
            }
            _animation.transform.localPosition = originalLocalPos;
            _linkedBoss.Movement.ChangeMovementType(_initialMovement);
            _initialMovement = EMovementPattern.Invalid;
            _animation.PlayAnimation(DASH_OUTRO, false);
        }
        // Trails from every dash are released together before the swing starts.
        if (_spawnedTrail.Count > 0)
        {
            foreach (var spawnedTrail in _spawnedTrail)
            {
                spawnedTrail.SoftDestroy();
            }
            _spawnedTrail.Clear();
        }
        PooledObjects.Instance.AcquireObject(_swingDamage, new DeathScytheDamageContext(gameObject, transform.position,
            Quaternion.identity, transform, _difficulty == 0 ? _swingStats : _swingStatsEmpowered, new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>()), _swingPreviewDuration), OnSwingSpawned);
        // Waits for the preview length minus the intro length, so that SwingIntro finishes as the
        // preview ends; for example, 2 − 0.5 = 1.5 s.
        float timeUntilSwingIntro = (float)(_swingPreviewDuration.GetSeconds() - _swingIntroDuration.GetSeconds());
        yield return new WaitForSeconds(timeUntilSwingIntro);
        _shouldLockRotation = _animation.FacePlayer;
        _animation.PlayAnimation(SWING_INTRO, false);
        yield return new WaitForBeatSeconds(_swingIntroDuration);
        _animation.PlayAnimation(SWING, false);
        _animation.LockRotation = true;
        // The sprite is mirrored from the horizontal direction that OnSwingSpawned recorded.
        _animation.SetMirror(_targetDirection.x > 0);
        yield return new WaitForBeatSeconds(_swingDuration);
        _animation.LockRotation = _shouldLockRotation;
        // Completion is reported before the cooldown, so the attack still counts as busy during
        // the cooldown.
        AttackComplete();
        yield return Cooldown();
        _coreRoutine = null;
    }

    private void OnTrailSpawned(ManuallyInitialized trail)
    {
        _spawnedTrail.Add(trail);
    }

    private void OnSwingSpawned(ManuallyInitialized spawnedSwing)
    {
        _spawnedSwing = spawnedSwing;
        if (spawnedSwing.TryGetComponent(out DeathScytheDamage deathScytheDamage))
        {
            Vector3 dir = _target.position - base.transform.position;
            _targetDirection = dir;
            // Atan2(x, y) gives the angle clockwise from up, and negating it suits Euler z. A
            // target straight to the right gives 90, so the rotation is −90.
            float angle = Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg;
            deathScytheDamage.transform.rotation = Quaternion.Euler(0, 0, -angle);
        }
    }
    private void OnDashSpawned(ManuallyInitialized spawnedDash)
    {
        _spawnedDash = spawnedDash;
        RotateDash();
    }

    private void RotateDash()
    {
        // The preview can arrive through its spawn callback after aiming has begun, so until then
        // there is nothing to rotate.
        if (_spawnedDash == null)
        {
            return;
        }
        Vector2 dir = _targetPosition - (Vector2)transform.position;
        // The angle is measured from the right, and 90 is subtracted so that the object's up axis
        // faces the target. This matches the swing's aim: a target to the right gives −90.
        float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
        _spawnedDash.transform.rotation = Quaternion.Euler(0, 0, angle - 90);
    }

    private IEnumerator Cooldown()
    {
        yield return new WaitForBeatSeconds(_cooldown);
        _coreRoutine = null;
    }

    private void OnDestroy()
    {
        // Skips the cleanup while the game is shutting down.
        if (GameState.IsInShutdown)
        {
            return;
        }
        ForceCancel();
    }
}
