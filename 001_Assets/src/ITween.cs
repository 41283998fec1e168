/*
 * Contract to start, stop and query a tween.
 */
using UnityEngine;

public interface ITween
{
    void StartTween();
    void StopTween();
    bool IsTweening();
}
