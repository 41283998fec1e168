/*
 * A half-open integer range [MinRangeIncluded, MaxRangeExcluded), with a comparer that treats two
 * ranges as equal when both bounds match.
 */
using System.Collections.Generic;

public struct ExpRange : IEqualityComparer<ExpRange>
{
    [UnityEngine.TooltipAttribute("IncludedMinRange")]
    public int MinRangeIncluded;
    [UnityEngine.TooltipAttribute("ExcludedMaxRange")]
    public int MaxRangeExcluded;

    public bool IsInRange(int valueToCheck)
    {
        // With bounds 10 and 20, values 10 through 19 are in range and 20 is not; if the max is
        // not above the min, no value is in range.
        return (valueToCheck >= MinRangeIncluded) && (valueToCheck < MaxRangeExcluded);
    }

    /// <summary>
    /// The struct is its own IEqualityComparer, so an instance can be handed to a dictionary or
    /// set. The hash combines the same two bounds that Equals compares.
    /// </summary>
    public bool Equals(ExpRange left, ExpRange right)
    {
        return left.MinRangeIncluded == right.MinRangeIncluded && left.MaxRangeExcluded == right.MaxRangeExcluded;
    }

    public int GetHashCode(ExpRange obj)
    {
        return System.HashCode.Combine(obj.MinRangeIncluded, obj.MaxRangeExcluded);
    }
}
