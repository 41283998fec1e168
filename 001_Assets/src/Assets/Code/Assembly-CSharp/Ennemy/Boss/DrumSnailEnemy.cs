/*
 * Runs an enemy that walks towards the hero and attacks in a three-beat cycle driven by
 * PaceController's beat event. On a Targeting beat within _attackDistance, it starts the attack
 * animation, slows down, spawns a damage object and moves to Aiming. The next beat stops it and
 * restores speed (Attacking), and the one after sends it back to moving, with the walk animation
 * re-synced. PrepareForUsage stores the animation's FacePlayer setting, and SoftDestroy puts it
 * back after OnDeath turns it off.
 */
using UnityEngine;
using UnityEngine.Events;
public class DrumSnailEnemy : Enemy
{
    [SerializeField]
    [Header("DrumSnail parameters")]
    private DrumSnailAnimation _animation;
    [SerializeField]
    private PoolableObjectReference _damageReference;
    [SerializeField]
    private InitialStats _weaponStats;
    [SerializeField]
    private float _attackDistance = 5f;
    [SerializeField]
    private float _attackingSpeedModifier = 1f;
    [SerializeField]
    private bool _shouldMoveAnimation = true;
    private Transform _target;
    private EAttackState _attackState;
    private bool _shouldFacePlayer = true;
    private bool _isRight;
    private const string ATTACKING_ANIMATION_PARAMETER = "Attacking";
    private const string DIRECTION_ANIMATION_PARAMETER = "IsRight";
    private const string MOVING_ANIMATION = "Moving";
    /// <summary>
    /// Walk phase offsets are 0 when facing right and 0.5 when facing left, at half an animation
    /// per beat, which is one full cycle every two beats.
    /// </summary>
    private const float MOVE_ANIMATION_BEAT_TIMING_RIGHT_NORMALIZED = 0f;
    private const float MOVE_ANIMATION_BEAT_TIMING_LEFT_NORMALIZED = 0.5f;
    private const float MOVE_ANIMATION_ANIMATIONS_PER_BEAT = 0.5f;
    private const float ATTACK_ANIMATION_BEAT_TIMING = 0f;
    private const float ATTACK_ANIMATION_ANIMATIONS_PER_BEAT = 0.5f;
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (PaceController.Instance != null)
        {
            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        }
    }
    public override void Initialize(InitializationContext context)
    {
        base.Initialize(context);
        if (Hero.Instance != null)
        {
            _target = Hero.Instance.transform;
        }
        _attackState = EAttackState.Targeting;
        if (PaceController.Instance != null)
        {
            // Removing first keeps a reused instance from getting a second beat listener.
            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
            PaceController.Instance.BeatEvent.AddListener(OnBeat);
        }
        if (_shouldMoveAnimation)
        {
            _animation.PlayAnimation("Moving", false);
            // _isRight keeps its value from the last attack. On a fresh instance it is false, so
            // the left phase 0.5 is used.
            _animation.SyncCurrentToBeat(_isRight ? 0f : 0.5f, 0.5f);
        }
    }
    public override void PrepareForUsage()
    {
        base.PrepareForUsage();
        if (_animation != null)
        {
            // This saves the configured facing, so SoftDestroy can restore it after OnDeath sets
            // it to false.
            _shouldFacePlayer = _animation.FacePlayer;
        }
    }
    public override void SoftDestroy()
    {
        base.SoftDestroy();
        _attackState = EAttackState.Targeting;
        _movement.ChangeMovementType(EMovementPattern.MoveToTarget);
        if (PaceController.Instance != null)
        {
            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        }
        if (_animation != null)
        {
            _animation.FacePlayer = _shouldFacePlayer;
        }
    }
    protected override void OnDeath(GameObject lastOrigin)
    {
        _attackState = EAttackState.Targeting;
        _movement.ChangeMovementType(EMovementPattern.MoveToTarget);
        if (PaceController.Instance != null)
        {
            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        }
        if (_animation != null)
        {
            _animation.FacePlayer = false;
        }
        base.OnDeath(lastOrigin);
    }
    private void Shoot(ManuallyInitialized manuallyInitialized)
    {
        // The projectile is only launched if the pooled object has a Projectile component.
        if (manuallyInitialized.TryGetComponent<Projectile>(out var component))
        {
            component.Launch();
        }
    }
    private void OnBeat()
    {
        // Attacking ends the cycle. The walk animation is re-synced to the direction recorded when
        // the attack began.
        if (_attackState == EAttackState.Attacking)
        {
            _attackState = EAttackState.Targeting;
            _animation.SetAnimationBool("Attacking", value: false);
            _movement.ChangeMovementType(EMovementPattern.MoveToTarget);
            _animation.SyncCurrentToBeat(_isRight ? 0f : 0.5f, 0.5f);
        }
        else if (_attackState == EAttackState.Aiming)
        {
            // Aiming stops the enemy and restores normal speed for the attack beat.
            _movement.ChangeMovementType(EMovementPattern.StandStill);
            _movement.SpeedIntensity = 1f;
            _attackState = EAttackState.Attacking;
        }
        else if (Vector2.Distance(_target.position, base.transform.position) < _attackDistance)
        {
            // The facing is recorded here, so the attack animation and the later walk re-sync use
            // the same direction.
            _isRight = _animation.IsRight();
            _animation.SyncCurrentToBeat(0f, 0.5f);
            _animation.SetAnimationBool("IsRight", _isRight);
            _animation.SetAnimationBool("Attacking", value: true);
            // Speed is scaled by _attackingSpeedModifier only for the beat of the attack windup.
            _movement.SpeedIntensity = _attackingSpeedModifier;
            if (_damageReference != null)
            {
                PooledObjects.Instance.AcquireObject(_damageReference, new DamageContext(base.gameObject, base.transform.position, base.transform.rotation, base.transform, _weaponStats, null), Shoot);
            }
            _attackState = EAttackState.Aiming;
        }
    }
}
