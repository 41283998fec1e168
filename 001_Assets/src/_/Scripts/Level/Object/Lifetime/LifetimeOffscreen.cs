/*
 * Counts the despawn timer down only while _shouldDespawn is set, and soft-destroys through
 * ManuallyInitialized when it reaches zero. LateInitialize arms the countdown on every use, so the
 * object despawns unless MarkLive resets and disarms it in time. SoftDestroy disarms it as well.
 */
using UnityEngine;

/// <summary>
/// A Component to destroy a gameobject when not seen on camera for a set amount of time.
/// </summary>
[RequireComponent(typeof(ManuallyInitialized))]
public class LifetimeOffscreen : MonoBehaviour, IUseManualInitialization
{
    #region Fields

    [SerializeField]
    protected float _lifeTimeOutsideOfLiveArea = 2.0f;

    protected ManuallyInitialized _manuallyInitialized;

    protected float _remainingLifeTime;

    protected bool _shouldDespawn = false;
    #endregion

    #region MonoBehaviour Functions


    protected virtual void Awake()
    {
        _remainingLifeTime = _lifeTimeOutsideOfLiveArea;
        _manuallyInitialized = GetComponent<ManuallyInitialized>();
    }

    protected virtual void Update()
    {
        if (_shouldDespawn == true)
        {
            _remainingLifeTime -= Time.deltaTime;

            // With the default of 2 seconds at 60 fps, this point is reached after about 120
            // frames.
            if (_remainingLifeTime <= 0.0f)
            {
                DestroyNotKilled();
            }
        }
    }

    #endregion

    #region Life-Cycle Functions

    protected virtual void DestroyNotKilled()
    {
        if (gameObject.activeInHierarchy == true)
        {
            _manuallyInitialized.SoftDestroy();
        }
    }

    #endregion

    #region API

    public virtual void MarkLive()
    {
        _shouldDespawn = false;
        _remainingLifeTime = _lifeTimeOutsideOfLiveArea;
    }

    /// <summary>
    /// Leaves the timer as it is; right after MarkLive, the countdown starts from the full
    /// lifetime.
    /// </summary>
    public virtual void MarkForDespawn()
    {
        _shouldDespawn = true;
    }

    #endregion

    #region IUseManualInitialization Functions

    public void EarlyInitialize(InitializationContext context)
    {
        // Restores the full lifetime for a pooled object being reused.
        _remainingLifeTime = _lifeTimeOutsideOfLiveArea;
    }

    public void Initialize(InitializationContext context)
    {
    }

    public void LateInitialize(InitializationContext context)
    {
        _shouldDespawn = true;
    }

    public void PrepareForUsage()
    {
    }

    public void SoftDestroy()
    {
        _shouldDespawn = false;
    }

    #endregion
}
