/*
 * Ties an enemy's animation cycle offset to the beat clock and tests where playback sits in the
 * clip. The empty OnEnable stops the base class from applying a random offset.
 */
using UnityEngine;

public class DrumSnailAnimation : EnemyAnimation
{
    private const float RIGHT_END_PERCENTAGE = 0.25f;
    private const float RIGHT_START_PERCENTAGE = 0.75f;

    protected override void OnEnable()
    {
    }

    public void SyncCurrentToBeat(float beatTimingNormalized, float animationsPerBeat)
    {
        if (PaceController.Instance != null)
        {
            // The offset is the start point plus the fraction of the beat already elapsed, times
            // animationsPerBeat. For example, 0.5 + 1 × (0.75 − 0.25)/0.75 ≈ 1.17, which the loop
            // wraps to 0.17.
            float animationCounter = beatTimingNormalized + animationsPerBeat * ((PaceController.Instance.TimeBetweenBeats - PaceController.Instance.TimeToNextBeatAbsolute) / PaceController.Instance.TimeBetweenBeats);
            for (; animationCounter > 1f; animationCounter--) ;
            
            _animator.SetFloat(CYCLE_OFFSET, animationCounter);
        }
    }

    public bool IsRight()
    {
        AnimatorStateInfo stateInfo = _animator.GetCurrentAnimatorStateInfo(0);
        float time = (stateInfo.normalizedTime * stateInfo.length + _animator.GetFloat(CYCLE_OFFSET) * stateInfo.length) % stateInfo.length;

        // True in the clip's first or last quarter, with the cycle offset counted in. A
        // zero-length clip gives false.
        return stateInfo.length != 0 && (time > stateInfo.length * RIGHT_START_PERCENTAGE ||
            time < stateInfo.length * RIGHT_END_PERCENTAGE);
    }
}
