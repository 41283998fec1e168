/*
 * Runs a moving enemy attack. For the attack duration the enemy flies, at boosted speed, to new
 * points taken from the target each time it arrives, and fires volleys timed to the beat. On each
 * beat OnBeat asks the volley attack whether a shot is due; if so it starts AttackRoutine, which
 * warns, waits until just before the next beat, plays the pre-shoot animation, holds the enemy
 * still and arms _awaitingFire. The next beat fires and disarms it. Sub-attacks that are not
 * instant report back through OnSubAttackComplete to update the animator, and Update ends the run
 * through StopAttack.
 */
using System.Collections;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

public class ImpishTricks : EnemyMoveToArea
{
    [Header("Target Attack")]
    [SerializeField] private MultiEnemyAttack _impVolleyAttack;
    [SerializeField] private MultiEnemyAttack _impVolleyAttackEmpowered;
    [Header("Attack Duration")]
    [SerializeField] private BeatSecondVariable _attackDuration = new(2);
    [SerializeField] private float _speedModifier = 1.5f;
    [Header("VisualParameters")]
    [SerializeField] private EnemyAnimation _animation;
    [SerializeField] private BeatSecondVariable _stopDuration = new(0.5f, true);
    [SerializeField] private BeatSecondVariable _preShootDuration = new(0.1f, true);
    [Header("SFX parameters")]
    [SerializeField] private EventReference _onStartAttackingSFX;
    [SerializeField] private EventReference _onPreShootWarningSFX;
    
    private BeatSecondVariable _elapsedDuration = new (0);
    private Transform _target;
    /// <summary>
    /// The sub-attack picked for the current shot. It keeps a completion handler attached only
    /// while it is not instant.
    /// </summary>
    private EnemyAttack _linkedAttack;
    private int _difficulty;
    private Coroutine _stopRoutine;
    
    /// <summary>
    /// Armed by AttackRoutine after the pre-shoot animation and used up by the next OnBeat that
    /// fires.
    /// </summary>
    private bool _awaitingFire;

    private const string PRE_SHOOT = "PreShoot";
    private const string MULTI_SHOT = "MultiShot";
    private const string SHOOT = "Shoot";
    private const string SHOOTING_COMPLETE = "ShootingComplete";
    private const string FLY_SPEED = "FlySpeed";
    private const string IDLE = "Idle";
    
    private const int MIN_DIFFICULTY = 0;
    
    private void Awake()
    {
        // Keeps Update from counting before StartAttack has set a target.
        enabled = _target != null;
    }

    public override void StartAttack(Transform target, int difficulty = 0)
    {
        _target = target;
        enabled = true;
        _elapsedDuration = new BeatSecondVariable(0);
        // Speed is multiplied rather than set, so this relies on TryCancel resetting it to 1. Two
        // starts without a cancel give 1 × 1.5 × 1.5 = 2.25.
        _movement.SpeedIntensity *= _speedModifier;

        if (!_onStartAttackingSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(_onStartAttackingSFX, transform.position);
        }

        if (_animation != null)
        {
            _animation.SetAnimationFloat(FLY_SPEED, _movement.SpeedIntensity);
            _animation.FacePlayer = true;
        }
        
        _difficulty = difficulty;
        PaceController.Instance.BeatEvent.AddListener(OnBeat);

        // Each time the enemy reaches a point, MoveToTarget picks a new one near the target's
        // current position, so the enemy keeps moving.
        MoveToTarget();
        _movement.OnTargetReached += MoveToTarget;
    }

    private MultiEnemyAttack GetEnemyAttack()
    {
        return _difficulty == MIN_DIFFICULTY ? _impVolleyAttack : _impVolleyAttackEmpowered;
    }
    
    private IEnumerator AttackRoutine()
    {
        // Animation trigger
        if (_animation)
        {
            _animation.SetAnimationBool(SHOOT, false);
        }

        if (!_onPreShootWarningSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(_onPreShootWarningSFX, transform.position);
        }

        // Example: 0.4 s to the next beat and a 0.1 s pre-shoot give a 0.3 s wait, so the
        // pre-shoot animation leads the beat by 0.1 s.
        yield return new WaitForSeconds(PaceController.Instance.TimeToNextBeatAbsolute - (float)_preShootDuration.GetSeconds());

        if (_animation) 
        {
            _animation.PlayAnimation(PRE_SHOOT, false);
        }

        _awaitingFire = true;
        
        // Unsubscribed before standing still, so reaching the old point during the halt does not
        // restart movement.
        _movement.OnTargetReached -= MoveToTarget;
        _movement.ChangeMovementType(EMovementPattern.StandStill);
        
        // Movement resumes with a fresh destination after the stop time.
        yield return new WaitForBeatSeconds(_stopDuration);
        
        MoveToTarget();
        _movement.OnTargetReached += MoveToTarget;
    }

    private void OnBeat()
    {
        MultiEnemyAttack enemyAttack = GetEnemyAttack();
                
        // One beat does two things: it fires if armed, then clears and estimates again. Because
        // firing disarms, the second check can schedule the next windup on the same beat.
        if (_awaitingFire && enemyAttack.EstimateAttack(MIN_DIFFICULTY))
        {
            // Detaches the handler from the previous sub-attack so a stale one cannot clear the
            // new link.
            if (_linkedAttack)
            {
                _linkedAttack.OnAttackComplete -= OnSubAttackComplete;
            }
            
            // Instant sub-attacks get no handler, and MULTI_SHOT is set false for them.
            _linkedAttack = enemyAttack.SetNextAttack();
            if (!_linkedAttack.IsInstant())
            {
                _linkedAttack.OnAttackComplete += OnSubAttackComplete;
            }
            
            if (_animation)
            {
                _animation.SetAnimationBool(MULTI_SHOT, !_linkedAttack.IsInstant());
                _animation.SetAnimationBool(SHOOTING_COMPLETE, false);
                _animation.SetAnimationBool(SHOOT, true);
            }
            
            _awaitingFire = false;
            
            // Difficulty only chooses which volley attack is used; the attack itself always runs
            // at the minimum level.
            enemyAttack.TryAttack(_target, MIN_DIFFICULTY);
        }

        enemyAttack.ClearEstimate();
        
        if (!_awaitingFire && enemyAttack.EstimateAttack(MIN_DIFFICULTY))
        {
            // Restarts the routine so only one windup runs at a time.
            if (_stopRoutine != null)
            {
                CoroutinesForNonBehaviours.StopThisCoroutine(_stopRoutine);
            }
            
            _stopRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(AttackRoutine());
        }
    }

    private void OnSubAttackComplete()
    {
        if (_animation)
        {
            _animation.SetAnimationBool(SHOOTING_COMPLETE, true);
            _animation.SetAnimationBool(MULTI_SHOT, false);
        }
        // Unlinks after completion so TryCancel does not cancel a finished sub-attack.
        _linkedAttack.OnAttackComplete -= OnSubAttackComplete;
        _linkedAttack = null;
    }
    
    private void Update()
    {
        // There is no separate attacking flag. Stop and cancel set elapsed to the full duration,
        // which ends this count.
        if (_elapsedDuration < _attackDuration.GetSeconds())
        {
            _elapsedDuration += Time.deltaTime;

            if ((float)_elapsedDuration >= (float)_attackDuration.GetSeconds())
            {
                StopAttack();
            }
        }
    }

    private void MoveToTarget()
    {
        // Sets a new destination from the target's current position and switches to point
        // movement.
        _movement.Initialize(
            new EnemyMoveContext(
                gameObject, 
                GetTargetPosition(_target.position),
                null));
        _movement.ChangeMovementType(EMovementPattern.MoveToPoint);
    }

    private void StopAttack()
    {
        // TryCancel handles the movement, animation and listener teardown; StopAttack adds the
        // volley reset, cooldown and completion.
        TryCancel();
        
        GetEnemyAttack().Reset();
        PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        
        _elapsedDuration = _attackDuration;
        // _cooldownRoutine is declared by the base class; the cooldown is started here.
        _cooldownRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(Cooldown());
        _difficulty = MIN_DIFFICULTY;
        OnAttackComplete?.Invoke();
    }

    protected override void OnDestroy()
    {
        if (GameState.IsInShutdown)
            return;
        
        base.OnDestroy();
        _movement.OnTargetReached -= MoveToTarget;
        // Restores normal speed in case the enemy is destroyed in the middle of an attack.
        _movement.SpeedIntensity = 1;

        if (_animation)
        {
            _animation.SetAnimationFloat(FLY_SPEED, _movement.SpeedIntensity);
            _animation.FacePlayer = false;
        }

        if (PaceController.Instance)
        {
            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        }
    }

    public override bool TryCancel()
    {
        if (_stopRoutine != null)
        {
            CoroutinesForNonBehaviours.StopThisCoroutine(_stopRoutine);
        }
        
        _movement.OnTargetReached -= MoveToTarget;
        _movement.ChangeMovementType(EMovementPattern.StandStill);
        _movement.SpeedIntensity = 1;

        if (_animation)
        {
            _animation.SetAnimationFloat(FLY_SPEED, _movement.SpeedIntensity);
            _animation.SetAnimationBool(SHOOT, false);
            // The idle animation plays only when the object is active, since a cancel can arrive
            // while it is inactive.
            if (gameObject.activeInHierarchy)
            {
                _animation.PlayAnimation(IDLE, false);
            }

            _animation.FacePlayer = false;
        }

        _elapsedDuration = new BeatSecondVariable(_attackDuration);
        _awaitingFire = false;
        
        // Cancels any running multi-shot sub-attack and detaches its handler.
        if (_linkedAttack)
        {
            _linkedAttack.TryCancel();
            _linkedAttack.OnAttackComplete -= OnSubAttackComplete;
            _linkedAttack = null;
        }
        
        // PaceController may already be gone, so the listener is removed only when it exists.
        if (PaceController.Instance)
        {
            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        }

        return true;
    }
}
