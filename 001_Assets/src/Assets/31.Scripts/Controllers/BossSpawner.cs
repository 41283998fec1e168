/*
 * Runs a timed series of boss fights. Once the game starts, Update counts time outside fights;
 * when the current entry's StartTime is reached, it starts ActivateBoss and moves on to the next
 * entry. ActivateBoss pauses the game, picks a boss from the entry, clears enemies and pooled
 * objects, and runs SpawnFromData, which places the boss ahead of the player, pans the camera out
 * and back and builds the arena before the fight timer starts. The boss's death calls BossDied,
 * whose DeactivateBossFight removes the arena and then either grants the completion buff and drops
 * or, after the last entry, raises the final event. _spawnRoutine, IsInFight and CurrentSpawnIndex
 * are shared by these steps, and they keep Update from scheduling a fight while another is being
 * set up, fought or ended.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Peldedex.UI;
using DG.Tweening;
using QFSW.QC;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;

public class BossSpawner : SerializedMonoBehaviour
{
    public static BossSpawner Instance { get; private set; }

    /// <summary>
    /// Total scaled time spent in fights; ResetSpawnTiming subtracts it from run time so that
    /// fights do not count toward spawn timing.
    /// </summary>
    public float TimeSpentBossFighting { get; private set; }
    /// <summary>
    /// -1 means no fight is running. ActivateBoss sets it to 0 when the fight starts, BossDied
    /// returns it to -1, and Update adds Time.deltaTime while it is non-negative.
    /// </summary>
    public float ElapsedBossTime { get; private set; } = -1;
    public Transform CurrentBoss { get; private set; }

    public bool IsInFight => ElapsedBossTime >= 0;
    public int CurrentSpawnIndex { get; private set; } = 0;
    /// <summary>
    /// Each handler receives the spawn index. For one fight they fire in this order: Activated,
    /// Start, Stop, then either Deactivated or, after the last entry, FinalBossFightDeactivated.
    /// </summary>
    public delegate void OnBossSpawnEvent(int bossIndex);
    [HideInInspector]public OnBossSpawnEvent OnBossFightActivated;
    [HideInInspector]public OnBossSpawnEvent OnBossFightDeactivated;
    [HideInInspector]public OnBossSpawnEvent OnBossFightStart;
    [HideInInspector]public OnBossSpawnEvent OnBossFightStop;
    [HideInInspector]public OnBossSpawnEvent OnFinalBossFightDeactivated;

    [SerializeField] private float _wallDisappearTime = 1f;
    [SerializeField] private BeatSecondVariable _postBossFightDelay = new(2f, true);
    [SerializeField] private BeatSecondVariable _invincibilityDuration = new(2f, true);
    /// <summary>
    /// Ordered entries; each entry's StartTime counts from the previous spawn, not from the start
    /// of the run.
    /// </summary>
    [SerializeField] private List<BossSpawn> _bossSpawn = new();
    private const float FADE_DURATION = .5f;
    public float TimeSinceLastSpawn { get; private set; } = 0;
    /// <summary>
    /// Seconds left until the current entry spawns, or -1 when that entry lists no bosses.
    /// </summary>
    public float TimeUntilNextSpawn
    {
        get
        {
            if (_currentSpawn.BossToSpawn != null)
            {
                return _currentSpawn.StartTime - TimeSinceLastSpawn;
            }
            return -1;
        }
    }
    public bool IsSpawning { get; set; }

    [Space]
    [SerializeField] private InteractionBuff _fightCompleteBuff;
    [SerializeField] private BeatSecondVariable _cameraPanDuration = new(1f);
    [SerializeField] private Ease _cameraPanEase = Ease.Linear;
    [SerializeField] private BeatSecondVariable _cameraPanReturnDuration = new(1f);
    [SerializeField] private Ease _cameraPanReturnEase = Ease.Linear;
    [SerializeField] private AssetReferenceGameObject _bossDefeatedDisplay;
    [SerializeField] private List<DropDataInt> _dropsToSpawnOnDefeat = new();

    public Vector2 BossFightPosition { get; private set; } = new(12345f, 56789f);
    private ManuallyInitialized _buffDescription;

    private bool _initialized;
    private BossSpawn _currentSpawn;
    
    private void Awake()
    {
        // Setup instance.
        if (Instance != null)
        {
            // A later spawner leaves the existing Instance in place and keeps running without
            // being registered.
            return;
        }

        Instance = this;
    }

    private void Start()
    {
        // With no entries the spawner never subscribes to game start, so _initialized stays false
        // and Update never schedules a fight.
        if (_bossSpawn == null || _bossSpawn.Count == 0)
        {
            return;
        }

        if (GameDataTouchpoint.Instance)
        {
            GameDataTouchpoint.Instance.OnStartGame += OnGameStart;
        }
    }

    private Transform _playerTransform;

    private void Update()
    {
        // Fight time is added before the guard below, so it keeps accumulating while scheduling is
        // blocked.
        if (ElapsedBossTime >= 0)
        {
            ElapsedBossTime += Time.deltaTime;
            TimeSpentBossFighting += Time.deltaTime;
        }

        // Scheduling stops while uninitialized, after the last entry, during a fight, or while a
        // spawn or defeat sequence holds _spawnRoutine.
        if (!_initialized || CurrentSpawnIndex >= _bossSpawn.Count || IsInFight || _spawnRoutine != null)
        {
            return;
        }

        TimeSinceLastSpawn += Time.deltaTime;

        if (TimeSinceLastSpawn >= _currentSpawn.StartTime)
        {
            if (_spawnRoutine == null)
            {
                _spawnRoutine = StartCoroutine(ActivateBoss(CurrentSpawnIndex, _currentSpawn));
                // The overshoot carries over. With StartTime 60 and 60.02 s elapsed, the next
                // entry starts counting from 0.02.
                TimeSinceLastSpawn -= _currentSpawn.StartTime;

                // The index moves on before the fight, so DeactivateBossFight sees it one past the
                // fought entry; once all entries are used, _currentSpawn stays on the last one.
                CurrentSpawnIndex++;

                if (CurrentSpawnIndex < _bossSpawn.Count)
                {
                    _currentSpawn = _bossSpawn[CurrentSpawnIndex];
                }
            }
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }

        if (GameDataTouchpoint.Instance)
        {
            GameDataTouchpoint.Instance.OnStartGame -= OnGameStart;
        }
    }

    private void OnGameStart()
    {
        if (Hero.Instance != null)
        {
            _playerTransform = Hero.Instance.transform;
        }

        CurrentSpawnIndex = 0;
        // Indexing the first entry cannot fail here, because Start only subscribes this handler
        // when the list has entries.
        _currentSpawn = _bossSpawn[0];

        _initialized = true;
    }

    #region Boss Fight Control

    public void ResetSpawnTiming()
    {
        // Rebuilds the schedule from non-fight run time. Example: 150 s since start minus 30 s
        // fighting gives 120; with StartTimes 60 and 90 the loop subtracts 60 and stops at index 1
        // with 60 s counted toward its 90.
        TimeSinceLastSpawn = PaceController.Instance.TimeSinceStart - TimeSpentBossFighting;

        CurrentSpawnIndex = 0;
        if (CurrentSpawnIndex < _bossSpawn.Count)
        {
            _currentSpawn = _bossSpawn[CurrentSpawnIndex];
        }

        // Uses > so that an exact match is left for Update to trigger.
        while (TimeSinceLastSpawn > _currentSpawn.StartTime)
        {
            TimeSinceLastSpawn -= _currentSpawn.StartTime;

            CurrentSpawnIndex++;
            if (CurrentSpawnIndex >= _bossSpawn.Count)
            {
                break;
            }

            _currentSpawn = _bossSpawn[CurrentSpawnIndex];
        }
    }
    
    /// <summary>
    /// Boss index picked last time. It is shared by all entries and used to avoid picking the same
    /// index twice in a row.
    /// </summary>
    private int _lastIndex = -1;

    /// <summary>
    /// Activates the boss.
    /// </summary>
    private IEnumerator ActivateBoss(int index, BossSpawn bossSpawnData)
    {
        yield return new WaitUntil(() => !Hero.Instance.HeroXPController.IsLevelingUp);

        // Stop if data is null or doesn't exists.
        if (bossSpawnData.BossToSpawn == null || bossSpawnData.BossToSpawn.Count == 0)
        {
            // The index was already advanced in Update, so an entry with no bosses is skipped;
            // clearing _spawnRoutine lets the next entry be scheduled.
            yield return null;
            _spawnRoutine = null;
            yield break;
        }

        OnBossFightActivated?.Invoke(index);
        PaceController.Instance.PauseGame(false);

        IsSpawning = true;

        // Randomise boss.    
        int randomIndex;
        if (bossSpawnData.BossToSpawn.Count == 1)
        {
            randomIndex = 0;
        }
        else
        {
            // The loop ends as soon as an index other than _lastIndex comes up, which is possible
            // because there are at least two choices.
            do
            {
                randomIndex = UnityEngine.Random.Range(0, bossSpawnData.BossToSpawn.Count);
            }
            while (randomIndex == _lastIndex);
            _lastIndex = randomIndex;
        }

        // Continue with boss spawning sequence if data is not null.
        BossData bossData = bossSpawnData.BossToSpawn[randomIndex];

        if (bossData.MusicState != MusicState.None && FMODMusicPlayer.Instance != null)
        {
            FMODMusicPlayer.Instance.SwitchMusic(bossData.MusicState);
        }

        // Wait for end of beat and until prepared for boss spawn.
        yield return new WaitForSecondsRealtime(PaceController.Instance.TimeToNextBeatAbsolute);

        // Destroy all enemies
        EnemySpawner.Instance.DestoyAllEnemies();

        // Each yield of null leaves a frame between clearing enemies, repooling and spawning the
        // boss; the realtime waits are unaffected by Time.timeScale.
        yield return null;

        // Repool objects specified in this spawner
        foreach (PoolableObjectReference objectToRepool in bossSpawnData.ObjectsToRepool)
        {
            PooledObjects.Instance.RepoolObjects(objectToRepool);
        }

        yield return null;

        yield return SpawnFromData(index, bossData, bossSpawnData.Arena);
        
        // Start timer.
        ElapsedBossTime = 0;

        // ElapsedBossTime is already 0, so IsInFight is true before the game resumes and Update
        // cannot schedule another fight.
        PaceController.Instance.ResumeGame();
        OnBossFightStart?.Invoke(index);

        if (CurrentBoss.TryGetComponent(out Boss bossInstance))
        {
            bossInstance.ActivateBoss();
        }

        IsSpawning = false;
        // This ends the spawn sequence; IsInFight still blocks scheduling until the boss dies.
        _spawnRoutine = null;
    }

    /// <summary>
    /// Deactivates the boss fight.
    /// </summary>
    private void BossDied(int index)
    {
        // The defeat sequence is stored in _spawnRoutine, so Update stays blocked after IsInFight
        // turns false below.
        _spawnRoutine = StartCoroutine(DeactivateBossFight(index));

        OnBossFightStop?.Invoke(index);

        if (ElapsedBossTime >= 0)
        {
            ElapsedBossTime = -1;
        }
    }

    /// <summary>
    /// Yahoo...
    /// I mean boss move on.
    /// </summary>
    private IEnumerator DeactivateBossFight(int index)
    {
        // The hero stays immune through the defeat sequence; only the non-final branch lifts
        // immunity, after _invincibilityDuration.
        Hero.Instance.HeroHealth.IsImmune = true;

        BossArena arena;
        if (_createdArena.TryGetComponent(out arena))
        {
            arena.DisapearTween();
        }

        yield return new WaitForSecondsRealtime(_wallDisappearTime);

        arena.DisableWalls();

        UIWindow.Open(_bossDefeatedDisplay);

        yield return new WaitForBeatSecondsRealtime(_postBossFightDelay);

        // Wait until beat.
        yield return new WaitForSecondsRealtime(PaceController.Instance.TimeToNextBeatAbsolute);

        if (_bossSpawn[index].PostDefeatMusic != MusicState.None && FMODMusicPlayer.Instance != null)
        {
            FMODMusicPlayer.Instance.SwitchMusic(_bossSpawn[index].PostDefeatMusic);
        }

        // CurrentSpawnIndex was advanced when this fight started, so a value below the count means
        // more entries remain; otherwise this was the last fight.
        if (CurrentSpawnIndex < _bossSpawn.Count)
        {
            UIWindow.Back();

            Addressables.ReleaseInstance(_createdArena);

            // Give buff.
            PlayerCharacterStats playerStat = Hero.Instance.PlayerStats;
            foreach (KeyValuePair<ECharacterStatType, BaseStatUpgrade> buff in _fightCompleteBuff.BuffChanges)
            {
                playerStat.UpdateStaticStatBuff(buff.Key, buff.Value);
            }

            // Give visual notification that player has gotten a buff:
            TextDisplayer.Instance.SpawnText(MainCamera.Instance.Camera.WorldToScreenPoint(Hero.Instance.transform.position), Quaternion.identity, _fightCompleteBuff.GetDescriptionString(true), Color.white, true, OnBuffDescriptionCreated);

            // If temporary buff, wait until duration finishes.
            if ((float)_fightCompleteBuff.Duration > 0)
            {
                CoroutinesForNonBehaviours.StartThisCoroutine(RemoveBuff());
            }

            // Drops use the dead boss's last position, so they must run before CurrentBoss is
            // cleared below.
            if (DropSpawner.Instance != null && CurrentBoss != null)
            {
                foreach (DropDataInt drop in _dropsToSpawnOnDefeat)
                {
                    DropSpawner.Instance.SpawnDropWithChance(CurrentBoss.position, drop);
                }
            }

            OnBossFightDeactivated?.Invoke(index);
            // Clearing _spawnRoutine lets Update count toward the next entry while the
            // invincibility window is still running.
            _spawnRoutine = null;
            CurrentBoss = null;

            yield return new WaitForBeatSeconds(_invincibilityDuration);

            Hero.Instance.HeroHealth.IsImmune = false;
        }
        else
        {
            UIWindow.Back();

            Addressables.ReleaseInstance(_createdArena);

            // Leaves time for respawn ui.
            yield return new WaitUntil(() => PaceController.Instance == null || !PaceController.Instance.IsPaused);

            OnFinalBossFightDeactivated?.Invoke(index);
        }
    }

    private void OnBuffDescriptionCreated(ManuallyInitialized buffDescription)
    {
        _buffDescription = buffDescription;
        // Permanent buffs (Duration <= 0) have their text removed as soon as it exists; timed
        // buffs keep it until RemoveBuff.
        if ((float)_fightCompleteBuff.Duration <= 0 && _buffDescription != null)
        {
            _buffDescription.SoftDestroy();
        }
    }

    protected IEnumerator RemoveBuff()
    {
        yield return new WaitForBeatSeconds(_fightCompleteBuff.Duration);

        PlayerCharacterStats playerStat = Hero.Instance.PlayerStats;
        // Applying the inverted changes undoes the buff granted in DeactivateBossFight.
        foreach (KeyValuePair<ECharacterStatType, BaseStatUpgrade> buff in _fightCompleteBuff.InvertedBuffChanges)
        {
            playerStat.UpdateStaticStatBuff(buff.Key, buff.Value);
        }

        if (_buffDescription != null)
        {
            _buffDescription.SoftDestroy();
        }
    }

    private IEnumerator SpawnFromData(int index, BossData bossSpawnData, AssetReferenceGameObject arena)
    {
        bool bossCreated = false;

        // Get boss fight direction.
        Vector2 bossFightDirection = bossSpawnData.SpawnDistance * MainCamera.Instance.MovementModifier * Hero.Instance.HeroMovement.LastViableMoveInput.normalized;
        // Example: with SpawnDistance 10 and last input (3, 4), the normalized input (0.6, 0.8)
        // gives (6, 8) before MovementModifier is applied. With no movement input, the boss is
        // placed straight up.
        if (bossFightDirection == Vector2.zero)
        {
            bossFightDirection = bossSpawnData.SpawnDistance * Vector2.up;
        }

        // Set fight position to player position & boss fight direction.
        BossFightPosition = (Vector2)_playerTransform.position + bossFightDirection;

        // Spawn boss.
        PooledObjects.Instance.AcquireObject(bossSpawnData.Boss, new EnemyBossContext(gameObject, BossFightPosition, MainCamera.Instance.CameraRotationQuaternion, null, _playerTransform, bossSpawnData.Difficulty), delegate (ManuallyInitialized createdBoss)
        {
            CurrentBoss = createdBoss.transform;
            // Death event.
            Health.OnDeathEvent onBossDeath = null;
            onBossDeath = (GameObject lastOrigin) =>
            {
                BossDied(index);
                createdBoss.GetComponent<Enemy>().Health.OnDeath -= onBossDeath;
            };
            createdBoss.GetComponent<Enemy>().Health.OnDeath += onBossDeath;
            
            bossCreated = true;
        });

        // Camera follow stays off for the whole intro and is turned back on at the end.
        MainCamera.Instance.ShouldFollow = false;

        // Waits for the AcquireObject callback, which sets CurrentBoss and bossCreated.
        yield return new WaitUntil(() => bossCreated);

        // Saved so the camera can pan back to this local position after the arena is built.
        Vector3 mainCameraPosLocal = MainCamera.Instance.transform.localPosition;
        MainCamera.Instance.PanCameraToPosition(mainCameraPosLocal + (Vector3)bossFightDirection, (float)_cameraPanDuration.GetSeconds(), _cameraPanEase, true);

        yield return new WaitForBeatSecondsRealtime(_cameraPanDuration);

        yield return null;

        // Call boss spawn sequence if implemented.
        Boss boss;
        if (CurrentBoss.TryGetComponent(out boss))
        {
            boss.PlaySpawningSequence();

            yield return new WaitForBeatSecondsRealtime(boss.IntroDuration);
        }
        
        // Boss Arena creation.
        AsyncOperationHandle<GameObject> instantiator = arena.InstantiateAsync();

        yield return instantiator;
        
        _createdArena = instantiator.Result;
        // The arena is centred on the same point as the boss.
        _createdArena.transform.position = BossFightPosition;

        yield return null;

        MainCamera.Instance.PanCameraToPosition(mainCameraPosLocal, (float)_cameraPanReturnDuration.GetSeconds(), _cameraPanReturnEase, true);

        yield return new WaitForBeatSecondsRealtime(_cameraPanReturnDuration);

        yield return null;

        MainCamera.Instance.ShouldFollow = true;
    }

    #endregion

    /// <summary>
    /// Arena instance from SpawnFromData; DeactivateBossFight releases it through Addressables.
    /// </summary>
    private GameObject _createdArena;
    /// <summary>
    /// Non-null while ActivateBoss or DeactivateBossFight runs; Update starts no spawn while it is
    /// set.
    /// </summary>
    private Coroutine _spawnRoutine;
}
