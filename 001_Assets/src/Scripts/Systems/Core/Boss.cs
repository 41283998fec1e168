/*
 * Drives a boss enemy through its lifetime. Initialize_Internal readies health, places the boss at
 * the context position, applies tier upgrades and then hides the GameObject. PlaySpawningSequence
 * later shows it and slides it from an offset down to that position. ActivateBoss then hands
 * control to EnemyMovement, either automatically at the end of the spawn or when called from
 * elsewhere. While alive, Update adds enraged stat stacks on a timer read from the BossSpawner;
 * OnDeath releases the shared health bar and runs a one-time death sequence that ends in a soft
 * destroy.
 */
using DG.Tweening;
using FMODUnity;
using I2.Loc;
using Peldedex.Logs;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Boss : Enemy
{
    [Header("General Boss Parameters")]
    [SerializeField] protected LocalizedString _bossName = null;
    [SerializeField] protected BeatSecondVariable _introDuration = new BeatSecondVariable(2f);

    [Header("Tier boss")]
    [SerializeField] protected Dictionary<ECharacterStatType, BaseStatUpgrade> _tierUpgrades = new Dictionary<ECharacterStatType, BaseStatUpgrade>();
    
    [Header("Enraged stats")]
    [SerializeField] protected float _startEnragedStatsTime = 180f;
    [SerializeField] protected float _addEnragedStatsTime = 60f;
    [SerializeField] protected Dictionary<ECharacterStatType, BaseStatUpgrade> _enragedStatsUpgrades = new Dictionary<ECharacterStatType, BaseStatUpgrade>();
    [SerializeField] protected int _maxAmountOfStacks = 5;
    /// <summary>
    /// Elapsed boss time at which the next enraged stack is granted; it starts at
    /// _startEnragedStatsTime and moves forward by _addEnragedStatsTime for each stack.
    /// </summary>
    protected float _nextEnragedTime;
    protected int _amountOfStacks;
    protected BossSpawner _bossSpawner = null;

    [Header("Spawn Parameters")]
    [SerializeField] protected EnemyAnimation _animation = null;
    [SerializeField] protected Vector2 _spawnMoveDistance;
    [SerializeField] protected BeatSecondVariable _spawnMoveDuration = new BeatSecondVariable(2f);
    [SerializeField] protected BeatSecondVariable _postSpawnMoveDuration = new BeatSecondVariable(2f);
    [SerializeField] protected string _spawnAnimationName = "Pickup";
    [SerializeField] protected string _postSequenceAnimation = "Idle";
    [SerializeField] protected EventReference _introEvent;
    [SerializeField] protected bool _automaticlyActivateBoss = false;

    [Header("Death Parameters")]
    [SerializeField] protected Vector2 _deathMoveDistance;
    [SerializeField] protected BeatSecondVariable _preDeathMoveDuration = new BeatSecondVariable(2f);
    [SerializeField] protected BeatSecondVariable _deathMoveDuration = new BeatSecondVariable(2f);
    [SerializeField] protected string _deathAnimationName = "Pickup";

    protected EnemyBossContext _context = null;
    public BeatSecondVariable IntroDuration { get { return _introDuration; } }
    [SerializeField] protected SpriteRenderer _shadowRenderer = null;

    // Constants
    private const int TIER_TWO = 1;

    // Used to update the enrage time
    protected virtual void Update()
    {
        // Grants at most one stack per frame. With the defaults (180, 60, 5 stacks), stacks arrive
        // at 180, 240, 300, 360 and 420 seconds, then stop. Nothing happens until
        // Initialize_Internal has set _bossSpawner.
        if (_bossSpawner != null && _amountOfStacks < _maxAmountOfStacks && _bossSpawner.ElapsedBossTime >= _nextEnragedTime)
        {
            EnrageStats();
        }
    }

    public override void SoftDestroy()
    {
        base.SoftDestroy();
        // Drops the context so later spawn or activation calls don't use it until
        // Initialize_Internal supplies a new one.
        _context = null;
    }

    protected override void Initialize_Internal(InitializationContext initContext)
    {
        if (_health == null)
        {
            _health = GetComponentInChildren<Health>();
            if (_health == null)
            {
                this.PostWarning("Health reference missing !");
                // Returning here skips the context, the enrage timer, the spawner lookup and the
                // hiding of the GameObject.
                return;
            }
        }
        _health.Initialize(_showHealthBar);

        _context = initContext as EnemyBossContext;
        if (_context != null)
        {
            transform.position = _context.Position;
            // Tier upgrades are applied only when Difficulty equals TIER_TWO; any other value
            // leaves the stats as they are.
            if (_context.Difficulty == TIER_TWO)
            {
                foreach (var item in _tierUpgrades)
                {
                    _health.LinkedStats.UpdateStaticStatBuff(item.Key, item.Value);
                }
            }
        }
        _nextEnragedTime = _startEnragedStatsTime;

        _bossSpawner = BossSpawner.Instance;
        
        // Disable self
        gameObject.SetActive(false);
    }

    public virtual void PlaySpawningSequence()
    {
        // Not started with this component's own StartCoroutine: the GameObject is still inactive
        // from Initialize_Internal, and Unity won't start a coroutine on an inactive object.
        CoroutinesForNonBehaviours.StartThisCoroutine(Spawn());
    }

    protected virtual IEnumerator Spawn()
    {
        if(ClaimableHealthBar.Instance != null)
        {
            ClaimableHealthBar.Instance.TryClaimHealthBar(Health, _bossName, true, this);
        }
        // -- Spawn Sequence --
        // Enable self
        gameObject.SetActive(true);
        _animation.SetAnimationUpdate(true);
        // play animation
        _animation.PlayAnimation(_spawnAnimationName, false);

        // Play sound
        if(!_introEvent.IsNull)
        {
            RuntimeManager.PlayOneShot(_introEvent, transform.position);
        }

        // enable Shadow
        if(_shadowRenderer != null)
        {
            _shadowRenderer.enabled = true;
        }

        // Move up position based on duration
        Vector2 initialPosition = (_context.Position + _spawnMoveDistance);
        Vector2 targetPosition = _context.Position;
        transform.position = initialPosition;
        float moveDuration = _spawnMoveDuration.GetSeconds().Duration;
        // The duration is squared and compared with elapsed time squared, so the lerp factor is
        // (elapsed/duration)², an ease-in. For a 2 s move, after 1 s the factor is 1/4, so the
        // boss has covered a quarter of the distance.
        moveDuration *= moveDuration;
        float elapsedTime = 0;
        // A duration that compares equal to zero skips the loop, so the snap below places the boss
        // at once.
        while (elapsedTime * elapsedTime < moveDuration && _spawnMoveDuration != 0f)
        {
            // Yield over frames untill completion
            yield return null;
            // Unscaled time keeps the move running while Time.timeScale is slowed or zero.
            elapsedTime += Time.unscaledDeltaTime;
            transform.position = Vector2.Lerp(initialPosition, targetPosition, (elapsedTime * elapsedTime / moveDuration));
        }

        // Snap to position
        transform.position = targetPosition;

        // wait
        yield return new WaitForBeatSecondsRealtime(_postSpawnMoveDuration);

        // play animation
        _animation.PlayAnimation(_postSequenceAnimation, false);
        // When this flag is off, ActivateBoss has to be called from elsewhere to start movement.
        if (_automaticlyActivateBoss)
        {
            ActivateBoss();
        }
    }

    public virtual void ActivateBoss()
    {
        // Enable movement
        _animation.SetAnimationUpdate(false);
        if (_movement == null)
        {
            _movement = GetComponent<EnemyMovement>();
        }
        // Movement is initialized only when both an EnemyMovement and a context exist.
        if(_movement != null && _context != null)
        {
            _movement.Initialize(_context);
        }
    }

    protected override void OnDeath(GameObject lastOrigin)
    {
        if(ClaimableHealthBar.Instance != null)
        {
            ClaimableHealthBar.Instance.ReleaseHealthBar();
        }

        // Keeps a second OnDeath from starting another death sequence while one runs; Death clears
        // the field when it finishes.
        if (_deathRoutine == null)
        {
            _deathRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(Death());
        }
    }

    protected virtual IEnumerator Death()
    {
        // play animation
        _animation.SetAnimationUpdate(true);
        _animation.PlayAnimation(_deathAnimationName, false);

        // disable Shadow
        if (_shadowRenderer != null)
        {
            _shadowRenderer.enabled = false;
        }

        // disable hand weapon (already done on disable for normal enemies)
        if (_enemyWeapon != null)
        {
            // The weapon is hidden for the death animation and shown again before the soft
            // destroy, so the soft-destroyed object keeps its weapon enabled.
            _enemyWeapon.SetActive(false);
        }

        // wait
        yield return new WaitForBeatSecondsRealtime(_preDeathMoveDuration);

        // Move up position based on duration
        Vector2 initialPosition = transform.position;
        Vector2 targetPosition = ((Vector2)transform.position + _deathMoveDistance);
        
        float moveUpDuration = _deathMoveDuration.GetSeconds().Duration;
        // Same quadratic ease-in as the spawn move, here from the current position to the current
        // position plus _deathMoveDistance.
        moveUpDuration *= moveUpDuration;
        float elapsedTime = 0;
        while (elapsedTime * elapsedTime < moveUpDuration && _deathMoveDuration != 0f)
        {
            // Yield over frames untill completion
            yield return null;
            elapsedTime += Time.unscaledDeltaTime;
            transform.position = Vector2.Lerp(initialPosition, targetPosition, (elapsedTime * elapsedTime / moveUpDuration));
        }

        // Set back to default animation
        _animation.SetAnimationUpdate(false);

        // undo disable hand weapon (already done on disable for normal enemies)
        if (_enemyWeapon != null)
        {
            _enemyWeapon.SetActive(true);
        }

        // Cleared before the soft destroy so a later OnDeath can start a new sequence.
        _deathRoutine = null;
        _manuallyInitialized.SoftDestroy();
    }

    protected virtual void EnrageStats()
    {
        // Incremented before the event so listeners get the new count, e.g. 1 for the first stack.
        _amountOfStacks++;
        // activate upgrades
        foreach (var item in _enragedStatsUpgrades)
        {
            _characterStats.UpdateStaticStatBuff(item.Key, item.Value);
        }

        // Invoke on enrage so that other components can handle effects.
        OnEnragedStatGained?.Invoke(_amountOfStacks);

        // Schedules from the previous threshold rather than the current time, so a late frame
        // doesn't shift later stacks.
        _nextEnragedTime += _addEnragedStatsTime;
    }

    /// <summary>
    /// Raised after each stack's upgrades are applied, with the total stack count.
    /// </summary>
    public delegate void EnragedStatEvent(int stacks);
    public EnragedStatEvent OnEnragedStatGained;
}
