/*
 * Runs timed enemy waves around the hero. Update steps through a list of spawn periods: each
 * period spawns on its interval, fires its timed events and hands over to the next period when its
 * wave duration runs out. Nothing spawns until the game-start event stores the hero references and
 * the first period. Boss fight events pause spawning and later swap in a post-boss list of
 * periods. All spawns go through the object pool, and the callbacks on acquired enemies keep
 * SpawnedEnemies, a tracked count used for minimum top-ups, and the destroyed/killed delegates in
 * step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Peldedex.PeldedexDebugging;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class EnemySpawner : SerializedMonoBehaviour
{
    /// <summary>
    /// Signature shared by OnEnemyDestroyed and OnEnemyKilled.
    /// </summary>
    public delegate void OnEnemyDiedEvent(Enemy enemy);

    /// <summary>
    /// Awake converts this to a half-width in radians for biased spawn arcs, PI * (1 - bias). For
    /// example, 0.2 gives about 2.51 rad on either side of the move direction, 0 gives the full
    /// circle, and 1 gives exactly the move direction.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float _bias = 0.2f;
    /// <summary>
    /// If the squared move input is below this, the hero counts as standing still and biased spawns
    /// use a uniform angle instead.
    /// </summary>
    [SerializeField] private float _minimalSqrMagnitude = 0.01f;
    /// <summary>
    /// Radius used for queued respawn objects, which carry no SpawnData of their own.
    /// </summary>
    [SerializeField] private float _fallbackSpawnDistance = 15f;
    /// <summary>
    /// Seconds DelayedResumeSpawning waits after a boss fight ends before it installs post-boss
    /// periods.
    /// </summary>
    [SerializeField] private float _postBossSpawnDelay = 5f;
    [SerializeField] private List<EnemySpawnPeriod> _spawnPeriods = new List<EnemySpawnPeriod>();
    /// <summary>
    /// Indexed by boss fight index. The chosen inner list replaces _spawnPeriods wholesale.
    /// </summary>
    [Space, SerializeField] private List<List<EnemySpawnPeriod>> _postBossSpawnPeriods = new List<List<EnemySpawnPeriod>>();

    /// <summary>
    /// Filled by AddToRespawn and drained at the end of the next DoSpawning pass that is not
    /// NoSpawn.
    /// </summary>
    private List<PoolableObjectReference> _respawnObjects = new List<PoolableObjectReference>();

    /// <summary>
    /// Raised from the soft-destroy callback, and only when the enemy's health is at or below zero.
    /// </summary>
    [HideInInspector] public OnEnemyDiedEvent OnEnemyDestroyed;
    /// <summary>
    /// Raised from the health death callback, and also only when health is at or below zero.
    /// </summary>
    [HideInInspector] public OnEnemyDiedEvent OnEnemyKilled;

    private float _calculatedBias;
    private Transform _heroTransform;
    private int _currentSpawnPeriodIndex;
    private EnemySpawnPeriod _currentSpawnPeriod;
    /// <summary>
    /// Center for every spawn position. It is set to the hero at game start.
    /// </summary>
    private Transform _spawnTargetTransform;

    private bool _initialized;
    private float _timeSinceLastSpawn;
    private float _elapsedSpawnPeriodTime;
    private HeroMovement _playerMovement;
    /// <summary>
    /// Rises in OnEnemySpawned and falls on soft destroy. Non-tracked spawns never change it.
    /// </summary>
    private int _amountOfTrackedEnemies;

    public List<Transform> SpawnedEnemies { get; private set; } = new List<Transform>();
    public static EnemySpawner Instance { get; private set; } = null;
    public bool SpawningEnabled { get; set; } = true;
    /// <summary>
    /// The top-up threshold is ceil(MinimalEnemyCount * (1 + modifier)). For example, a minimum of
    /// 10 with 0.25 gives 13.
    /// </summary>
    public float AdditionalMinimalEnemyModifier { get; set; } = 0f;


    /// <summary>
    /// A second spawner returns here, so it neither becomes Instance nor computes its own
    /// _calculatedBias.
    /// </summary>
    private void Awake()
    {
        if (Instance != null)
        {
            return;
        }

        Instance = this;
        _calculatedBias = Mathf.PI * (1 - _bias);
    }

    private void Start()
    {
        // With no periods it never subscribes to game start, so _initialized stays false and
        // Update does nothing.
        if (_spawnPeriods == null || _spawnPeriods.Count == 0)
        {
            return;
        }

        if (GameDataTouchpoint.Instance != null)
        {
            GameDataTouchpoint.Instance.OnStartGame += OnGameStart;
        }
    }

    private void Update()
    {
        if (!_initialized)
        {
            return;
        }

        // Index past the end means no period is active.
        if (_currentSpawnPeriodIndex >= _spawnPeriods.Count)
        {
            return;
        }

        // Elapsed time before this frame. Together with the updated value it bounds the window
        // HandleEvents checks.
        float lastTime = _elapsedSpawnPeriodTime;

        _timeSinceLastSpawn += Time.deltaTime;

        // At most one interval spawn per frame. Subtracting instead of zeroing keeps the leftover
        // time: interval 0.5 with 0.6 accumulated leaves 0.1.
        if (_timeSinceLastSpawn >= _currentSpawnPeriod.SpawnInterval)
        {
            _timeSinceLastSpawn -= _currentSpawnPeriod.SpawnInterval;
            DoSpawning();
        }

        _elapsedSpawnPeriodTime += Time.deltaTime;

        HandleEvents(lastTime);

        // UpdatePeriod re-checks the duration and refuses to move past the last period, so the
        // final period keeps spawning indefinitely.
        if (_elapsedSpawnPeriodTime >= _currentSpawnPeriod.WaveDuration)
        {
            UpdatePeriod();
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }

        if (BossSpawner.Instance != null)
        {
            BossSpawner.Instance.OnBossFightActivated -= OnBossFightActivated;
            BossSpawner.Instance.OnBossFightDeactivated -= OnBossFightComplete;
        }

        if (GameDataTouchpoint.Instance != null)
        {
            GameDataTouchpoint.Instance.OnStartGame -= OnGameStart;
        }
    }

    private void OnGameStart()
    {
        // The position helpers read _spawnTargetTransform and _playerMovement, so the hero must
        // exist when the game starts.
        if (Hero.Instance != null)
        {
            _playerMovement = Hero.Instance.HeroMovement;
            _heroTransform = Hero.Instance.transform;
        }

        _currentSpawnPeriodIndex = 0;


        if (BossSpawner.Instance != null)
        {
            // Subscribed here rather than in Start, so the boss pause/resume only applies once a
            // game is running.
            BossSpawner.Instance.OnBossFightActivated += OnBossFightActivated;
            BossSpawner.Instance.OnBossFightDeactivated += OnBossFightComplete;
        }

        _currentSpawnPeriod = _spawnPeriods[0];
        _spawnTargetTransform = _heroTransform;

        // Starting the accumulator at a full interval makes the first initialized Update spawn at
        // once.
        _timeSinceLastSpawn = _currentSpawnPeriod.SpawnInterval;

        _initialized = true;
    }

    public void AddToRespawn(PoolableObjectReference objectToSpawn)
    {
        _respawnObjects.Add(objectToSpawn);
    }

    /// <summary>
    /// Uses the boss spawner's current index minus one to pick a post-boss list. If that list is
    /// non-empty, it restarts it from its first period with an immediate spawn. An empty list turns
    /// Update off and returns before MatchTime. An out-of-range index keeps the current periods and
    /// only MatchTime runs.
    /// </summary>
    public void ResetSpawnTiming()
    {
        var nextSpawnIndex = BossSpawner.Instance.CurrentSpawnIndex - 1;
        SpawningEnabled = true;
        if (nextSpawnIndex >= 0 && nextSpawnIndex < _postBossSpawnPeriods.Count)
        {
            _spawnPeriods = _postBossSpawnPeriods[nextSpawnIndex];

            if (_spawnPeriods.Count > 0)
            {
                _elapsedSpawnPeriodTime = 0;
                _currentSpawnPeriodIndex = 0;
                if (_spawnPeriods.Count > _currentSpawnPeriodIndex)
                {
                    _currentSpawnPeriod = _spawnPeriods[_currentSpawnPeriodIndex];
                }

                _timeSinceLastSpawn = 0f;

                _initialized = true;
                DoSpawning();
            }
            else
            {
                _initialized = false;
                return;
            }
        }

        // Re-syncs elapsed time to the boss spawner's clock. This overwrites the zero set just
        // above.
        MatchTime();
    }

    /// <summary>
    /// Walks the periods forward using the boss spawner's time since last spawn. With durations 30,
    /// 30, 60 and 70 s: the first step leaves 40 in period 1, the next leaves 10 in period 2, which
    /// is the last, so it stops. Each step also spawns once through UpdatePeriod.
    /// </summary>
    private void MatchTime()
    {
        _elapsedSpawnPeriodTime = BossSpawner.Instance.TimeSinceLastSpawn;
        _currentSpawnPeriodIndex = 0;
        if (_spawnPeriods.Count > _currentSpawnPeriodIndex)
        {
            _currentSpawnPeriod = _spawnPeriods[_currentSpawnPeriodIndex];
        }

        // The do-while calls UpdatePeriod at least once. When the time already fits the first
        // period, that call changes nothing.
        do
        {
            UpdatePeriod();
        } while (_elapsedSpawnPeriodTime > _currentSpawnPeriod.WaveDuration && _currentSpawnPeriodIndex != _spawnPeriods.Count - 1);

        // The next interval spawn then waits a full interval.
        _timeSinceLastSpawn = 0f;
    }

    /// <summary>
    /// Mirrors the install branch of ResetSpawnTiming after a delay, but uses the boss event's
    /// index as given. An out-of-range index only re-enables spawning on the current periods.
    /// </summary>
    private IEnumerator DelayedResumeSpawning(int index)
    {
        yield return new WaitForSeconds(_postBossSpawnDelay);
        SpawningEnabled = true;
        if (index >= 0 && index < _postBossSpawnPeriods.Count)
        {
            _spawnPeriods = _postBossSpawnPeriods[index];

            if (_spawnPeriods.Count > 0)
            {
                _elapsedSpawnPeriodTime = 0;
                _currentSpawnPeriodIndex = 0;
                if (_spawnPeriods.Count > _currentSpawnPeriodIndex)
                {
                    _currentSpawnPeriod = _spawnPeriods[_currentSpawnPeriodIndex];
                }

                _timeSinceLastSpawn = 0f;

                // Re-enables Update even if an earlier empty list had switched it off.
                _initialized = true;
                DoSpawning();
            }
            else
            {
                _initialized = false;
            }
        }
    }

    private void OnBossFightComplete(int index)
    {
        // Spawning stays disabled from boss activation until this coroutine's delay has elapsed.
        StartCoroutine(DelayedResumeSpawning(index));
    }

    private void OnBossFightActivated(int index)
    {
        SpawningEnabled = false;
    }

    /// <summary>
    /// Soft destroy can run the callbacks that remove entries from SpawnedEnemies. So the loop goes
    /// backward and re-checks Count before indexing, then clears whatever is left.
    /// </summary>
    public void DestoyAllEnemies()
    {
        for (int i = SpawnedEnemies.Count - 1; i >= 0; i--)
        {
            if (SpawnedEnemies.Count > i && SpawnedEnemies[i] != null)
            {
                if (SpawnedEnemies[i].TryGetComponent(out ManuallyInitialized enemy))
                {
                    enemy.SoftDestroy();
                }
            }
        }

        SpawnedEnemies.Clear();
    }

    /// <summary>
    /// An event fires when its SpawnTime lies strictly between the elapsed time before and after
    /// this frame; a frame going from 4.98 to 5.01 fires an event at 5.0. Each crossing fires once
    /// per pass through the period.
    /// </summary>
    private void HandleEvents(float lastTime)
    {
        foreach (var spawnEvent in _currentSpawnPeriod.Events)
        {
            if (spawnEvent.SpawnTime > lastTime && spawnEvent.SpawnTime < _elapsedSpawnPeriodTime)
            {
                DoEventSpawning(spawnEvent);
            }
        }
    }

    /// <summary>
    /// Does nothing on the last period. Otherwise it advances only when elapsed time exceeds the
    /// duration, and carries the overshoot into the next period (duration 20 and elapsed 20.3
    /// leaves 0.3). It then spawns once and resets the interval accumulator.
    /// </summary>
    private void UpdatePeriod()
    {
        if (_currentSpawnPeriodIndex == _spawnPeriods.Count - 1)
        {
            return;
        }

        if (_currentSpawnPeriod.WaveDuration < _elapsedSpawnPeriodTime)
        {
            _elapsedSpawnPeriodTime -= _currentSpawnPeriod.WaveDuration;
            _currentSpawnPeriod = _spawnPeriods[++_currentSpawnPeriodIndex];

            DoSpawning();

            _timeSinceLastSpawn = 0f;
        }
    }

    /// <summary>
    /// Event spawns are untracked, so they neither count toward the minimal enemy top-up nor
    /// trigger it.
    /// </summary>
    private void DoEventSpawning(SpawnData data)
    {
        if (!SpawningEnabled)
        {
            return;
        }

        DoSpawning(ref data, trackedSpawning: false);
    }

    private void DoSpawning()
    {
        if (!SpawningEnabled)
        {
            return;
        }

        // Passed by ref so that SpawnPoint, WallVector and the interval counters written in
        // DoSpawning land in _currentSpawnPeriod.WaveSpawnData.
        DoSpawning(ref _currentSpawnPeriod.WaveSpawnData);
    }

    /// <summary>
    /// Used for top-ups: forcing SpawnsPerSecond yields exactly one enemy whatever the period's own
    /// rate type.
    /// </summary>
    private void DoSpawning(ESpawnRateType type)
    {
        if (!SpawningEnabled)
        {
            return;
        }

        DoSpawning(ref _currentSpawnPeriod.WaveSpawnData, type);
    }

    /// <summary>
    /// Dispatches on the forced type, or on data.SpawnRateType when type is Invalid. After the
    /// switch it also acquires any queued respawn objects. NoSpawn returns early and leaves that
    /// queue untouched.
    /// </summary>
    private void DoSpawning(ref SpawnData data, ESpawnRateType type = ESpawnRateType.Invalid, bool trackedSpawning = true)
    {
        ESpawnRateType spawningType = type == ESpawnRateType.Invalid ? data.SpawnRateType : type;
        switch (spawningType)
        {
            case ESpawnRateType.SpawnsPerSecond:
                SpawnEnemy(data, trackedSpawning);
                break;

            case ESpawnRateType.SpawnsPerBurst:
                for (int i = 0; i < data.AmountOfSpawns; i++)
                {
                    SpawnEnemy(data, trackedSpawning);
                }

                break;

            case ESpawnRateType.SpawnFlock:
                // Picks one biased center for the whole flock. Each member's final position then
                // comes from GetSpawnPosition, so AreaAtDistance scatters members around that
                // center.
                data.SpawnPoint = GetPositionBiasedAtDistance(data);

                for (int i = 0; i < data.AmountOfSpawns; i++)
                {
                    SpawnEnemyGroup(data, trackedSpawning);
                }

                break;

            case ESpawnRateType.SpawnWall:
                // The wall centers behind the move direction, and the bricks are spaced along
                // WallDirection. With 5 spawns and a brick offset of 2, i - floor(2.5) gives
                // -2..2, so the bricks sit at -4, -2, 0, 2, 4. With 4 spawns the factors are
                // -2..1.
                data.SpawnPoint = GetPositionBasedOnMoveDirection(data);

                for (int i = 0; i < data.AmountOfSpawns; i++)
                {
                    data.WallVector = data.WallBrickOffset * (i - Mathf.FloorToInt(data.AmountOfSpawns * 0.5f)) * data.WallDirection + data.WallDirection * data.WallPositionOffset;
                    SpawnEnemyGroup(data, trackedSpawning);
                }

                break;

            // Spawns a batch of AmountOfSpawns, one per interval. After the batch it swaps the
            // period's SpawnInterval with CooldownBetweenIntervals so the next wait is the
            // cooldown. For example, amount 3, interval 1 and cooldown 5 give three spawns a
            // second apart and then a 5 s gap.
            case ESpawnRateType.SpawnsPerSecondWithInterval:

                // First use, with the spawn interval live: fill the batch counter.
                if (data.IntervalModified == false && data.RemainingSpawns == 0)
                {
                    data.RemainingSpawns = (int)data.AmountOfSpawns;
                }

                if (data.RemainingSpawns > 0)
                {
                    SpawnEnemy(data, trackedSpawning);
                    data.RemainingSpawns--;
                    // The batch is finished, so the cooldown becomes the live interval.
                    if (data.RemainingSpawns <= 0)
                    {
                        (data.CooldownBetweenIntervals, _currentSpawnPeriod.SpawnInterval) = (_currentSpawnPeriod.SpawnInterval, data.CooldownBetweenIntervals);

                        data.IntervalModified = !data.IntervalModified;
                    }
                }
                else
                {
                    (data.CooldownBetweenIntervals, _currentSpawnPeriod.SpawnInterval) = (_currentSpawnPeriod.SpawnInterval, data.CooldownBetweenIntervals);

                    // The swap above puts the spawn interval back after a cooldown. This spawn
                    // then opens the next batch.
                    data.IntervalModified = !data.IntervalModified;

                    SpawnEnemy(data, trackedSpawning);

                    data.RemainingSpawns = ((int)data.AmountOfSpawns) - 1;

                    // With an amount of 1 the batch is already finished, so the cooldown goes
                    // straight back in.
                    if (data.RemainingSpawns <= 0)
                    {
                        (data.CooldownBetweenIntervals, _currentSpawnPeriod.SpawnInterval) = (_currentSpawnPeriod.SpawnInterval, data.CooldownBetweenIntervals);
                    }
                }

                break;

            case ESpawnRateType.NoSpawn:
                return;
            
            case ESpawnRateType.Invalid:
            default:
                break;
        }

        if (_respawnObjects.Count > 0)
        {
            foreach (PoolableObjectReference enemy in _respawnObjects)
            {
                // Each queued object spawns at a uniform angle at the fallback distance and goes
                // through the tracked callback.
                EnemyContext context = new EnemyContext(gameObject, GetSpawnPosition(), MainCamera.Instance.CameraRotationQuaternion, transform, _spawnTargetTransform);

                PooledObjects.Instance.AcquireObject(enemy, context, OnEnemySpawned);
            }
            
            _respawnObjects.Clear();
        }
    }

    /// <summary>
    /// The position follows data.SpawnType and the enemy is picked by weight. The tracked flag only
    /// selects which pool callback runs.
    /// </summary>
    private void SpawnEnemy(SpawnData data, bool tracked = true)
    {
        EnemyContext context = new EnemyContext(gameObject, GetSpawnPosition(data), MainCamera.Instance.CameraRotationQuaternion, transform, _spawnTargetTransform);

        EnemySpawn enemySpawn = GetRandomEnemySpawn(data);

        if (tracked)
        {
            PooledObjects.Instance.AcquireObject(enemySpawn.PooledEnemy, context, OnEnemySpawned);
        }
        else
        {
            PooledObjects.Instance.AcquireObject(enemySpawn.PooledEnemy, context, OnNonTrackedEnemySpawned);
        }
    }

    private void SpawnEnemyGroup(SpawnData data, bool tracked = true)
    {
        // The group context also carries the shared SpawnPoint and the LifeTime.
        EnemyGroupContext context = new EnemyGroupContext(gameObject, GetSpawnPosition(data), MainCamera.Instance.CameraRotationQuaternion, transform, _spawnTargetTransform, data.SpawnPoint, data.LifeTime);

        EnemySpawn enemySpawn = GetRandomEnemySpawn(data);

        if (tracked)
        {
            PooledObjects.Instance.AcquireObject(enemySpawn.PooledEnemy, context, OnEnemySpawned);
        }
        else
        {
            PooledObjects.Instance.AcquireObject(enemySpawn.PooledEnemy, context, OnNonTrackedEnemySpawned);
        }
    }

    /// <summary>
    /// Weighted pick: draw a value in 0..sum and subtract weights in list order until it reaches
    /// zero or below. With weights 1 and 3 and a draw of 2.5, it becomes 1.5 and then -1.5, so the
    /// second entry wins.
    /// </summary>
    public static EnemySpawn GetRandomEnemySpawn(SpawnData data)
    {
        float sumOfSpawnChance = data.Enemies.Sum(enemy => enemy.RelativeSpawnChance);
        float selectedChance = Random.Range(0, sumOfSpawnChance);
        return data.Enemies.Find(enemySpawn =>
            {
                selectedChance -= enemySpawn.RelativeSpawnChance;
                return selectedChance <= 0;
            }
        );
    }

    /// <summary>
    /// Same bookkeeping as OnEnemySpawned, minus the tracked count and the top-up.
    /// </summary>
    private void OnNonTrackedEnemySpawned(ManuallyInitialized spawnedEnemy)
    {
        if (spawnedEnemy.TryGetComponent(out Enemy enemy))
        {
            enemy.OnSoftDestroy += OnSoftDestroyed;

            if (enemy.Health != null)
            {
                enemy.Health.OnDeath += OnDeath;
            }

            // The local handlers capture enemy and unsubscribe themselves, so each subscription
            // runs once.
            void OnSoftDestroyed()
            {
                if (EnemySpawner.Instance != null)
                {
                    if (enemy.Health != null && enemy.Health.CurrentHealth <= 0f)
                    {
                        OnEnemyDestroyed?.Invoke(enemy);
                    }

                    if (SpawnedEnemies.Contains(enemy.transform))
                    {
                        SpawnedEnemies.Remove(enemy.transform);
                    }
                }

                enemy.OnSoftDestroy -= OnSoftDestroyed;
            }

            void OnDeath(GameObject lastOrigin)
            {
                if (EnemySpawner.Instance != null)
                {
                    if (enemy.Health != null && enemy.Health.CurrentHealth <= 0f)
                    {
                        OnEnemyKilled?.Invoke(enemy);
                    }
                }

                if (enemy.Health != null)
                {
                    enemy.Health.OnDeath -= OnDeath;
                }
            }
        }

        // The transform is recorded even when no Enemy component is found.
        SpawnedEnemies.Add(spawnedEnemy.transform);
    }

    /// <summary>
    /// Public because EnemySpawnerBoss forwards its spawns here, so those enemies count as tracked
    /// as well.
    /// </summary>
    public void OnEnemySpawned(ManuallyInitialized spawnedEnemy)
    {
        if (spawnedEnemy.TryGetComponent(out Enemy enemy))
        {
            enemy.OnSoftDestroy += OnSoftDestroyed;

            if (enemy.Health != null)
            {
                enemy.Health.OnDeath += OnDeath;
            }

            void OnSoftDestroyed()
            {
                if (EnemySpawner.Instance != null)
                {
                    if (enemy.Health != null && enemy.Health.CurrentHealth <= 0f)
                    {
                        OnEnemyDestroyed?.Invoke(enemy);
                    }

                    if (SpawnedEnemies.Contains(enemy.transform))
                    {
                        SpawnedEnemies.Remove(enemy.transform);
                    }
                    // When the count drops below the scaled minimum, one extra enemy spawns from
                    // the current period's data. The respawn queue is drained in the same call.
                    _amountOfTrackedEnemies--;
                    if (_amountOfTrackedEnemies < Mathf.CeilToInt(_currentSpawnPeriod.MinimalEnemyCount * (1f + AdditionalMinimalEnemyModifier)))
                    {
                        DoSpawning(ESpawnRateType.SpawnsPerSecond);
                    }
                }

                enemy.OnSoftDestroy -= OnSoftDestroyed;
            }

            void OnDeath(GameObject lastOrigin)
            {
                if (EnemySpawner.Instance != null)
                {
                    if (enemy.Health != null && enemy.Health.CurrentHealth <= 0f)
                    {
                        OnEnemyKilled?.Invoke(enemy);
                    }
                }

                if (enemy.Health != null)
                {
                    enemy.Health.OnDeath -= OnDeath;
                }
            }
        }

        SpawnedEnemies.Add(spawnedEnemy.transform);
        _amountOfTrackedEnemies++;
    }

    /// <summary>
    /// Uniform angle at the fallback distance, used for respawn-queue objects.
    /// </summary>
    private Vector2 GetSpawnPosition()
    {
        return GetUnBiasedPositionAtDistance(_fallbackSpawnDistance);
    }

    /// <summary>
    /// Both distance types resolve around _spawnTargetTransform. Area and Line types reuse whatever
    /// SpawnPoint and WallVector the data last stored.
    /// </summary>
    private Vector2 GetSpawnPosition(SpawnData data)
    {
        switch (data.SpawnType)
        {
            case ESpawnType.Invalid:
                return new Vector2(0f, 0f);

            case ESpawnType.DistanceFromTarget:
                return GetPositionBiasedAtDistance(data);

            case ESpawnType.DistanceFromPlayer:
                return GetPositionBiasedAtDistance(data);

            case ESpawnType.AreaAtDistance:
                return (data.SpawnPoint + Random.insideUnitCircle * data.SpawnAreaRadius);

            case ESpawnType.LineAtDistance:
                return (data.SpawnPoint + data.WallVector);


            default:
                return new Vector2(0f, 0f);
        }
    }

    private Vector2 GetPositionBasedOnMoveDirection(SpawnData data)
    {
        // Goes opposite MoveDirection by SpawnDistance. Direction (1,0), distance 10 and target
        // (3,4) give (-7,4). A zero direction normalizes to zero, which puts the point on the
        // target.
        return (data.MoveDirection * new Vector2(-1f, -1f)).normalized * data.SpawnDistance + (Vector2)_spawnTargetTransform.position;
    }


    private Vector2 GetPositionBiasedAtDistance(SpawnData data)
    {
        if (data._ignoresBias)
        {
            return GetUnBiasedPositionAtDistance(data.SpawnDistance);
        }

        return GetPositionBiasedAtDistance(data.SpawnDistance);
    }


    private Vector2 GetUnBiasedPositionAtDistance(float spawnDistance)
    {
        // Uniform angle over the full circle in radians.
        float spawnAngle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);


        return new Vector2(Mathf.Cos(spawnAngle) * spawnDistance, Mathf.Sin(spawnAngle) * spawnDistance) + (Vector2)_spawnTargetTransform.position;
    }

    private Vector2 GetPositionBiasedAtDistance(float spawnDistance)
    {
        float spawnAngle;

        // Small input means uniform spawning all around the target.
        if (_minimalSqrMagnitude > _playerMovement.MoveInputValue.sqrMagnitude)
        {
            spawnAngle = Random.Range(0f, Mathf.PI * 2f);
        }
        else
        {
            // Signed angle of the input from +X in radians; input (0,1) gives PI/2. The spawn
            // angle is then drawn within plus or minus _calculatedBias of it.
            float playerDirection = Vector2.SignedAngle(Vector2.right, _playerMovement.MoveInputValue.normalized) * Mathf.Deg2Rad;
            spawnAngle = Random.Range(playerDirection - _calculatedBias, playerDirection + _calculatedBias);
        }

        return new Vector2(Mathf.Cos(spawnAngle) * spawnDistance, Mathf.Sin(spawnAngle) * spawnDistance) + (Vector2)_spawnTargetTransform.position;
    }
}
