using System.Collections;

using UnityEngine;

using FMODUnity;

/// <summary>
/// Base class for all boss attacks where the boss is hidden for a short while (called vanish attacks).
/// </summary>
public abstract class VanishAttack : BossAttack
{
    #region Boss
    [Header("Linked boss")]
    [SerializeField]
    protected Enemy _boss;
    #endregion

    #region Animations
    /// <summary>
    /// The boss animation. Used to play the vanish/appear animation.
    /// </summary>
    [Header("Visual parameters")]
    [SerializeField]
    protected EnemyAnimation _animation;
    #endregion

    #region Vanish
    /// <summary>
    /// The duration of the vanish part before the boss disappears completely from the world.
    /// </summary>
    [Header("Vanish Parameters")]
    [SerializeField]
    protected BeatSecondVariable _vanishDuration;

    /// <summary>
    /// The duration of the appear part between the moment the boss starts its appear animation and the actual start of the attack.
    /// </summary>
    [SerializeField]
    protected BeatSecondVariable _appearDuration;

    [SerializeField]
    private EventReference _onVanishSFX;
    [SerializeField]
    private EventReference _onAppearSFX;
    #endregion

    #region Animation elements
    /// <summary>
    /// The vanish animation trigger.
    /// </summary>
    protected const string VANISH = "Vanish";

    /// <summary>
    /// The appear animation trigger.
    /// </summary>
    protected const string Appear = "Appear";
    #endregion

    #region Attack parameters
    private Coroutine _routine;
    #endregion

    /// <summary>
    /// Gets the position where this boss should vanish to
    /// </summary>
    /// <returns>The position where the boss should go</returns>
    public abstract Vector2 GetVanishPosition();

    /// <summary>
    /// Should be overridden to perform the reappearance part of the attack.
    /// </summary>
    protected abstract void OnReappear();

    public override void ForceCancel()
    {
        if(_routine != null)
        {
            CoroutinesForNonBehaviours.StopThisCoroutine(_routine);
            _routine = null;
            // A cancel can land while the boss is hidden, so the boss is reactivated.
            _boss.gameObject.SetActive(true);

            if (PaceController.Instance != null)
            {
                PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
            }
        }
    }

    /// <summary>
    /// Should return true if the attack can be performed at this very moment.
    /// </summary>
    /// <returns>True if the attack is available.</returns>
    public override bool IsAvailable()
    {
        return _routine == null;
    }

    public override void StartAttack(Transform target, int version)
    {
        _animation.PlayAnimation(VANISH, false);
        if (!_onVanishSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(_onVanishSFX, transform.position);
        }

        _routine = CoroutinesForNonBehaviours.StartThisCoroutine(DisableVisual());
    }

    /// <summary>
    /// Disable the enemy visual for the next couple of beats
    /// </summary>
    /// <returns>The routine</returns>
    private IEnumerator DisableVisual()
    {
        yield return new WaitForBeatSeconds(_vanishDuration);

        // The boss is hidden before it is moved, so the jump to the vanish position is not seen.
        _boss.gameObject.SetActive(false);
        _boss.transform.position = GetVanishPosition();
        // Cleared before waiting for the beat, so the listener below is the only pending step
        // until OnBeat.
        _routine = null;
        
        // Wait for the next beat
        PaceController.Instance.BeatEvent.AddListener(OnBeat);
    }

    /// <summary>
    /// Called on the next beat to restart animations and actually starts the boss actions
    /// </summary>
    private void OnBeat()
    {
        // Removed first so this runs once per vanish, on the first beat after the boss was hidden.
        PaceController.Instance.BeatEvent.RemoveListener(OnBeat);

        _boss.gameObject.SetActive(true);
        _animation.PlayAnimation(Appear, false);
        if (!_onAppearSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(_onAppearSFX, transform.position);
        }

        // Tracked in _routine so ForceCancel can stop it before OnReappear runs.
        _routine = CoroutinesForNonBehaviours.StartThisCoroutine(CompleteAppearance());
    }

    /// <summary>
    /// Wait for the appear animation to be complete
    /// </summary>
    private IEnumerator CompleteAppearance()
    {
        yield return new WaitForBeatSeconds(_appearDuration);
        OnReappear();

        _routine = null;
    }

    private void OnDestroy()
    {
        if (PaceController.Instance != null)
        {
            // Drops the listener in case the object is destroyed between hiding and the next beat.
            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        }
    }
}
