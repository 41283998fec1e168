/*
 * Runs a boss attack that holds the boss in place, plays a warning intro and then spawns one
 * pooled explosion pattern chosen by the target's distance. A direct start (version 0) first
 * records the boss's movement pattern and waits so that the intro ends on the next beat. Higher
 * versions are handed to the VanishAttack base, and the OnReappear override runs the same core
 * routine without that wait. _coreRoutine stays set through the outro and the cooldown, which is
 * what IsAvailable checks, and _initialMovement holds Invalid whenever there is no pattern to
 * restore.
 */
using System.Collections;
using FMODUnity;
using QFSW.QC;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using Sirenix.Serialization;

public class ChainExplosionAttack : VanishAttack
{
    private const string CHAIN_INTRO = "ChainIntro";
    private const string CHAIN_OUTRO = "ChainOutro";

    /// <summary>
    /// Distance above which the long-range list is used; zero or below makes every attack
    /// long-range.
    /// </summary>
    [SerializeField] private float _maxShortRange = 10f;
    [SerializeField] private List<PoolableObjectReference> _closeRangeAttacks = new List<PoolableObjectReference>();
    [SerializeField] private List<PoolableObjectReference> _longRangeAttacks = new List<PoolableObjectReference>();
    [Space]
    [Header("Vanish Parameters")]
    [SerializeField] private float _minimalMovementSqrMagnitude = 0.01f;
    /// <summary>
    /// StartAttack turns this into _calculatedBias = PI * (1 - _bias), so 0.2 gives a spread of
    /// about ±2.51 rad (±144°) around the hero's input direction, and 1 pins the angle to that
    /// direction.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float _bias = 0.2f;
    /// <summary>
    /// Radius of the circle around the target on which GetVanishPosition places the boss.
    /// </summary>
    [SerializeField, Range(0f, 10f)] private float _offset = 1f;
    
    [Space]
    [Header("Animation Parameters")]
    [SerializeField] private BeatSecondVariable _cooldown = new BeatSecondVariable(2f);
    [SerializeField] private BeatSecondVariable _introDuration = new BeatSecondVariable(2f);
    [SerializeField] private BeatSecondVariable _outroDuration = new BeatSecondVariable(2f);

    [SerializeField] private InitialStats _stats;
    
    // SFX
    [Space]
    [Header("SFX parameters")]
    [SerializeField] private EventReference _onWarningSFX;
    [SerializeField] private EventReference _onAttackSFX;

    private Coroutine _coreRoutine;
    private Transform _target;
    private HeroMovement _heroMovement;
    private float _calculatedBias;
    private EMovementPattern _initialMovement;
    /// <summary>
    /// Pooled explosion handed back by OnExplosionsSpawned; ForceCancel soft-destroys it, while
    /// AttackComplete only drops the reference.
    /// </summary>
    private ManuallyInitialized _spawnedAttack;

    // --------------------------------------------

    public override Vector2 GetVanishPosition()
    {
        // Needs StartAttack to have cached _heroMovement and _calculatedBias and set _target
        // first.
        float angle;
        if(_minimalMovementSqrMagnitude > _heroMovement.MoveInputValue.sqrMagnitude)
        {
            angle = Random.Range(0, 2 * Mathf.PI);
        }
        else
        {
            // SignedAngle gives degrees in -180..180 measured from +X, so input pointing straight
            // up gives PI/2 rad, and with the default bias the angle is drawn from about -0.94 to
            // 4.08 rad.
            float heroAngleRandom = Vector2.SignedAngle(Vector2.right, _heroMovement.MoveInputValue.normalized) * Mathf.Deg2Rad;
            angle = Random.Range(heroAngleRandom - _calculatedBias, heroAngleRandom + _calculatedBias);
        }

        // Point on a circle of radius _offset around the target.
        return new Vector2(Mathf.Cos(angle) * _offset, Mathf.Sin(angle) * _offset) + (Vector2)_target.position;
    }

    public override void ForceCancel()
    {
        base.ForceCancel();
        // Invalid marks that no pattern was captured, so nothing is restored in that case.
        if(_initialMovement != EMovementPattern.Invalid)
        {
            _boss.Movement.ChangeMovementType(_initialMovement);
            _initialMovement = EMovementPattern.Invalid;
        }

        if(_coreRoutine != null)
        {
            CoroutinesForNonBehaviours.StopThisCoroutine(_coreRoutine);
            _coreRoutine = null;
        }
        
        // Set only between the spawn callback and AttackComplete, so a cancel after completion
        // leaves the explosions alone.
        if(_spawnedAttack != null)
        {
            _spawnedAttack.SoftDestroy();
            _spawnedAttack = null;
        }

        _target = null;
    }

    public override bool IsAvailable()
    {
        // False while the routine runs, including the cooldown, so the attack cannot restart
        // mid-sequence.
        return base.IsAvailable() && _coreRoutine == null;
    }

    public override void StartAttack(Transform target, int version)
    {
        // The hero's movement and the bias are cached once, on the first start where a hero
        // exists.
        if(_heroMovement == null && Hero.Instance != null)
        {
            _heroMovement = Hero.Instance.HeroMovement;
            _calculatedBias = Mathf.PI * (1 - _bias);
        }
        _target = target;
        if(version > 0)
        {
            base.StartAttack(target, version);
            return;
        }
            
        if(_coreRoutine == null)
        {
            // A start while the routine is already running is ignored.
            _coreRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(MatchIntroTiming());
        }
    }

    private IEnumerator MatchIntroTiming()
    {
        _initialMovement = _boss.Movement.MovementPattern;
        _boss.Movement.ChangeMovementType(EMovementPattern.StandStill);
        // Makes the intro end on the next beat: with 3 s to the beat and a 2 s intro, it waits 1
        // s.
        yield return new WaitForSeconds(PaceController.Instance.TimeToNextBeatAbsolute - (float)_introDuration.GetSeconds());
        yield return CoreChainExplosion();
    }

    private IEnumerator CoreChainExplosion()
    {
        _animation.PlayAnimation(CHAIN_INTRO, false);
        if(!_onWarningSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(_onWarningSFX, transform.position);
        }
        // On the reappear path MatchIntroTiming has not run, so the pattern is captured and the
        // boss is stopped here.
        if(_initialMovement == EMovementPattern.Invalid)
        {
            _initialMovement = _boss.Movement.MovementPattern;
            _boss.Movement.ChangeMovementType(EMovementPattern.StandStill);
        }

        yield return new WaitForBeatSeconds(_introDuration);

        _animation.PlayAnimation(CHAIN_OUTRO, false);
        if(!_onAttackSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(_onAttackSFX, transform.position);
        }

        PoolableObjectReference attackRef = null;
        // With _maxShortRange 10, a target 12 units away is long-range and one 6 units away is
        // close-range; an empty long-range list falls back to the close-range list, but not the
        // other way round.
        bool isLongRange = _maxShortRange <= 0 || Vector2.Distance(_target.transform.position, transform.position) > _maxShortRange;
        if(isLongRange && _longRangeAttacks.Count > 0)
        {
            attackRef = _longRangeAttacks[Random.Range(0, _longRangeAttacks.Count)];
        }
        else if(_closeRangeAttacks.Count > 0)
        {
            attackRef = _closeRangeAttacks[Random.Range(0, _closeRangeAttacks.Count)];
        }
        
        // If both lists are empty nothing spawns, yet the outro, completion and cooldown still
        // run.
        if(attackRef != null)
        {
            PooledObjects.Instance.AcquireObject(attackRef, new ChainExplosionContext(gameObject, transform.position, Quaternion.identity, null, _stats, new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>()), _target), OnExplosionsSpawned);
        }

        yield return new WaitForBeatSeconds(_outroDuration);
        AttackComplete();
        // Cooldown clears _coreRoutine itself; the next line clears it again.
        yield return Cooldown();
        _coreRoutine = null;
    }

    private void OnExplosionsSpawned(ManuallyInitialized spawnedExplosions)
    {
        _spawnedAttack = spawnedExplosions;
    }

    private IEnumerator Cooldown()
    {
        yield return new WaitForBeatSeconds(_cooldown);
        _coreRoutine = null;
    }

    private void AttackComplete()
    {
        _boss.Movement.ChangeMovementType(_initialMovement);
        OnBossAttackComplete?.Invoke();
        _target = null;
        _spawnedAttack = null;
        _initialMovement = EMovementPattern.Invalid;
    }

    protected override void OnReappear()
    {
        if(_coreRoutine == null)
        {
            _coreRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(CoreChainExplosion());
        }
    }

    private void OnDestroy()
    {
        // During shutdown the cancel is skipped; otherwise it restores the boss's movement, stops
        // the routine started through CoroutinesForNonBehaviours and removes the spawned
        // explosions.
        if(GameState.IsInShutdown)
        {
            return;
        }
        ForceCancel();
    }
}
