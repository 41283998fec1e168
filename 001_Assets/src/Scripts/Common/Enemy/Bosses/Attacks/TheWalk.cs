/*
 * Boss attack that spawns damage waves at the boss fight position, one beat-timed interval apart.
 * AttackSequence draws waves at random from _attackWaves without repeats until every entry has
 * been used, then refills the pool; difficulty 1 runs three waves and any other value runs one.
 * Each spawned wave is tracked so cancellation can soft-destroy it, and a wave with a
 * TheWalkProjectileWeapon fires on arrival. On normal completion the list is only cleared, a
 * cooldown starts on CoroutinesForNonBehaviours, and IsAvailable reports only whether that
 * cooldown is running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TheWalk : EnemyCooldownAttack
{
    [Header("Waves")]
    [SerializeField]
    private List<PoolableObjectReference> _attackWaves = new List<PoolableObjectReference>();
    [SerializeField]
    private BeatSecondVariable _timeBetweenWaves = new BeatSecondVariable(1f);

    [Header("Stats")]
    [SerializeField]
    private InitialStats _baseVersionStats;
    [SerializeField]
    private InitialStats _empoweredVersionStats;

    private int _difficulty;
    private Coroutine _attackRoutine;
    private List<ManuallyInitialized> _createdDamages = new List<ManuallyInitialized>();

    private const int DEFAULT_WAVE_COUNT = 1;
    private const int EMPOWERED_WAVE_COUNT = 3;

    public override void StartAttack(Transform target, int difficulty = 0)
    {
        _difficulty = difficulty;
        if (_attackRoutine == null)
        {
            _attackRoutine = StartCoroutine(AttackSequence());
        }
    }

    private IEnumerator AttackSequence()
    {
        // Wave count tests for difficulty 1, but the stat choice tests for difficulty 0;
        // difficulty 2, for example, gives one wave with empowered stats.
        int amountOfWaves = _difficulty == 1 ? EMPOWERED_WAVE_COUNT : DEFAULT_WAVE_COUNT;
        if (_attackWaves.Count > 0)
        {
            // Works on a copy so removing drawn waves leaves the serialized list intact. Example:
            // with two waves and three iterations, both are drawn once, then the pool refills and
            // either can be drawn.
            List<PoolableObjectReference> possibleWaves = new(_attackWaves);
            for (int i = 0; i < amountOfWaves; i++)
            {
                if (possibleWaves.Count <= 0)
                {
                    possibleWaves = new(_attackWaves);
                }
                int index = Random.Range(0, possibleWaves.Count);
                PooledObjects.Instance.AcquireObject(possibleWaves[index], new DamageContext(gameObject, BossSpawner.Instance.BossFightPosition, Quaternion.identity, null, (_difficulty == 0 ? _baseVersionStats : _empoweredVersionStats),
                    new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>())), AttackSpawned);
                possibleWaves.RemoveAt(index);
                // The wait follows every wave, including the last, so completion comes one
                // interval after the final spawn.
                yield return new WaitForBeatSeconds(_timeBetweenWaves);
            }
        }
        // Waves are left running; clearing only drops their handles.
        _createdDamages.Clear();
        OnComplete();
        _attackRoutine = null;
    }

    private void AttackSpawned(ManuallyInitialized manuallyInitialized)
    {
        _createdDamages.Add(manuallyInitialized);
        if (manuallyInitialized.TryGetComponent(out TheWalkProjectileWeapon weapon)){
            weapon.Fire();
        }
    }

    private void OnComplete()
    {
        _cooldownRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(Cooldown());
        OnAttackComplete?.Invoke();
    }

    protected void OnDestroy()
    {
        if (GameState.IsInShutdown)
        {
            return;
        }
        ForceCancel();
    }

    /// <summary>
    /// Stops the sequence and removes its waves, but starts no cooldown and always returns true.
    /// </summary>
    public override bool TryCancel()
    {
        if (_attackRoutine != null)
        {
            StopCoroutine(_attackRoutine);
            if (_createdDamages.Count > 0)
            {
                foreach (ManuallyInitialized manuallyInitialized in _createdDamages)
                {
                    manuallyInitialized.SoftDestroy();
                }
                _createdDamages.Clear();
            }
            _attackRoutine = null;
        }
        return true;
    }
    public override void ForceCancel()
    {
        if (CoroutinesForNonBehaviours.Instance != null && _cooldownRoutine != null)
        {
            CoroutinesForNonBehaviours.StopThisCoroutine(_cooldownRoutine);
        }
        _cooldownRoutine = null;
        if (_attackRoutine != null)
        {
            StopCoroutine(_attackRoutine);
            _attackRoutine = null;
        }
        if (_createdDamages.Count > 0)
        {
            foreach (ManuallyInitialized manuallyInitialized in _createdDamages)
            {
                manuallyInitialized.SoftDestroy();
            }
            _createdDamages.Clear();
        }
    }

    /// <summary>
    /// Only the cooldown is checked; a repeated StartAttack during a sequence is absorbed by the
    /// _attackRoutine check there.
    /// </summary>
    public override bool IsAvailable()
    {
        return _cooldownRoutine == null;
    }

    public override bool IsInstant()
    {
        return false;
    }
}
