/*
 * Infection status that, if its target dies while it is active, spawns one summon projectile at
 * the body, provided StatusCollection's current summon count is below this status's limit; it also
 * shows looping VFX while active.
 */
using UnityEngine;

public class InfectedStatus : StatusEffect
{
    protected PoolableObjectReference _summonToSpawn;
    protected PoolableObjectReference _infectedVFX;
    protected VFXObject _activeVFX;
    protected float _effectiveness;
    protected Health _target;
    protected int _maxAmountOfSummons = 1;

    public InfectedStatus (InfectedStatusEffectSco infectedData)
    {
        StatusType = EStatusType.Infected;

        _statusDuration = infectedData.Duration;
        StatusRemainingDuration = infectedData.Duration;

        _summonToSpawn = infectedData.SummonToSpawn;
        _maxAmountOfSummons = infectedData.SummonLimit;
        _infectedVFX = infectedData.VFX;
    }

    public override void ActivateEffect(Health target)
    {
        base.ActivateEffect(target);

        if (_infectedVFX != null)
        {
            PooledObjects.Instance.AcquireObject(_infectedVFX,
                new VFXContext(target.gameObject, Vector3.zero, target.transform.rotation, Vector3.one, target.transform), VfxSpawned);
        }

        // The target is kept for SpawnSummon's position, and DeactivateEffect removes the OnDeath
        // subscription. Health.Death raises OnDeath before its cleanse, so a summon still spawns
        // when statuses are cleansed on death.
        _target = target;
        target.OnDeath += SpawnSummon;
    }

    private void SpawnSummon(GameObject lastOrigin)
    {
        if (_target != null && StatusCollection.Instance != null &&
            _maxAmountOfSummons > StatusCollection.Instance.CurrentSummonCount && _summonToSpawn != null)
        {
            // Each spawn adds 1 to a statistic; the summon is owned by the Hero, carries empty
            // weapon stat modifications and is spawned at the death position.
            StatisticsHelper.AddInt("SpeggsSummoned", 1, true);
            PooledObjects.Instance.AcquireObject(_summonToSpawn,
                new ProjectileContext(Hero.Instance.gameObject,
                _target.transform.position, Quaternion.identity, null, null,
                new StatModifications<EWeaponStatType>(new System.Collections.Generic.Dictionary<EWeaponStatType, BaseStat>()),
                null, _target.transform.position), OnSummon);
        }
    }

    private void OnSummon(ManuallyInitialized spawnedSumon)
    {
        // A spawned object without a Projectile is ignored; otherwise it is registered with
        // StatusCollection before being launched.
        if (spawnedSumon.TryGetComponent<Projectile>(out var projectile) && StatusCollection.Instance != null)
        {
            StatusCollection.Instance.OnInfectedSpawned(projectile);
            projectile.Launch();
        }
    }

    private void VfxSpawned(ManuallyInitialized manuallyInitialized)
    {
        if (manuallyInitialized.TryGetComponent(out _activeVFX)
            && _activeVFX.Loops == false)
        {
            _activeVFX = null;
        }
    }

    public override void DeactivateEffect(Health target)
    {
        if (_activeVFX != null)
        {
            _activeVFX.Stop();
            _activeVFX = null;
        }

        target.OnDeath -= SpawnSummon;
        base.DeactivateEffect(target);
    }
}
