using UnityEngine;

/// <summary>
/// Waits for a duration in beats or seconds on scaled time, so it stalls while the game is paused
/// </summary>
public class WaitForBeatSeconds : CustomYieldInstruction
{
    private readonly float _waitUntil;

    public override bool keepWaiting => Time.time < _waitUntil;

    public WaitForBeatSeconds(BeatSecondVariable duration)
    {
        _waitUntil = Time.time + duration.GetSeconds().Duration;
    }
}
