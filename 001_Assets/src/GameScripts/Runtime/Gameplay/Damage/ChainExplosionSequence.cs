/*
 * Plays a timed series of pooled explosions placed at authored child positions, then returns the
 * sequence to the pool. EarlyInitialize places and parents the sequence, either at the context
 * position or on the target. Initialize sorts the entries by start time and starts the coroutine,
 * which turns toward the target in the nearby pattern and then waits between explosions. Each
 * explosion receives a DamageContext built from the sequence's stats. SoftDestroy stops a running
 * sequence.
 */
using System.Collections;
using System.Collections.Generic;
using Sirenix.Serialization;
using SellaDor.Pooling;
using UnityEngine;

[System.Serializable]
public struct SequencedExplosion : System.IComparable<SequencedExplosion>
{
    public BeatSecondVariable ExplosionStartTiming;
    public Transform TargetPosition;
    public PoolableObjectReference Explosion;

    /// <summary>
    /// Lets List.Sort order entries by start time. When one timing is in beats and the other in
    /// seconds, this entry's timing is converted to the other's unit before the durations are
    /// compared.
    /// </summary>
    public int CompareTo(SequencedExplosion other)
    {
        if(other.ExplosionStartTiming.IsInBeats != ExplosionStartTiming.IsInBeats)
        {
            BeatSecondVariable otherTiming = ExplosionStartTiming.GetOtherUnit();

            return otherTiming.Duration.CompareTo(other.ExplosionStartTiming.Duration);
        }
        
        return ExplosionStartTiming.Duration.CompareTo(other.ExplosionStartTiming.Duration);
    }
}

public class ChainExplosionSequence : MonoBehaviour, IUseManualInitialization
{
    [SerializeField]
    private List<SequencedExplosion> _explosions = new();

    [SerializeField]
    private bool _useNearbyPattern;
    
    private Coroutine _explosionRoutine;

    private ChainExplosionContext _chainExplosionContext;

    private ManuallyInitialized _manualInitialized;

    private Transform _target;
    
    public void EarlyInitialize(InitializationContext context)
    {
        _chainExplosionContext = context as ChainExplosionContext;

        if(_chainExplosionContext != null)
        {
            if(_useNearbyPattern)
            {
                transform.SetPositionAndRotation((Vector3)_chainExplosionContext.Position, 
                    _chainExplosionContext.Rotation);
            }
            else
            {
                transform.SetPositionAndRotation((Vector3)_chainExplosionContext.Target.position, 
                    _chainExplosionContext.Rotation);
            }
            
            _target = _chainExplosionContext.Target;
            
            transform.parent = _chainExplosionContext.Parent;
        }
    }

    public void Initialize(InitializationContext context)
    {
        // Sorting is required because the coroutine waits only for the gap between consecutive
        // start times. An entry placed later in the list with an earlier time would fire
        // immediately instead of at its own time.
        _explosions.Sort();

        // Guards against starting a second coroutine if Initialize runs again while a sequence is
        // still playing.
        if(_explosionRoutine == null)
        {
            _explosionRoutine = StartCoroutine(ChainExplosions());
        }
    }

    public void LateInitialize(InitializationContext context)
    {
    }

    public void PrepareForUsage()
    {
        // Cached here because the coroutine's final step returns the object to the pool through
        // this component.
        _manualInitialized = GetComponent<ManuallyInitialized>();
    }

    public void SoftDestroy()
    {
        if(_explosionRoutine != null)
        {
            StopCoroutine(_explosionRoutine);
            _explosionRoutine = null;
        }
    }

    IEnumerator ChainExplosions()
    {
        float elapsedTime = 0f;

        if(_useNearbyPattern)
        {
            // Rotates around Z so the local up axis points at the target, which swings the
            // authored explosion positions toward it.
            transform.rotation = Quaternion.LookRotation(Vector3.forward, (_target.transform.position - transform.position).normalized);
        }
        
        foreach(var exp in _explosions)
        {
            BeatSecondVariable explosionTimeToStart = exp.ExplosionStartTiming;

            // Timings of 0.5, 0.5 and 1.2 give waits of 0.5, 0 and 0.7. elapsedTime sums only the
            // requested waits, not the real time passed.
            float timeToWait = (float) (explosionTimeToStart.GetSeconds() - elapsedTime);
            
            if(timeToWait > 0f)
            {
                yield return new WaitForSeconds(timeToWait);

                elapsedTime += timeToWait;
            }

            PooledObjects.Instance.AcquireObject(exp.Explosion,
                new DamageContext(gameObject, exp.TargetPosition.position,
                    Quaternion.identity, null, _chainExplosionContext.LinkedStats,
                    _chainExplosionContext.DynamicStats), null);
        }

        // The handle is cleared before the soft destroy so the SoftDestroy above does not try to
        // stop a coroutine that is already finishing.
        _explosionRoutine = null;
        
        _manualInitialized.SoftDestroy();
    }
}
