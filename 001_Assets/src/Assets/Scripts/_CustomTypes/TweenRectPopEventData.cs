/*
 * Inspector data for a rect pop tween: duration, target offset and direction.
 */
using System;

[Serializable]
public struct TweenRectPopEventData
{
    public float Duration;
    public float TargetOffset;

    public EDirection PopDirection;
}
