/*
 * Holds a duration that is either in beats or in seconds, flagged by IsInBeats, and does
 * arithmetic and comparison on it. Values of the same unit combine in that unit. Mixed units and
 * all comparisons are brought to seconds through PaceController.Instance.TimeBetweenBeats.
 * GetSeconds and GetBeats return the value unchanged when no PaceController instance exists.
 */
using UnityEngine;


[System.Serializable]
public struct BeatSecondVariable
{
    [SerializeField] public bool IsInBeats;
    [SerializeField] public float Duration;

    /// <summary>
    /// Yields the raw Duration in whatever unit it holds, so 2 beats becomes 2f, not seconds.
    /// </summary>
    public static implicit operator float(BeatSecondVariable variable)
    {
        return variable.Duration;
    }

    public static implicit operator bool(BeatSecondVariable variable)
    {
        return variable.IsInBeats;
    }

    public static BeatSecondVariable operator +(BeatSecondVariable variable, float other)
    {
        return new BeatSecondVariable(variable.Duration + other, variable.IsInBeats);
    }

    public static BeatSecondVariable operator +(BeatSecondVariable variable, BeatSecondVariable other)
    {
        // Mixed units are summed in seconds: with 0.5 s between beats, 2 beats plus 1 second gives
        // 1 + 1 = 2 seconds, with IsInBeats false.
        if(variable.IsInBeats != other.IsInBeats)
        {
            return new BeatSecondVariable(variable.GetSeconds() + other.GetSeconds(), false);
        }

        // With the same unit, other converts to its raw Duration, so 2 beats plus 3 beats is 5
        // beats.
        return new BeatSecondVariable(variable.Duration + other, variable.IsInBeats);
    }

    public static BeatSecondVariable operator -(BeatSecondVariable variable)
    {
        return new BeatSecondVariable(-variable.Duration, variable.IsInBeats);
    }

    public static BeatSecondVariable operator -(BeatSecondVariable variable, float other)
    {
        return variable + -other;
    }

    public static BeatSecondVariable operator -(BeatSecondVariable variable, BeatSecondVariable other)
    {
        return variable + -other;
    }

    public static BeatSecondVariable operator --(BeatSecondVariable variable)
    {
        return variable - 1f;
    }
    
    public static BeatSecondVariable operator ++(BeatSecondVariable variable)
    {
        return variable + 1f;
    }

    public static bool operator <(BeatSecondVariable variable, BeatSecondVariable other)
    {
        return variable.GetSeconds().Duration < other.GetSeconds().Duration;
    }

    public static bool operator >(BeatSecondVariable variable, BeatSecondVariable other)
    {
        return variable.GetSeconds().Duration > other.GetSeconds().Duration;
    }

    public override string ToString()
    {
        // Rounds to a whole number with no unit, so 1.6 beats prints as 2.
        return $"{Duration:0}";
    }

    public bool IsValid()
    {
        return Duration >= 0f;
    }

    public BeatSecondVariable GetSeconds()
    {
        // With 0.5 s between beats, 4 beats becomes 2 seconds; a value already in seconds comes
        // back as is.
        if(IsInBeats && PaceController.Instance != null)
            return new BeatSecondVariable(Duration * PaceController.Instance.TimeBetweenBeats, !IsInBeats);
        return this;
    }

    public BeatSecondVariable GetBeats()
    {
        // The zero check keeps the division finite; 2 seconds at 0.5 s per beat becomes 4 beats.
        if(!IsInBeats && PaceController.Instance != null && PaceController.Instance.TimeBetweenBeats != 0)
            return new BeatSecondVariable(Duration / PaceController.Instance.TimeBetweenBeats, !IsInBeats);
        
        return this;
    }

    public BeatSecondVariable GetOtherUnit()
    {
        // Unlike GetSeconds and GetBeats, the flag always flips here, and the conversion goes
        // through PaceController's static helpers.
        var retValue = new BeatSecondVariable(Duration, !IsInBeats);
        if(IsInBeats)
        {
            retValue.Duration = PaceController.ConvertBeatsToSeconds(retValue.Duration);
        }
        else
        {
            retValue.Duration = PaceController.ConvertSecondsToBeat(retValue.Duration);
        }

        return retValue;
    }

    public BeatSecondVariable(float duration)
    {
        this.Duration = duration;
        this.IsInBeats = false;
    }

    public BeatSecondVariable(float duration, bool isInBeats)
    {
        this.Duration = duration;
        this.IsInBeats = isInBeats;
    }
}
