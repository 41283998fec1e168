/*
 * Midas status that, if the target dies while it is active, rolls a drop at the target's position,
 * with looping VFX shown meanwhile.
 */
using UnityEngine;

public class MidasTouchStatus : StatusEffect
{
    protected PoolableObjectReference _midasTouchVfx;
    protected VFXObject _activeVFX;
    protected float _effectiveness;
    protected DropDataInt _dropData;
    protected Health _target;

    public MidasTouchStatus(MidasTouchStatusEffectSco midasTouchData, float resistance)
    {
        StatusType = EStatusType.MidasTouch;

        _statusDuration = midasTouchData.Duration;
        StatusRemainingDuration = midasTouchData.Duration;
        _dropData = midasTouchData.DropData;
        _midasTouchVfx = midasTouchData.VFX;

        // Resistance is scaled by the base class's PERCENT_MODIFICATION and subtracted from 1.
        _effectiveness = 1.0f - (resistance * PERCENT_MODIFICATION);
    }

    public override void ActivateEffect(Health target)
    {
        base.ActivateEffect(target);

        if (_midasTouchVfx != null)
        {
            PooledObjects.Instance.AcquireObject(_midasTouchVfx, 
                new VFXContext(target.gameObject, Vector3.zero, target.transform.rotation, Vector3.one, target.transform), VfxSpawned);
        }

        _target = target;
        // SpawnDrop runs from OnDeath and needs the target, drop data and a DropSpawner;
        // SpawnDropWithChance does the roll.
        target.OnDeath += SpawnDrop;
    }

    private void SpawnDrop(GameObject lastOrigin)
    {
        if (_target != null && _dropData != null && DropSpawner.Instance != null)
        {
            DropSpawner.Instance.SpawnDropWithChance(_target.transform.position, _dropData);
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

        // Unsubscribing and nulling the drop data stop any later death of this target from
        // spawning a drop.
        target.OnDeath -= SpawnDrop;
        _dropData = null;
        base.DeactivateEffect(target);
    }
}
