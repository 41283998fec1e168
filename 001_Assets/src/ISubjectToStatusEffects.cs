/*
 * Contract for objects with status effects: query, cleanse one or all, apply with a stack count
 * defaulting to zero, and fetch a status.
 */
using UnityEngine;

public interface ISubjectToStatusEffects
{
    public bool AffectedByStatus(EStatusType status);
    public void CleanseStatuses();
    public void CleanseStatus(EStatusType status);

    public void ApplyStatus(EStatusType status, int stacks = 0);
    public StatusEffect GetStatus(EStatusType status);
}
