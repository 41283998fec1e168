/*
 * Plays the base class's FX once after a delay set in Initialize, counted down each frame in
 * Update. The delay may be given in beats or seconds, and a fixed offset in seconds is added only
 * to beat-based delays. SoftDestroy stops any spawned VFX and cancels a pending play.
 */
using UnityEngine;

public class PlayFXAfterTime : PlayFXBase, IUseManualInitialization
{

    #region Variables

    [SerializeField]
    protected BeatSecondVariable _activationDelay = new BeatSecondVariable(0.5f, true);

    [Tooltip("In seconds, used in very rare occasions where for example VFX have a set timing but need to match beats")]
    [SerializeField]
    private float _mixedTimeOffset = 0f;

    /// <summary>
    /// Negative means idle, because Update counts down only while this is positive. A delay that
    /// resolves to zero or less never plays.
    /// </summary>
    private float _timeUntillActivation = -1f;

    #endregion

    #region Unity methods
    private void Update()
    {
        if (_timeUntillActivation > 0f)
        {
            _timeUntillActivation -= Time.deltaTime;
            if (_timeUntillActivation <= 0f)
            {
                PlayFX();
            }
        }
    }
    #endregion

    #region Interface methods
    public void EarlyInitialize(InitializationContext context) { }

    public void Initialize(InitializationContext context)
    {
        _timeUntillActivation = (float)_activationDelay.GetSeconds();
        if (_activationDelay.IsInBeats)
        {
            _timeUntillActivation += _mixedTimeOffset;
        }
    }

    public void LateInitialize(InitializationContext context) { }

    public void PrepareForUsage() { }

    public void SoftDestroy()
    {
        StopVFX();
        // Resetting to -1 cancels a countdown still in progress.
        _timeUntillActivation = -1f;
    }

    public virtual int GetPriority()
    {
        return -1;
    }
    #endregion
}
