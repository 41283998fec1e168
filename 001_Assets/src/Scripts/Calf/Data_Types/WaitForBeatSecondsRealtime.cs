using UnityEngine;

/// <summary>
/// Waits for a duration in beats or seconds on unscaled time, so it keeps running while the game is paused
/// </summary>
public class WaitForBeatSecondsRealtime : CustomYieldInstruction
{
    private readonly float _waitUntil;

    public override bool keepWaiting => Time.unscaledTime < _waitUntil;

    public WaitForBeatSecondsRealtime(BeatSecondVariable duration)
    {
        _waitUntil = Time.unscaledTime + duration.GetSeconds().Duration;
    }
}
