using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using FMODUnity;

/// <summary>
/// Class implementing the reap the weak attack.
/// </summary>
public class ReapTheWeakAttack : VanishAttack
{
    [Header("Animation Parameters")]
    [SerializeField]
    private BeatSecondVariable _cooldown = new BeatSecondVariable(2f);
    [SerializeField]
    private BeatSecondVariable _introDuration = new BeatSecondVariable(2f);
    [SerializeField]
    private BeatSecondVariable _exitDuration = new BeatSecondVariable(2f);
    [SerializeField]
    private BeatSecondVariable _delayBeforeKnockback = new BeatSecondVariable(1f);

    // Animation triggers
    private const string REAP_INTRO = "ReapIntro";
    private const string REAP_EXIT = "ReapExit";

    // The list of enemies created by this attack. They will be reset at the end of it
    private List<Enemy> _createdEnemies = new List<Enemy>();

    [Header("ReapTheWeak Parameters")]
    [SerializeField]
    private EnemySpawnPeriod _spawnPeriod;
    [SerializeField]
    private PoolableObjectReference _pullAOE;
    [SerializeField]
    private InitialStats _pullStats;
    [SerializeField]
    private PoolableObjectReference _enemyAbsorbAOE;
    [SerializeField]
    private InitialStats _absorbStats;
    [SerializeField]
    private PoolableObjectReference _knockbackAOE;
    [SerializeField]
    private InitialStats _knockbackStats;

    [Header("SFX parameters")]
    [SerializeField]
    private EventReference _onStartSFX;
    [SerializeField]
    private EventReference _onReapingLoopSFX;
    [SerializeField]
    private EventReference _onEndSFX;

    // SFX reference
    private FMOD.Studio.EventInstance _reapingLoopSFXReference;

    private Coroutine _coreRoutine;
    private Coroutine _introRoutine;

    private ManuallyInitialized _spawnedPull;
    private ManuallyInitialized _spawnedAbsorb;

    /// <summary>
    /// Gets the position where this boss should vanish to
    /// Should always be the boss fight position
    /// </summary>
    /// <returns>The position where the boss should go</returns>
    public override Vector2 GetVanishPosition()
    {
        // The boss always vanishes to the fixed fight position. The pull, absorb and knockback
        // AOEs are also placed there.
        return BossSpawner.Instance.BossFightPosition;
    }

    public override void ForceCancel()
    {
        // Base cancel stops any vanish or appear routine and reactivates the boss before the AOEs
        // and routines here are torn down.
        base.ForceCancel();

        // Destroy the AOEs if present
        if (_spawnedAbsorb != null)
        {
            // Nulling the field keeps the end of DoSpawning from soft-destroying the same object
            // again.
            _spawnedAbsorb.SoftDestroy();
            _spawnedAbsorb = null;
        }

        if (_spawnedPull != null)
        {
            _spawnedPull.SoftDestroy();
            _spawnedPull = null;
        }

        // Cancel the core coroutine if present
        if (_coreRoutine != null)
        {
            // Stopping the core routine skips its own SFX stop, so the loop instance has to be
            // stopped and released here instead.
            CoroutinesForNonBehaviours.StopThisCoroutine(_coreRoutine);
            _coreRoutine = null;

            // Stop and release the reaping loop SFX if it is still running
            if (_reapingLoopSFXReference.isValid())
            {
                _reapingLoopSFXReference.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                _reapingLoopSFXReference.release();
                _reapingLoopSFXReference.clearHandle();
            }
        }

        // Cancel the intro coroutine if present
        if (_introRoutine != null)
        {
            CoroutinesForNonBehaviours.StopThisCoroutine(_introRoutine);
            _introRoutine = null;
        }

        // Unbind the on enemy killed method from the enemy spawner
        if (EnemySpawner.Instance != null)
        {
            // Removing a handler that was never added does nothing on a C# event, so this also
            // works when spawning never started.
            EnemySpawner.Instance.OnEnemyKilled -= OnEnemyDied;
        }

        // Set all enemies to return to the player, if available
        if (MainCamera.Instance != null && Hero.Instance != null)
        {
            // The target here is the hero, not the boss as at spawn, so re-initializing movement
            // sends each enemy back after the player.
            EnemyContext context = new EnemyContext(gameObject, Vector2.zero, MainCamera.Instance.CameraRotationQuaternion, transform, Hero.Instance.transform);

            foreach (Enemy enemy in _createdEnemies)
            {
                // Entries can be destroyed objects, and Unity's overloaded null check skips them.
                if(enemy != null)
                {
                    context.Position = enemy.transform.position;
                    enemy.Movement.Initialize(context);
                }
            }
        }

        // Clear all enemies
        _createdEnemies.Clear();
    }

    /// <summary>
    /// Should return true if the attack can be performed at this very moment.
    /// </summary>
    /// <returns>True if the attack is available.</returns>
    public override bool IsAvailable()
    {
        // Both the spawning loop and the delayed AOE spawn must have finished, on top of the base
        // vanish check.
        return base.IsAvailable() && _coreRoutine == null && _introRoutine == null;
    }

    /// <summary>
    /// Perform the reappearance part of the attack
    /// </summary>
    protected override void OnReappear()
    {
        // Place the boss with an animation
        _animation.PlayAnimation(REAP_INTRO, false);
        if (!_onStartSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(_onStartSFX, transform.position);
        }

        // Spawning starts at once on reappearance. The intro routine runs alongside it and only
        // adds the pull and absorb AOEs once the intro duration has passed.
        if (_coreRoutine == null)
        {
            _coreRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(DoSpawning());
        }

        if (_introRoutine == null)
        {
            _introRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(WaitForIntro());
        }
    }

    /// <summary>
    /// Signal that the attack is over
    /// </summary>
    private void AttackComplete()
    {
        OnBossAttackComplete?.Invoke();
    }

    /// <summary>
    /// Coroutine for waiting for the intro part of this attack
    /// This is used to spawn the pull and absorb AOEs that will start their own countdown
    /// </summary>
    /// <returns></returns>
    private IEnumerator WaitForIntro()
    {
        yield return new WaitForBeatSeconds(_introDuration);

        // Request both AOEs; the spawned objects are stored through the callbacks
        PooledObjects.Instance.AcquireObject(_pullAOE,
            new DamageContext(_boss.gameObject, GetVanishPosition(), Quaternion.identity, transform, _pullStats, new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>())), OnPullSpawned);

        PooledObjects.Instance.AcquireObject(_enemyAbsorbAOE,
            new DamageContext(_boss.gameObject, GetVanishPosition(), Quaternion.identity, transform, _absorbStats, new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>())), OnAbsorbSpawned);

        // Cleared once both AOEs are requested, so IsAvailable no longer blocks on the intro.
        _introRoutine = null;
    }

    /// <summary>
    /// Assign the spawned absorb
    /// </summary>
    /// <param name="spawnedAbsorb">Spawned absorb</param>
    private void OnAbsorbSpawned(ManuallyInitialized spawnedAbsorb)
    {
        // Stored so ForceCancel or the end of DoSpawning can soft-destroy it. The pool callback
        // may run after the request returns.
        _spawnedAbsorb = spawnedAbsorb;
    }

    /// <summary>
    /// Assign the spawned pull
    /// </summary>
    /// <param name="spawnedPull">Spawned pull</param>
    private void OnPullSpawned(ManuallyInitialized spawnedPull)
    {
        _spawnedPull = spawnedPull;
    }

    /// <summary>
    /// Perform the offense part of the attack
    /// </summary>
    /// <returns>The routine</returns>
    private IEnumerator DoSpawning()
    {
        // Start the reaping loop SFX
        if (!_onReapingLoopSFX.IsNull)
        {
            _reapingLoopSFXReference = RuntimeManager.CreateInstance(_onReapingLoopSFX);
            _reapingLoopSFXReference.set3DAttributes(RuntimeUtils.To3DAttributes(_boss.transform.position));
            _reapingLoopSFXReference.start();
        }

        // Remaining time is in plain seconds and drops by one spawn interval per pass. For
        // example, duration 5 and interval 2 spawn at 0, 2 and 4 with waits of 2, 2 and 1, and
        // remaining goes 5, 3, 1, -1.
        float remainingTime = _spawnPeriod.WaveDuration;

        // Bind our method to the enemy killed event
        EnemySpawner.Instance.OnEnemyKilled += OnEnemyDied;

        // Initiate the spawning loop
        do
        {
            Spawn();
            // The last wait is clamped to what is left, so the loop ends on the wave duration.
            // Because this is a do-while, one Spawn still happens when the duration is zero or
            // negative.
            yield return new WaitForSeconds(remainingTime > _spawnPeriod.SpawnInterval ? _spawnPeriod.SpawnInterval : remainingTime);
            remainingTime -= _spawnPeriod.SpawnInterval;
        }
        while (remainingTime > 0);

        // For pace-keeping sake; wait until the next beat is about to come
        yield return new WaitForSeconds(PaceController.Instance.TimeToNextBeatAbsolute);

        // Stop the reaping loop SFX
        if (!_onReapingLoopSFX.IsNull)
        {
            // Clearing the handle makes the later isValid checks in ForceCancel and OnDestroy skip
            // it.
            _reapingLoopSFXReference.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _reapingLoopSFXReference.release();
            _reapingLoopSFXReference.clearHandle();
        }

        // Play the end animation
        _animation.PlayAnimation(REAP_EXIT, false);
        if (!_onEndSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(_onEndSFX, transform.position);
        }

        // Store the time we used so far in order to subtract it from the remaining exit time
        float elapsedExitTime = PaceController.Instance.TimeToNextBeatAbsolute;
        // This same amount is subtracted from the exit duration further down, so the exit lasts
        // _exitDuration seconds in total from the exit animation. For example, a 2 s exit with 0.4
        // s to the next beat leaves 1.6 s.
        yield return new WaitForSeconds(elapsedExitTime);

        // Unassign the on enemy killed event
        EnemySpawner.Instance.OnEnemyKilled -= OnEnemyDied;

        // Send all remaining enemies back to their regular spawn
        EnemyContext enemyContext = new EnemyContext(gameObject, Vector2.zero, MainCamera.Instance.CameraRotationQuaternion, transform, Hero.Instance.transform);

        // The killed handler is unbound just above, so no death edits this list while it is
        // iterated.
        foreach (Enemy enemy in _createdEnemies)
        {
            if (enemy != null)
            {
                enemyContext.Position = enemy.transform.position;
                enemy.Movement.Initialize(enemyContext);
            }
        }

        _createdEnemies.Clear();

        // Spawn the knockback AOE
        PooledObjects.Instance.AcquireObject(_knockbackAOE,
            new DamageContext(_boss.gameObject, GetVanishPosition(), Quaternion.identity, transform, _knockbackStats, new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>())), OnKnockbackSpawned);

        // Cancel manually the pull/absorb AOEs if they somehow already exist
        if (_spawnedPull != null)
        {
            // Pull and absorb end here with the reaping. Nulling them prevents a second
            // SoftDestroy from ForceCancel.
            _spawnedPull.SoftDestroy();
            _spawnedPull = null;
        }

        if (_spawnedAbsorb != null)
        {
            _spawnedAbsorb.SoftDestroy();
            _spawnedAbsorb = null;
        }

        // Wait for the entire exit of the ReapTheWeak (considering we just lost elapsedTime animating)
        yield return new WaitForSeconds((float)(_exitDuration.GetSeconds() - elapsedExitTime));

        // Completion is signalled before the cooldown, so the boss can move on while IsAvailable
        // stays false until the cooldown ends.
        AttackComplete();
        yield return Cooldown();

        _coreRoutine = null;
    }

    /// <summary>
    /// Called when an enemy dies. We use this to know which enemies this boss spawned
    /// </summary>
    /// <param name="enemy">Enemy that died</param>
    private void OnEnemyDied(Enemy enemy)
    {
        // If this boss spawned this enemy, remove it from the created enemies
        if(_createdEnemies.Contains(enemy))
        {
            // Only enemies created by this attack are tracked, and deaths of other enemies are
            // ignored.
            _createdEnemies.Remove(enemy);
        }
    }

    /// <summary>
    /// Called when the knockback AOE spawned
    /// </summary>
    /// <param name="manuallyInitialized">Spawned object</param>
    private void OnKnockbackSpawned(ManuallyInitialized manuallyInitialized)
    {
        // We spawned a pooled AOE, we just need to wait a bit more before [forcefully] exploding it
        if (manuallyInitialized.TryGetComponent<AOE>(out AOE aoe))
        {
            // This runs on this component rather than through CoroutinesForNonBehaviours. Unity
            // stops it if this object is disabled or destroyed, and ForceCancel does not stop it.
            StartCoroutine(DelayKnockback(manuallyInitialized, aoe));
        }
        else
        {
            // Without an AOE component there is nothing to explode, so the object goes straight
            // back.
            manuallyInitialized.SoftDestroy();
        }
    }

    /// <summary>
    /// Wait a bit more before exploding the AOE for effect
    /// </summary>
    /// <param name="manuallyInitialized">AOE object</param>
    /// <param name="aoe">AOE itself</param>
    /// <returns></returns>
    private IEnumerator DelayKnockback(ManuallyInitialized manuallyInitialized, AOE aoe)
    {
        yield return new WaitForBeatSeconds(_delayBeforeKnockback);
        // The AOE explodes first, then returns to the pool.
        aoe.Explose();
        manuallyInitialized.SoftDestroy();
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

    #region Spawning
    private void Spawn()
    {
        // Each loop pass calls Spawn once. Per-second mode adds one enemy per spawn interval, and
        // burst mode adds AmountOfSpawns at once.
        switch (_spawnPeriod.WaveSpawnData.SpawnRateType)
        {
            case ESpawnRateType.SpawnsPerSecond:
                // Spawn a single enemy
                SpawnEnemy(_spawnPeriod.WaveSpawnData);
                break;
            case ESpawnRateType.SpawnsPerBurst:
                // Spawn all enemies
                _spawnPeriod.WaveSpawnData.SpawnPoint = GetPositionAtDistance(_spawnPeriod.WaveSpawnData.SpawnDistance);

                for (int i = 0; i < _spawnPeriod.WaveSpawnData.AmountOfSpawns; ++i)
                {
                    SpawnEnemy(_spawnPeriod.WaveSpawnData);
                }
                break;
        }
    }

    /// <summary>
    /// The target is this transform, so new enemies head to the boss. They are only sent at the
    /// hero when the reaping ends or is cancelled.
    /// </summary>
    private void SpawnEnemy(SpawnData data)
    {
        // Enemies will start from our position and go towards the player
        EnemyContext context = new EnemyContext(gameObject, GetSpawnPosition(data), MainCamera.Instance.CameraRotationQuaternion, transform, transform);

        // Choose from the available enemies to spawn
        EnemySpawn spawn = EnemySpawner.GetRandomEnemySpawn(data);

        // Acquire the object from our pool
        PooledObjects.Instance.AcquireObject(spawn.PooledEnemy, context, OnEnemySpawned);
    }

    private Vector2 GetSpawnPosition(SpawnData data)
    {
        switch (data.SpawnType)
        {
            case ESpawnType.Invalid:
                // Invalid and unknown spawn types fall back to the world origin.
                return new Vector2(0, 0);
            case ESpawnType.DistanceFromTarget:
                return GetPositionAtDistance(data.SpawnDistance);
            case ESpawnType.DistanceFromPlayer:
                return GetPositionAtDistanceFromPlayer(data.SpawnDistance);
            case ESpawnType.AreaAtDistance:
                return data.SpawnPoint + (Random.insideUnitCircle * data.SpawnAreaRadius);
            case ESpawnType.LineAtDistance:
                return data.SpawnPoint + data.WallVector;
            default:
                return new Vector2(0, 0);
        }
    }

    /// <summary>
    /// Returns a random point on a circle of radius spawnDistance around this object. For example,
    /// distance 5 at angle π/2 gives position + (0, 5).
    /// </summary>
    private Vector2 GetPositionAtDistance(float spawnDistance)
    {
        // Assume our spawner at 0,0
        float ranAngle = Random.Range(0, 2 * Mathf.PI);

        // Return a random angle multiplied for the spawn distance
        return new Vector2(
            Mathf.Cos(ranAngle) * spawnDistance,
            Mathf.Sin(ranAngle) * spawnDistance) + (Vector2)transform.position;
    }

    private Vector2 GetPositionAtDistanceFromPlayer(float spawnDistance)
    {
        // Without a hero, this falls back to the world origin.
        if (Hero.Instance == null)
        {
            return new Vector2(0, 0);
        }

        float ranAngle = Random.Range(0, 2 * Mathf.PI);

        // Return a random angle multiplied for the spawn distance
        return new Vector2(
            Mathf.Cos(ranAngle) * spawnDistance,
            Mathf.Sin(ranAngle) * spawnDistance) + (Vector2)Hero.Instance.transform.position;
    }

    /// <summary>
    /// Enemies are tracked before the spawner sets them up. Contains keeps a reused pooled enemy
    /// from being listed twice.
    /// </summary>
    private void OnEnemySpawned(ManuallyInitialized manualInitialized)
    {
        // Cache the spawned enemies (we don't need any sorting)
        if (manualInitialized.TryGetComponent<Enemy>(out Enemy enemy))
        {
            if (!_createdEnemies.Contains(enemy))
            {
                _createdEnemies.Add(enemy);
            }
        }

        // Send the actual call to set-up this enemy to the spawner
        EnemySpawner.Instance.OnEnemySpawned(manualInitialized);
    }
    #endregion

    private void OnDestroy()
    {
        // Destroying while leaving causes SFX to play from nowhere
        if (GameState.IsInShutdown)
        {
            return;
        }

        // Stop the reaping loop SFX (only if not in shutdown context)
        if (!_onReapingLoopSFX.IsNull && _reapingLoopSFXReference.isValid())
        {
            // Only a playing loop is stopped here. ForceCancel below also stops it if the core
            // routine is still set.
            _reapingLoopSFXReference.getPlaybackState(out FMOD.Studio.PLAYBACK_STATE state);

            if (state == FMOD.Studio.PLAYBACK_STATE.PLAYING)
            {
                _reapingLoopSFXReference.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                _reapingLoopSFXReference.release();
                _reapingLoopSFXReference.clearHandle();
            }
        }

        // This runs after the shutdown check, so cancel cleanup and enemy retargeting are skipped
        // while the game shuts down.
        ForceCancel();
    }
}
