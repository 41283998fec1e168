using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages a single VFX instance, including handling particle system, destruction, and initialization.
/// </summary>
[RequireComponent(typeof(ParticleSystem), typeof(ManuallyInitialized), typeof(SoftDestroyAfterTime))]
public class VFXObject : MonoBehaviour, IUseManualInitialization
{
    /// <summary>
    /// Delegate for when the VFXObject is soft-destroyed.
    /// </summary>
    public delegate void OnSoftDestroyEvent();
    /// <summary>
    /// Event that gets invoked on soft destroy.
    /// </summary>
    public OnSoftDestroyEvent OnSoftDestroy;

    private ParticleSystem _particleSystem;
    private SoftDestroyAfterTime _timedDestruction;
    private ManuallyInitialized _manuallyInitialized;

    [SerializeField]
    private bool _loops;

    /// <summary>
    /// Indicates if the particle system loops.
    /// </summary>
    public bool Loops => _loops;

    [SerializeField]
    private List<ParticleSystem> _particlesToClearOnStop = new List<ParticleSystem>();

    [Space]
    [Tooltip("These are hidden on stop and reactivated on destroy.")]
    [SerializeField]
    private List<GameObject> _objectsToHideOnStop = new List<GameObject>();

    [Space]
    [SerializeField]
    private bool _clearWithChildren;

    private const float MAX_DURATION = 1000f;
    private const float SHORT_LIFETIME = 0.01f;

    /// <summary>
    /// Initializes component and sets stop action on the particle system.
    /// </summary>
    private void Awake()
    {
        _particleSystem = GetComponent<ParticleSystem>();
        ParticleSystem.MainModule main = _particleSystem.main;
        // With Callback, Unity calls OnParticleSystemStopped on this object once the system
        // finishes.
        main.stopAction = ParticleSystemStopAction.Callback;
    }

    /// <summary>
    /// Stops the particle system and clears assigned particles.
    /// </summary>
    public void Stop()
    {
        // Detaches while keeping the world position, so the remaining particles stay where they
        // are even when the old parent moves or is disabled.
        transform.SetParent(null, true);

        if (_particlesToClearOnStop != null)
        {
            foreach (ParticleSystem particle in _particlesToClearOnStop)
            {
                if (particle != null)
                {
                    particle.Clear(_clearWithChildren);
                }
            }
        }

        if (_objectsToHideOnStop != null)
        {
            foreach (GameObject go in _objectsToHideOnStop)
            {
                if (go != null)
                {
                    go.SetActive(false);
                }
            }
        }

        // Stopping raises OnParticleSystemStopped once the last particles are gone, and that ends
        // this instance.
        _particleSystem.Stop();
    }

    /// <summary>
    /// Initiates either timed destruction or manual destruction when the particle system stops.
    /// </summary>
    private void OnParticleSystemStopped()
    {
        if (_timedDestruction == null)
        {
            _timedDestruction = GetComponent<SoftDestroyAfterTime>();
        }

        // When the timer component is running, cutting its lifetime to 0.01 seconds lets it
        // perform the soft destroy almost at once. Otherwise this object does it directly.
        if (_timedDestruction.isActiveAndEnabled)
        {
            _timedDestruction.SetLifeTime(SHORT_LIFETIME);
        }
        else
        {
            // Relies on EarlyInitialize or PrepareForUsage having fetched this reference.
            _manuallyInitialized.SoftDestroy();
        }
    }

    /// <summary>
    /// Performs early initialization using the provided context.
    /// </summary>
    /// <param name="context">Initialization context.</param>
    public void EarlyInitialize(InitializationContext context)
    {
        if (context is VFXContext vfxContext)
        {
            transform.SetParent(vfxContext.Parent);
            // Depth is flattened to 0 before placing the effect.
            vfxContext.Position.z = 0;
            transform.SetLocalPositionAndRotation(vfxContext.Position, vfxContext.Rotation);
            transform.localScale = vfxContext.Scale;
            enabled = true;
        }

        if (_timedDestruction == null)
        {
            _timedDestruction = GetComponent<SoftDestroyAfterTime>();
        }

        if (_manuallyInitialized == null)
        {
            _manuallyInitialized = GetComponent<ManuallyInitialized>();
        }
    }

    /// <summary>
    /// Placeholder for initialization.
    /// </summary>
    /// <param name="context">Initialization context.</param>
    public void Initialize(InitializationContext context)
    {
    }

    /// <summary>
    /// Late initialization to set lifetime (for looping) and start playing the particle system.
    /// </summary>
    /// <param name="context">Initialization context.</param>
    public void LateInitialize(InitializationContext context)
    {
        // Looping effects get a 1000-second lifetime so the timer does not end them early. They
        // are ended through Stop.
        if (_timedDestruction != null && Loops)
        {
            _timedDestruction.SetLifeTime(MAX_DURATION);
        }

        _particleSystem.Play();
    }

    /// <summary>
    /// Prepares the component for reuse by resetting transform and re-fetching component references.
    /// </summary>
    public void PrepareForUsage()
    {
        transform.localScale = Vector3.one;

        _timedDestruction = GetComponent<SoftDestroyAfterTime>();
        _manuallyInitialized = GetComponent<ManuallyInitialized>();
    }

    /// <summary>
    /// Performs a soft destruction by stopping the particle system, clearing particles, and invoking destruction events.
    /// </summary>
    public void SoftDestroy()
    {
        // Disabling first, then clearing and detaching, gives the pool a blank, unparented
        // instance with unit scale.
        enabled = false;
        _particleSystem.Stop();
        _particleSystem.Clear();
        transform.SetParent(null, true);
        transform.localScale = Vector3.one;
        OnSoftDestroy?.Invoke();

        if (_objectsToHideOnStop != null)
        {
            foreach (GameObject go in _objectsToHideOnStop)
            {
                if (go != null)
                {
                    go.SetActive(true);
                }
            }
        }
    }
}
