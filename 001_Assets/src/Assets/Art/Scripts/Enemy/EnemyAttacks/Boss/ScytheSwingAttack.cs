using System.Collections;
using System.Collections.Generic;

using FMODUnity;
using UnityEngine;

/// <summary>
/// Class implementing the scythe swing attack.
/// </summary>
public class ScytheSwingAttack : VanishAttack
{
    #region Animation variables
    [Header("Animation Parameters")]
    [SerializeField]
    private BeatSecondVariable _cooldown = new BeatSecondVariable(2f);
    [SerializeField]
    private BeatSecondVariable _introDuration = new BeatSecondVariable(2f);
    [SerializeField]
    private BeatSecondVariable _swingDuration = new BeatSecondVariable(2f);

    // Animation triggers
    private const string SWING_INTRO = "SwingIntro";
    private const string SWING = "Swing";
    #endregion

    #region Vanish variables
    [Space]
    [Header("Vanish Parameters")]
    [SerializeField]
    private float _minimalMovementSqrMagnitude = 0.01f;
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float _bias = 0.2f;
    [SerializeField]
    [Range(0.0f, 10.0f)]
    private float _offset = 1f;
    #endregion

    #region Attack variables
    // The direction towards the hero when this attack started
    private Vector2 _targetDirection = Vector2.zero;

    [Header("ScytheSwing Parameters")]
    [SerializeField]
    private PoolableObjectReference _swingDamage;
    [SerializeField]
    private InitialStats _swingStats;

    [Space]
    [Header("SFX Parameters")]
    [SerializeField]
    private EventReference _onWarningSFX;
    #endregion

    private Coroutine _coreRoutine;

    private EMovementPattern _initialMovement;

    private ManuallyInitialized _spawnedSwing;

    private Transform _target;

    private HeroMovement _heroMovement;

    // Auto-calculated sub-division of a full circle
    private float _calculatedBias;

    private bool _shouldLockRotation;

    /// <summary>
    /// Gets the position where this boss should vanish to
    /// Cares about the movement of the hero, and tries to get the boss to appear on the front on the hero if possible
    /// </summary>
    /// <returns></returns>
    public override Vector2 GetVanishPosition()
    {
        // The position is placed around the target at _offset distance (to avoid overlapping)
        float angle;

        // If the player is not moving, just select a random angle
        if (_minimalMovementSqrMagnitude > _heroMovement.MoveInputValue.sqrMagnitude)
        {
            // Input below the threshold (0.01 squared, about 0.1 in length) counts as standing
            // still.
            angle = Random.Range(0, Mathf.PI * 2);
        }
        else
        {
            // Retrieve the angle of the input
            float offsetAngle = Vector2.SignedAngle(Vector2.right, _heroMovement.MoveInputValue.normalized) * Mathf.Deg2Rad;

            // Adds or subtract a partial angle in order to get towards the front of the character
            angle = Random.Range(offsetAngle - _calculatedBias, offsetAngle + _calculatedBias);   
        }

        // The boss is placed _offset units from the target at the chosen angle. StartAttack must
        // have set _target and _heroMovement first.
        return new Vector2(Mathf.Cos(angle) * _offset, Mathf.Sin(angle) * _offset) + (Vector2)_target.position;
    }


    public override void ForceCancel()
    {
        base.ForceCancel();

        // Destroy the swing if present
        if (_spawnedSwing != null)
        {
            _spawnedSwing.SoftDestroy();
            _spawnedSwing = null;
        }

        // Re-apply the initial movement if we already changed it
        if (_initialMovement != EMovementPattern.Invalid)
        {
            // Invalid means the movement was not changed. MatchIntroTiming stores the original
            // pattern here while the boss is steered to the target.
            _boss.Movement.ChangeMovementType(_initialMovement);
            _initialMovement = EMovementPattern.Invalid;
        }

        // Cancel the core routine if present
        if (_coreRoutine != null)
        {
            CoroutinesForNonBehaviours.StopThisCoroutine(_coreRoutine);
            _coreRoutine = null;
        }

        // Re-apply rotation locking and cleanup target for the next attack instance
        _animation.LockRotation = _shouldLockRotation;
        _shouldLockRotation = false;
        _target = null;
        _targetDirection = Vector2.zero;
    }

    /// <summary>
    /// Should return true if the attack can be performed at this very moment.
    /// </summary>
    /// <returns>True if the attack is available.</returns>
    public override bool IsAvailable()
    {
        return base.IsAvailable() && _coreRoutine == null;
    }

    public override void StartAttack(Transform target, int version)
    {
        if(_heroMovement == null && Hero.Instance != null)
        {
            _heroMovement = Hero.Instance.HeroMovement;
            // This is computed only once, when the hero movement is first found, so later changes
            // to _bias are not picked up. For example, bias 0.2 gives 0.8π, a window of ±144°
            // around the input direction. Bias 1 gives exactly the input direction, and bias 0 the
            // full circle.
            _calculatedBias = Mathf.PI * (1f - _bias);
        }
            
        // Captured before the swing overrides LockRotation, so it can be restored afterwards.
        _shouldLockRotation = _animation.FacePlayer;
        _target = target;

        // Scythe swings have two versions
        // - Version 0 moves towards the target and waits for the next beat before starting its intro
        // - Higher versions vanish first and start the swing on reappearance
        if (version > 0)
        {
            base.StartAttack(target, version);
        }
        else
        {
            if(_coreRoutine == null)
            {
                _coreRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(MatchIntroTiming());
            }
        }
    }

    private IEnumerator MatchIntroTiming()
    {
        _initialMovement = _boss.Movement.MovementPattern;
        _boss.Movement.ChangeMovementType(EMovementPattern.MoveToTarget);

        // The approach ends so that the intro which follows ends on the next beat. For example,
        // with 1.5 s to the beat and a 1 s intro, the boss walks for 0.5 s.
        yield return new WaitForSeconds(PaceController.Instance.TimeToNextBeatAbsolute - (float)_introDuration.GetSeconds());

        _boss.Movement.ChangeMovementType(_initialMovement);
        _initialMovement = EMovementPattern.Invalid;

        // Manually start the core attack sequence
        yield return CoreSwingAttack();
    }

    /// <summary>
    /// Perform the reappearance part of the attack
    /// </summary>
    protected override void OnReappear()
    {
        if(_coreRoutine == null)
        {
            _coreRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(CoreSwingAttack());
        }
    }

    /// <summary>
    /// Signal that the attack is over
    /// </summary>
    private void AttackComplete()
    {
        OnBossAttackComplete?.Invoke();

        // Do not forget to reset our target
        _target = null;
        _targetDirection = Vector2.zero;
    }

    /// <summary>
    /// Coroutine performing the main attack sequence
    /// </summary>
    /// <returns>The routine</returns>
    private IEnumerator CoreSwingAttack()
    {
        // Version 0 reaches this through MatchIntroTiming and higher versions through OnReappear.
        // Both run it as _coreRoutine.
        _animation.PlayAnimation(SWING_INTRO, false);
        if (!_onWarningSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(_onWarningSFX, transform.position);
        }

        // Spawn the damage with the attack's location
        PooledObjects.Instance.AcquireObject(_swingDamage,
            new DeathScytheDamageContext(gameObject, transform.position, Quaternion.identity, transform, _swingStats, new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>()), _introDuration), OnSwingSpawned);

        // OnSwingSpawned sets _targetDirection. While it is still zero, x > 0 is false and the
        // swing is not mirrored.
        yield return new WaitForBeatSeconds(_introDuration);

        // Lock the facing rotation during the swing
        _animation.LockRotation = true;
        // If the target is on the right, it needs the mirror effect
        _animation.SetMirror(_targetDirection.x > 0);
        _animation.PlayAnimation(SWING, false);

        yield return new WaitForBeatSeconds(_swingDuration);

        _animation.LockRotation = _shouldLockRotation;

        // Completion is signalled before the cooldown, so IsAvailable stays false until the
        // cooldown ends.
        AttackComplete();
        yield return Cooldown();

        _coreRoutine = null;
    }

    /// <summary>
    /// Store the scythe swing in a variable, rotated towards the hero
    /// </summary>
    /// <param name="spawnedSwing">Spawned swing</param>
    private void OnSwingSpawned(ManuallyInitialized spawnedSwing)
    {
        _spawnedSwing = spawnedSwing;

        // Rotate the swing towards the hero
        if (spawnedSwing.TryGetComponent<DeathScytheDamage>(out DeathScytheDamage swing))
        {
            // Needs _target, which AttackComplete and ForceCancel reset to null.
            Vector3 direction = _target.position - transform.position;
            _targetDirection = direction;

            // Atan2(x, y) measures clockwise from the up axis, and negating it gives Unity's
            // counterclockwise z rotation. For example, direction (1, 0) gives 90°, so z = -90
            // turns the swing's up axis to the right.
            float angle = Mathf.Atan2(direction.x, direction.y) * Mathf.Rad2Deg;
            swing.transform.rotation = Quaternion.Euler(0f, 0f, -angle);
        }
    }

    /// <summary>
    /// Apply a cooldown for this attack
    /// </summary>
    /// <returns></returns>
    private IEnumerator Cooldown()
    {
        yield return new WaitForBeatSeconds(_cooldown);
        _coreRoutine = null;
    }

    private void OnDestroy()
    {
        // Destroying while leaving causes SFX to play from nowhere
        if (GameState.IsInShutdown)
        {
            return;
        }

        ForceCancel();
    }
}
