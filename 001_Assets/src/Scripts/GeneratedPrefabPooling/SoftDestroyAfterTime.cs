/*
 * Gives a pooled object a limited lifetime. Initialize loads the remaining time from a
 * BeatSecondVariable, and Update counts it down in scaled or unscaled time. Reaching zero calls
 * SoftDestroy on the ManuallyInitialized component of the same object. Disabling the object while
 * the countdown is active also soft-destroys it one frame later.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(ManuallyInitialized))]
public class SoftDestroyAfterTime : MonoBehaviour, IUseManualInitialization
{
    // This will be the total lifetime in seconds of the object when initialized
    [SerializeField] private BeatSecondVariable _totalLifeTime = new BeatSecondVariable(1, false);

    [Tooltip("In seconds, used in very rare occasions where for example VFX have a set timing but need to match beats")]
    [SerializeField] private float _mixedTimeOffset;

    [SerializeField] private bool _useUnscaledTime;

    private ManuallyInitialized _manuallyInitialized;

    private float _remainingLifeTime;

    private bool _active;

    private Coroutine _routine;
    
    public void EarlyInitialize(InitializationContext context)
    {
        // no longer relevant
    }

    public void Initialize(InitializationContext context)
    {
        // An EnemyGroupContext overwrites the serialized lifetime, and the new value stays for
        // later reuses of this instance.
        if (context is EnemyGroupContext enemyGroupContext)
        {
            _totalLifeTime = new BeatSecondVariable(enemyGroupContext.LifeTime, true);
        }
        
        _remainingLifeTime = (float)_totalLifeTime.GetSeconds();

        // The seconds offset applies only to lifetimes counted in beats.
        if (_totalLifeTime.IsInBeats)
        {
            _remainingLifeTime += _mixedTimeOffset;
        }

        _active = true;
    }

    public void LateInitialize(InitializationContext context)
    {
        // no longer relevant
    }

    public void PrepareForUsage()
    {
        // Uses the explicit float conversion without the offset; Initialize recomputes the value
        // anyway.
        _remainingLifeTime = (float)_totalLifeTime;
    }

    public void SoftDestroy()
    {
        _remainingLifeTime = (float)_totalLifeTime;
        _active = false;
    }

    public void SetLifeTime(float lifeTime)
    {
        _remainingLifeTime = lifeTime;
    }

    public float GetLifeTime()
    {
        return _remainingLifeTime;
    }

    private void Awake()
    { 
        _manuallyInitialized = GetComponent<ManuallyInitialized>();
    }

    private void OnDestroy()
    {
        if (GameState.IsInShutdown)
        {
            return;
        }

        if (_routine != null)
        {
            CoroutinesForNonBehaviours.StopThisCoroutine(_routine);
        }
    }

    private void OnDisable()
    {
        // Runs on CoroutinesForNonBehaviours because a disabled object cannot run its own
        // coroutines; the null check keeps at most one routine pending.
        if (_active && _routine == null)
        {
            _routine = CoroutinesForNonBehaviours.StartThisCoroutine(DelayedDestroy());
        }
    }

    private IEnumerator DelayedDestroy()
    {
        yield return null;
        
        // Skips the soft destroy if this component's SoftDestroy already ran during the waited
        // frame.
        if (_active)
        {
            _active = false;
            _manuallyInitialized.SoftDestroy();
        }

        _routine = null;
    }

    private void Update()
    {
        // For example, 0.5 seconds with 0.2-second frames reaches -0.1 on the third frame and
        // soft-destroys; after that, this check stops further countdown.
        if (!_active || !(_remainingLifeTime > 0)) return;

        if (_useUnscaledTime)
        {
            _remainingLifeTime -= Time.unscaledDeltaTime;
        }
        else
        {
            _remainingLifeTime -= Time.deltaTime;
        }

        if (_remainingLifeTime > 0) return;

        _manuallyInitialized.SoftDestroy();
    }
}
