/*
 * Boss-owned spawner. Initialize starts a coroutine on CoroutinesForNonBehaviours that walks this
 * object's own spawn periods until their durations run out. It listens to EnemySpawner's
 * OnEnemyDestroyed to prune its list of created enemies and to top up to the period minimum. Every
 * enemy it spawns is also forwarded to EnemySpawner.OnEnemySpawned. SoftDestroy stops the
 * coroutine, unsubscribes and soft-destroys the enemies still held.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Peldedex.PeldedexDebugging;
using UnityEngine;
using Random = UnityEngine.Random;

public class EnemySpawnerBoss : MonoBehaviour, IUseManualInitialization
{
    [SerializeField] private List<EnemySpawnPeriod> _spawnPeriods = new List<EnemySpawnPeriod>();

    private List<Enemy> _createdEnemies = new List<Enemy>();
    private EnemySpawnPeriod _currentSpawnPeriod;

    /// <summary>
    /// Index of the next period to load. It is -1 while idle and 0 after Initialize.
    /// </summary>
    private int _waveIndex = -1;

    private Coroutine _spawningRoutine;

    public void EarlyInitialize(InitializationContext context) { }

    public void Initialize(InitializationContext context)
    {
        _waveIndex = 0;

        if (EnemySpawner.Instance != null)
        {
            EnemySpawner.Instance.OnEnemyDestroyed += OnEnemyDied;
        }

        // Prevents a second coroutine if Initialize runs again while one is active.
        if (_spawningRoutine == null)
        {
            _spawningRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(DoSpawning());
        }
    }

    public void LateInitialize(InitializationContext context) { }
    public void PrepareForUsage() { }

    /// <summary>
    /// Stops spawning before soft-destroying the held enemies, then clears the period and index so
    /// a later Initialize starts fresh.
    /// </summary>
    public void SoftDestroy()
    {
        if (_spawningRoutine != null && CoroutinesForNonBehaviours.Instance != null)
        {
            CoroutinesForNonBehaviours.StopThisCoroutine(_spawningRoutine);
            _spawningRoutine = null;
        }

        if (EnemySpawner.Instance != null)
        {
            EnemySpawner.Instance.OnEnemyDestroyed -= OnEnemyDied;
        }

        foreach (Enemy createdEnemy in _createdEnemies)
        {
            if (createdEnemy != null)
            {
                if (createdEnemy.TryGetComponent<ManuallyInitialized>(out var manualInitialized))
                {
                    manualInitialized.SoftDestroy();
                }
            }
        }

        _currentSpawnPeriod = default(EnemySpawnPeriod);
        _createdEnemies.Clear();

        _waveIndex = -1;
    }

    /// <summary>
    /// Runs for any enemy the main spawner reports, not only its own. When fewer created enemies
    /// than the period's minimum remain, it spawns once.
    /// </summary>
    private void OnEnemyDied(Enemy enemy)
    {
        if (_createdEnemies.Contains(enemy))
        {
            _createdEnemies.Remove(enemy);
        }

        if (_createdEnemies.Count < _currentSpawnPeriod.MinimalEnemyCount)
        {
            Spawn();
        }
    }

    /// <summary>
    /// Period with interval 2 and duration 5: spawns at 0, 2 and 4 s, where the remaining time goes
    /// 5, 3, 1, -1. The last wait is clamped to 1 s, ending at 5 s, and then the next period loads
    /// or the loop ends.
    /// </summary>
    private IEnumerator DoSpawning()
    {
        float remainingTime = 0f;
        if (_spawnPeriods.Count > _waveIndex)
        {
            _currentSpawnPeriod = _spawnPeriods[_waveIndex];
            remainingTime = _currentSpawnPeriod.WaveDuration;
            _waveIndex++;
        }

        do
        {
            Spawn();

            // Clamping the wait to the remaining time makes each period end exactly at its
            // duration.
            yield return new WaitForSeconds(remainingTime > _currentSpawnPeriod.SpawnInterval ? _currentSpawnPeriod.SpawnInterval : remainingTime);

            remainingTime -= _currentSpawnPeriod.SpawnInterval;

            if (remainingTime < 0f)
            {
                if (_spawnPeriods.Count > _waveIndex)
                {
                    _currentSpawnPeriod = _spawnPeriods[_waveIndex];
                    remainingTime = _currentSpawnPeriod.WaveDuration;
                    _waveIndex++;
                    // Jumps to the loop condition with the new period's full duration.
                    continue;
                }

                if (_spawnPeriods.Count > _waveIndex)
                {
                    _currentSpawnPeriod = _spawnPeriods[_waveIndex];
                    remainingTime = _currentSpawnPeriod.WaveDuration;
                    _waveIndex++;
                }
            }
        }
        while (remainingTime > 0f && _spawnPeriods.Count >= _waveIndex);
        
        // Cleared so a later Initialize can start a new coroutine.
        _spawningRoutine = null;
    }

    /// <summary>
    /// Handles only the per-second and burst rate types. Every other type spawns nothing.
    /// </summary>
    private void Spawn()
    {
        if (gameObject == null)
        {
            return;
        }
        
        ESpawnRateType spawningType = _currentSpawnPeriod.WaveSpawnData.SpawnRateType;
        switch (spawningType)
        {
            case ESpawnRateType.SpawnsPerSecond:
                SpawnEnemy(_currentSpawnPeriod.WaveSpawnData);
                break;

            case ESpawnRateType.SpawnsPerBurst:
                // A burst shares one center around the boss. It is stored in WaveSpawnData so Area
                // and Line positions use it.
                _currentSpawnPeriod.WaveSpawnData.SpawnPoint = GetPositionAtDistance(_currentSpawnPeriod.WaveSpawnData.SpawnDistance, transform.position);
                
                for (int i = 0, count = (int)_currentSpawnPeriod.WaveSpawnData.AmountOfSpawns; i < count; i++)
                {
                    SpawnEnemy(_currentSpawnPeriod.WaveSpawnData);
                }
                break;
            
            default:
                break;
        }
    }
    
    private void SpawnEnemy(SpawnData data)
    {
        // Spawned enemies target the hero directly.
        EnemyContext context = new EnemyContext(gameObject, GetSpawnPosition(data), MainCamera.Instance.CameraRotationQuaternion, transform, Hero.Instance.transform);

        EnemySpawn enemySpawn = EnemySpawner.GetRandomEnemySpawn(data);

        PooledObjects.Instance.AcquireObject(enemySpawn.PooledEnemy, context, OnEnemySpawned);
    }

    /// <summary>
    /// Unlike the main spawner, DistanceFromTarget centers on this object and DistanceFromPlayer
    /// centers on the hero.
    /// </summary>
    private Vector2 GetSpawnPosition(SpawnData data)
    {
        switch (data.SpawnType)
        {
            case ESpawnType.Invalid:
                return new Vector2(0f, 0f);

            case ESpawnType.DistanceFromTarget:
                return GetPositionAtDistance(data.SpawnDistance, transform.position);

            case ESpawnType.DistanceFromPlayer:
                return GetPositionAtDistance(data.SpawnDistance, Hero.Instance.transform.position);

            case ESpawnType.AreaAtDistance:
                return (data.SpawnPoint + Random.insideUnitCircle * data.SpawnAreaRadius);

            case ESpawnType.LineAtDistance:
                return (data.SpawnPoint + data.WallVector);


            default:
                return new Vector2(0f, 0f);
        }
    }

    private Vector2 GetPositionAtDistance(float spawnDistance, Vector2 center)
    {
        float spawnAngle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);


        return new Vector2(Mathf.Cos(spawnAngle) * spawnDistance, Mathf.Sin(spawnAngle) * spawnDistance) + center;
    }
    
    private void OnEnemySpawned(ManuallyInitialized manualInitialized)
    {
        if (manualInitialized.TryGetComponent<Enemy>(out var enemy))
        {
            // The Contains check keeps a reused pooled instance from being listed twice.
            if (!_createdEnemies.Contains(enemy))
            {
                _createdEnemies.Add(enemy);
            }
        }

        // Also registers the enemy with the main spawner, which adds it to the tracked count and
        // to SpawnedEnemies.
        EnemySpawner.Instance.OnEnemySpawned(manualInitialized);
    }
}
